using lanbenia.wpfbase.interfaces;
using System;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Hardware connectivity interface to be used on the classes in the tree.
    /// </summary>
    public interface IHardwareConnectivity : IPropertyChangedPublisher, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the first underlying <see cref="IHardwareConnectivity"/> with createBackConnection=false.
        /// </summary>
        IHardwareConnectivity GetRealHardwareConnectivity();

        /// <summary>
        /// Returns whether the undelying object is a hardware connectivity or not.
        /// </summary>
        bool IsHardwareConnectivity();

        /// <summary>
        /// Enables receiving events to the hardware level
        /// </summary>
        /// <returns>If needed it is possible to disable nortification</returns>
        bool EnableHardwareConnectivityNotification(bool enable);

        /// <summary>
        /// Adds a simple backlink to the hardware level. The backlink will not be propagated with calling GetRealHardwareConnectivity().
        /// </summary>
        /// <param name="hardwareConnectivity">The <see cref="HardwareConnectivity"/> that will be linked.</param>
        /// <returns>True if the link was successfully added, false otherwise</returns>
        bool LinkToAnotherHardwareConnectivity(IHardwareConnectivity hardwareConnectivity);
    }

    /// <summary>
    /// Hardware connectivity holder to be used on the class that holds hardware connectivity e.g. systems and modules.
    /// </summary>
    public interface IHardwareConnectivityHolder : IHardwareConnectivity
    {
        /// <summary>
        /// Returns if the undelying object is a hardware connectivity holder or not.
        /// </summary>
        bool IsHolderHardwareConnectivity();
    }
}
