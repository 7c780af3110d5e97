namespace lanbenia.wpfbase.ioc
{
    /// <summary>
    /// Base of the control that holds the parameter widgets; its view model comes from the
    /// service provider like any <see cref="InjectedUserControl"/>.
    /// </summary>
    public class InjectedWidgetHolder : InjectedUserControl
    {
    }
}
