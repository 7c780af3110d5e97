/*
 * Display wrapper that copies four fields of one component record into properties at construction.
 * Only the class can set these properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using lanbenia.pnds.model.project.about;

namespace lanbenia.pnds.viewmodel.modules.about;

public class AboutObjects(ApplicationComponentInformation appObjects) : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public string Provider { get; private set; } = appObjects.PackageName;
    /// <summary>
    /// FeatureName is filled from License and LicenseDescription from LicenseUrl, not from
    /// same-named fields.
    /// </summary>
    public string FeatureName { get; private set; } = appObjects.License;
    public string Version { get; private set; } = appObjects.Version;
    public string LicenseDescription { get; private set; } = appObjects.LicenseUrl;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        // Copying the delegate first means a handler that unsubscribes between the check and the
        // call cannot cause a null invocation.
        var propertyChangedEvent = PropertyChanged;
        propertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
