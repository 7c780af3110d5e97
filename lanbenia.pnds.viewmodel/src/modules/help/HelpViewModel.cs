/*
 * Drives a help pane: it listens on the messenger for string notifications named ShowHelpByIndex,
 * asks the help service to load that topic and publishes the returned source and caption for
 * binding. The help service holds the shared state, a current help info and a history.
 * BrowserVisible, IsPrivateObject, NoHelpLoaded and HistoryBackEnabled are read from that state
 * and have to be re-raised after each load or history step. Closing the project resets the topic,
 * and busy changes on the UI control service feed IsBusy.
 */
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.ui;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.modules.help;

public class HelpViewModel : ObservableRecipient
{
    #region construction

    private readonly IProjectService _projectService;
    private readonly IHelpService _helpService;
    private string _webBrowserSource;
    private bool _isBusy;
    private bool _isApplicationBusy;
    private string _header = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="projectService">The <see cref="IProjectService"/> injected by dependency injection.</param>
    /// <param name="uIControlService">The <see cref="UIControlService"/> injected by dependency injection.</param>
    /// <param name="helpService">The <see cref="IHelpService"/> injected by dependency injection.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public HelpViewModel(IProjectService projectService, UIControlService uIControlService, IHelpService helpService)
    {
        // Marks the recipient active; the help-topic handler is still registered explicitly below
        // with the default weak-reference messenger.
        IsActive = true;
        // A null service throws ArgumentNullException before any event subscription is made.
        _projectService = projectService ?? throw new ArgumentNullException(nameof(projectService));
        _helpService = helpService ?? throw new ArgumentNullException(nameof(helpService));
        _projectService.PropertyChanged += OnProjectPropertyChanged;
        UiControlService = uIControlService ?? throw new ArgumentNullException(nameof(uIControlService));
        uIControlService.PropertyChanged += SetEnableDisableControlsState;

        // load help topic
        WeakReferenceMessenger.Default.Register<NotificationMessage<string>>(this, (recipient, message) =>
        {
            // Every string notification arrives here; OnLoadHelp filters by notification name.
            this.OnLoadHelp(message);
        });
    }

    #endregion construction

    #region Properties

    public UIControlService UiControlService { get; set; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public bool IsApplicationBusy
    {
        get => _isApplicationBusy;
        set
        {
            _isApplicationBusy = value;
            // Besides its own change, raises the three help-info states and IsBrowserInFront,
            // which is the inverse of this flag.
            OnPropertyChanged(nameof(IsApplicationBusy));
            OnPropertyChanged(nameof(BrowserVisible));
            OnPropertyChanged(nameof(NoHelpLoaded));
            OnPropertyChanged(nameof(IsPrivateObject));
            OnPropertyChanged(nameof(IsBrowserInFront));
        }
    }

    public bool IsBrowserInFront => !IsApplicationBusy;

    /// <summary>
    /// Enable / disable automatic refresh of help facility window
    /// </summary>
    public bool AutoRefreshHelp
    {
        get => _helpService.AutoRefreshHelp;
        set
        {
            // The value is stored in the help service rather than in this view model, and the new
            // value is also broadcast as an AutoRefreshHelp notification.
            _helpService.AutoRefreshHelp = value;
            OnPropertyChanged(nameof(AutoRefreshHelp));
            // Send Message
            WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(value, "AutoRefreshHelp"));
        }
        }

    /// <summary>
    /// Get Or set WeBrowserSource
    /// </summary>
    public string WebBrowserSource
    {
        get => _webBrowserSource;
        set
        {
            _webBrowserSource = value;
            OnPropertyChanged(nameof(WebBrowserSource));
        }
    }

    public string Header
    {
        get => _header;
        set
        {
            _header = value;
            OnPropertyChanged(nameof(Header));
        }
    }

    /// <summary>
    /// Get if Browser has to be visible or not
    /// </summary>
    public bool BrowserVisible => _helpService.CurrentHelpInfo is not null && !_helpService.CurrentHelpInfo.IsPrivate;

