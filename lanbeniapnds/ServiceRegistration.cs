using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds
{
    /// <summary>
    /// Every service and view model that the parts resolve through the IocHandler. Each part adds
    /// its own registrations here as it comes into the build.
    /// </summary>
    public static class ServiceRegistration
    {
        public static IServiceCollection AddPnds(this IServiceCollection services)
        {
            return services;
        }
    }
}
