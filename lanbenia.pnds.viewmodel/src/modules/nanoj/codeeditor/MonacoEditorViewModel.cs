/*
 * Connects a Monaco editor page, hosted in WebView2, with the NanoJ service. Project and file
 * messages from the messenger are received from construction on. The project root is kept, and
 * content reaches the page through the EditorSource and Theme bindings. Text the page posts back
 * is read by prefix. "##LOADED" re-pushes the theme, the current tab and the project. "##SELECT:
 * name" broadcasts the matching file. Any other text is treated as the edited content: it clears
 * the markers and broadcasts a content-changed message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.wpfbase.ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanbenia.pnds.viewmodel.modules.nanoj.codeeditor
{
    public partial class MonacoEditorViewModel : ObservableRecipient,
        IRecipient<LoadProjectInNanoJEditorMessage>,
        IRecipient<LoadFileInCodeEditorMessage>
    {
        private string _editorTextValue;

        private NanoJDirectory _nanoJRootDirectory;

        /// <summary>
        /// This is resolved from the global container when the object is created, so the container
        /// must already be built by then.
        /// </summary>
        private readonly INanoJPrototypeService _nanoJPrototypeService =
            IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJPrototypeService>();

        /// <summary>
        /// The editor page is resolved against the application's base directory and exposed through
        /// Source.
        /// </summary>
        private string _source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\Monaco\\index.html");
        private CodeEditorTabInfo _editorSource = new CodeEditorTabInfo();

        [ObservableProperty]
        private string _theme = "dark";

        public MonacoEditorViewModel()
        {
            // Activating an ObservableRecipient registers its IRecipient handlers, so the project
            // and file messages arrive from here on.
            IsActive = true;
            lanbenia.pnds.view.style.Themes.Theme.ThemeChangedEvent += OnGlobalThemeChanged;
            // Called once directly so Theme already matches the global theme before any change
            // event fires.
            OnGlobalThemeChanged(null, EventArgs.Empty);
        }

        private void OnGlobalThemeChanged(object sender, EventArgs e)
        {
            Theme = lanbenia.pnds.view.style.Themes.Theme.CurrentTheme;
        }

        public string Source
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public RelayCommand<CoreWebView2NavigationCompletedEventArgs> NavigationCompletedCommand =>
            new RelayCommand<CoreWebView2NavigationCompletedEventArgs>(OnNavigationCompleted);

        public RelayCommand<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceivedCommand =>
            new RelayCommand<CoreWebView2WebMessageReceivedEventArgs>(OnWebMessageReceived);

        public CodeEditorTabInfo EditorSource
        {
            get => _editorSource;
            set => SetProperty(ref _editorSource, value);
        }

        public string EditorTextValue
        {
            get => _editorTextValue;
            set => SetProperty(ref _editorTextValue, value);
        }

        public void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        public void OnWebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e)
        {
            var rawMessage = e.TryGetWebMessageAsString().Replace("\n", "\r\n");
            if (rawMessage == "##LOADED")
            {
                // SetProperty skips equal values. Going through null forces two change
                // notifications, so a freshly loaded page receives the current theme and tab even
                // though neither value changed.
                var currentTheme = Theme;
                Theme = null;
                Theme = currentTheme;

                var tempSource = EditorSource;
                EditorSource = null;
                EditorSource = tempSource;

                // This is null before any project message arrives, and LoadProjectInEditor ignores
                // null.
                LoadProjectInEditor(_nanoJRootDirectory?.Files);
            }
            else if (rawMessage.StartsWith("##SELECT: "))
            {
                // The file name is taken after the last colon. For example, "##SELECT: main.c"
                // gives " main.c", which is trimmed to "main.c".
                var splitMessage = rawMessage.Split(':');
                var fileName = splitMessage.LastOrDefault();
                if (fileName != null)
                {
                    fileName = fileName.Trim();
                    // Only the root directory's own Files list is searched, by exact name.
                    var file = _nanoJRootDirectory?.Files.FirstOrDefault(f => f.Name == fileName);
                    if (file != null)
                    {
                        WeakReferenceMessenger.Default.Send(new NanoJFileSelectedMessage(file));
                    }
                }
            }
            else
            {
                // Any edit makes the existing code markers stale, so they are removed before the
                // new text is published.
                if (_nanoJPrototypeService.CodeMarkers.Count >= 1)
                {
                    _nanoJPrototypeService.ClearAllMarkers();
                }

                EditorTextValue = rawMessage;
                WeakReferenceMessenger.Default.Send(new NanoJFileContentChangedMessage(EditorSource.File,
                    EditorTextValue));
            }
        }

        private void LoadFileInEditor(NanoJFile nanoJFile)
        {
            // Files without a Path are ignored.
            if (nanoJFile?.Path != null)
            {
                var tempSource = new CodeEditorTabInfo
                {
                    Text = nanoJFile.Content,
                    Location = nanoJFile.Path,
                    File = nanoJFile
                };
                EditorSource = null;
                EditorSource = tempSource;
            }
        }

        private void LoadProjectInEditor(List<NanoJFile> projectFiles)
        {
            if (projectFiles != null)
            {
                // Markers, console and tabs are cleared before reopening, so nothing from a
                // previous project remains.
                _nanoJPrototypeService.ClearAllMarkers();
                _nanoJPrototypeService.ClearConsole();
                _nanoJPrototypeService.CloseAllTabs();
                // OrderBy on a bool puts false before true, so non-main files open first and the
                // main file opens last.
                foreach (var file in projectFiles.OrderBy(obj => obj.IsMainFile))
                {
                    _nanoJPrototypeService.OpenSourceFileInEditor(file);
                }

                // These run only after every file has been opened.
                _nanoJPrototypeService.DisplayCollectionToConsole();
                _nanoJPrototypeService.DisplayCodeMarkers();
            }
        }

        public void Receive(LoadFileInCodeEditorMessage message)
        {
            if (message.File != null)
            {
                LoadFileInEditor(message.File);
            }
        }

        public void Receive(LoadProjectInNanoJEditorMessage message)
        {
            // Cleared first, so a message without a root directory leaves no stale project for a
            // later "##LOADED" or "##SELECT". The open tabs are left untouched in that case.
            _nanoJRootDirectory = null;
            if (message?.ModuleEntry?.NanoJRootDirectory != null)
            {
                _nanoJRootDirectory = message.ModuleEntry.NanoJRootDirectory;
                LoadProjectInEditor(_nanoJRootDirectory.Files);
            }
        }
    }

    /// <summary>
    /// Broadcast after each edit from the page, carrying the tab's file and its full new text.
    /// </summary>
    public class NanoJFileContentChangedMessage
    {
        public NanoJFile File { get; set; }
        public string Content { get; set; }

        public NanoJFileContentChangedMessage(NanoJFile file, string content)
        {
            File = file;
            Content = content;
        }
    }

    public class NanoJFileSelectedMessage
    {
        public NanoJFile File { get; set; }

        public NanoJFileSelectedMessage(NanoJFile file)
        {
            File = file;
        }
    }

    /// <summary>
    /// Describes one tab sent to the editor page through the EditorSource binding.
    /// </summary>
    public class CodeEditorTabInfo
    {
        public NanoJFile File { get; set; }
        public string Location { get; set; } = string.Empty;
        /// <summary>
        /// Unless set otherwise, the page is told to treat the text as C.
        /// </summary>
        public string Language { get; set; } = "c";
        public string Text { get; set; } = string.Empty;

        public CodeEditorTabInfo()
        {
        }
    }
}