    /// <summary>
    /// Together with BrowserVisible and NoHelpLoaded, splits CurrentHelpInfo into three exclusive
    /// states: null gives NoHelpLoaded, a private topic gives IsPrivateObject, and any other topic
    /// gives BrowserVisible.
    /// </summary>
    public bool IsPrivateObject => _helpService.CurrentHelpInfo is not null && _helpService.CurrentHelpInfo.IsPrivate;

    public bool NoHelpLoaded => _helpService.CurrentHelpInfo is null;

    /// <summary>
    /// False when there is no history or it is empty; a single stored entry is enough to enable
    /// going back.
    /// </summary>
    public bool HistoryBackEnabled => _helpService.History is not null && _helpService.History.Count > 0;

    /// <summary>
    /// Gets a value that indicates whether the tab should be visible.
    /// </summary>
    /// <value><c>true</c> if tab should be visible; otherwise, <c>false</c>.</value>
    public bool IsVisible => _projectService.HasProject;

    #endregion Properties

    #region Command

    public RelayCommand HistoryBackCommand => new(HistoryBack);

    #endregion Command

    #region Methods

    private void HistoryBack()
    {
        // Steps back one history entry and shows the source the service returns; the caption comes
        // from the help info the service holds afterwards.
        this.WebBrowserSource = _helpService.HistoryMoveBack(1);
        this.Header = _helpService.CurrentHelpInfo.Caption;
        // The derived states read the service and have no setters of their own, so they are raised
        // here by hand.
        OnPropertyChanged(nameof(BrowserVisible));
        OnPropertyChanged(nameof(IsPrivateObject));
        OnPropertyChanged(nameof(NoHelpLoaded));
        OnPropertyChanged(nameof(HistoryBackEnabled));
    }

    /// <summary>
    /// Open help topic.
    /// </summary>
    /// <param name="notificationMessage">NotificationMessage</param>
    public void OnLoadHelp(NotificationMessage<string> notificationMessage)
    {
        // Only ShowHelpByIndex with non-empty content loads a topic; empty content is ignored.
        if (notificationMessage.Notification == "ShowHelpByIndex")
        {
            if (!string.IsNullOrEmpty(notificationMessage.Content))
            {
                // The help tab is asked to become visible before the topic is loaded.
                WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabHelpIsVisible"));

                this.WebBrowserSource = _helpService.LoadHelpTopic(notificationMessage.Content);
                // The null-conditional leaves Header null when the load leaves no current help
                // info.
                this.Header = _helpService.CurrentHelpInfo?.Caption;
                OnPropertyChanged(nameof(BrowserVisible));
                OnPropertyChanged(nameof(NoHelpLoaded));
                OnPropertyChanged(nameof(IsPrivateObject));
                OnPropertyChanged(nameof(HistoryBackEnabled));
            }
        }
    }

    private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // nameof on the member access gives "HasProject", the project service's property name.
        if (e.PropertyName == nameof(_projectService.HasProject))
        {
            OnPropertyChanged(nameof(IsVisible));
            // When no project is open, loading an empty topic resets the browser source and the
            // caption.
            if (!IsVisible)
            {
                this.WebBrowserSource = _helpService.LoadHelpTopic(string.Empty);
                this.Header = _helpService.CurrentHelpInfo?.Caption;
                OnPropertyChanged(nameof(BrowserVisible));
                OnPropertyChanged(nameof(NoHelpLoaded));
                OnPropertyChanged(nameof(IsPrivateObject));
                OnPropertyChanged(nameof(IsBrowserInFront));
            }
        }
    }

    public void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsBusy))
        {
            // Fires when the UI control service raises "IsBusy"; IsBusy here is set to the
            // inverse, so a busy service gives false.
            IsBusy = !UiControlService.IsBusy;
        }
    }

    #endregion Methods
}
