using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.files;
using lanbenia.pnds.viewmodel.application;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.files.project;
using lanbenia.pnds.viewmodel.modules.properites;
using lanbenia.pnds.viewmodel.parameters;
using lanbenia.pnds.viewmodel.parameters.connection;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.messages.responces;

namespace lanbenia.pnds
{
    /// <summary>
    /// The main window over <see cref="MainViewModel"/>: the window's events go to its commands,
    /// and the open-file request it sends is answered here. The project tree, the module's
    /// controls, the bus settings, the properties and the recent projects get their view models from the container
    /// through the window.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(MainViewModel viewModel, ProjectsTreeViewModel projectsTree, PropertiesHolderViewModel controls,
            ProjectBusSettingsViewModel busSettings, RecentFilesViewModel recentFiles, PropertiesViewModel properties)
        {
            DataContext = viewModel;
            InitializeComponent();
            ProjectTree.DataContext = projectsTree;
            ControlsHolder.DataContext = controls;
            BusSettings.DataContext = busSettings;
            // Made with the window, so it takes the first properties request, the one that opens its tab.
            Properties.DataContext = properties;
            RecentProjects.DataContext = recentFiles;
            RecentProjects.Click += (_, e) =>
            {
                if (e.OriginalSource is MenuItem { DataContext: NprjFile file })
                    recentFiles.OpenRecentFileCommand.Execute(file);
            };

            // MainViewModel refreshes its own bus settings' links when their tab shows; the bus
            // settings the tab holds are refreshed with them.
            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.TabBusSettingsIsVisible) && viewModel.TabBusSettingsIsVisible)
                    busSettings.RefreshLinks();
            };
            Loaded += (_, _) => viewModel.LoadedCommand.Execute(null);
            Closing += (_, e) => viewModel.ClosingCommand.Execute(e);
            Closed += (_, _) => viewModel.ClosedCommand.Execute(null);
            WeakReferenceMessenger.Default.Register<MainWindow, OpenFileDialogMessage>(this, (window, message) => message.Reply(window.ShowOpenFileDialog(message)));
        }

        private OpenFileDialogMessageResponse ShowOpenFileDialog(OpenFileDialogMessage message)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = message.InitialDirectory,
                RestoreDirectory = message.RestoreDirectory,
            };
            if (message.Filter != null)
                dialog.Filter = message.Filter;
            bool chosen = IsVisible ? dialog.ShowDialog(this) == true : dialog.ShowDialog() == true;
            return new OpenFileDialogMessageResponse(chosen ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel, dialog.FileName);
        }
    }
}
