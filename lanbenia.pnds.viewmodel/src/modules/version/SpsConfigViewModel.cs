/*
 * Wraps one SPS configuration file for display and lets the user save its configuration bytes or
 * binary bytes into a folder chosen in a folder browser dialog. Visibility flags decide which
 * download buttons apply, based on the file type and on whether the content holds more than one
 * byte. TryResolveTargetPath checks the file name before writing. A bad name or a failed write is
 * shown through the dialog message service, under a caption that names the file kind.
 */
using lanbenia.pnds.service.files.objects;
using lanbenia.wpfbase.dialogs;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.wpfbase.ioc;
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Forms;

namespace lanbenia.pnds.viewmodel.modules.version;

public class SpsConfigViewModel {
    private SpsConfigFile _file;
    private readonly IDialogMessage _dialogMessageService;

    public SpsConfigViewModel(SpsConfigFile file) {
        this._file = file;
        this._dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    }

    /// <summary>
    /// The type is upper-cased and EDI is renamed to ESI, so a file "a.bin" of type "edi" shows as
    /// "a.bin (ESI)".
    /// </summary>
    public string FilenameAndType => _file?.Filename + " (" + _file?.Type.ToUpper().Replace("EDI", "ESI") + ")";
    public string FileName => _file?.Filename;
    public string Type => _file?.Type;
    public byte[] ConfigContent => _file?.ConfigContent;
    public byte[] BinaryContent => _file?.BinaryContent;
    /// <summary>
    /// With a null file the comparison is false, and &amp;&amp; stops before _file.ConfigContent is
    /// read. Content of zero or one byte keeps the button hidden.
    /// </summary>
    public bool IsSocDownloadVisible => _file?.Type.ToLower() == "soc" && _file.ConfigContent != null && _file.ConfigContent.Length > 1;
    public bool IsEdsDownloadVisible => _file?.Type.ToLower() == "eds" && _file.ConfigContent != null && _file.ConfigContent.Length > 1;
    /// <summary>
    /// EDI and ESI files share the same buttons, for both configuration and binary content.
    /// </summary>
    public bool IsEdiDownloadVisible => (_file?.Type.ToLower() == "edi" || _file?.Type.ToLower() == "esi") && _file.ConfigContent != null && _file.ConfigContent.Length > 1;
    public bool IsGsdDownloadVisible => _file?.Type.ToLower() == "gsd" && _file.ConfigContent != null && _file.ConfigContent.Length > 1;
    public bool IsEdiBinaryDownloadVisible => (_file?.Type.ToLower() == "edi" || _file?.Type.ToLower() == "esi") && _file.BinaryContent != null && _file.BinaryContent.Length > 1;

    public ICommand DownloadSpsConfiguration => new RelayCommand<string>(OnDownloadSpsConfiguration);


    void OnDownloadSpsConfiguration(string file) {
        SaveToSelectedFolder(ConfigContent, "SPS Configuration File could not be created");
    }

    public ICommand DownloadSpsBinary => new RelayCommand<string>(OnDownloadSpsBinary);


    void OnDownloadSpsBinary(string file) {
        SaveToSelectedFolder(BinaryContent, "SPS Binary File could not be created");
    }

    private void SaveToSelectedFolder(byte[] content, string errorCaption) {
        // The dialog opens on the desktop, and cancelling it returns without any message.
        using var dialog = new FolderBrowserDialog {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        };
        if (dialog.ShowDialog() != DialogResult.OK) {
            return;
        }
        if (!TryResolveTargetPath(dialog.SelectedPath, FileName, out var targetPath)) {
            _dialogMessageService.ShowError($"'{FileName}' is not a valid file name.", errorCaption);
            return;
        }
        try {
            // WriteAllBytes replaces an existing file of the same name. Any exception, including
            // one for a null content array, is shown to the user instead of leaving the command.
            File.WriteAllBytes(targetPath, content);
        } catch (Exception ex) {
            _dialogMessageService.ShowError(ex, errorCaption);
        }
    }

    /// <summary>
    /// Rejects path traversal and malformed names coming from the cloud metadata: the resolved
    /// path must stay a direct child of the selected folder and keep its plain file name.
    /// </summary>
    internal static bool TryResolveTargetPath(string folder, string fileName, out string targetPath) {
        targetPath = null;
        if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(fileName)) {
            return false;
        }
        // For example, "sub/a.cfg" fails because Path.GetFileName gives "a.cfg", and a name
        // containing '*' fails the invalid-character check. "." and ".." pass both tests, so they
        // are refused explicitly.
        if (!string.Equals(fileName, Path.GetFileName(fileName), StringComparison.Ordinal)
            || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || fileName is "." or "..") {
            return false;
        }
        targetPath = Path.Combine(folder, fileName);
        return true;
    }
}
