using lanbenia.pnds.model.parameters.complex.nanoj;

namespace lanbenia.pnds.viewmodel.modules.nanoj;

/// <summary>
/// Requests loading a file in the code editor.
/// </summary>
/// <param name="file">File to load.</param>
public class LoadFileInCodeEditorMessage(NanoJFile file)
{
    /// <summary>
    /// The file the code editor should open, set at construction.
    /// </summary>
    public NanoJFile File { get; private set; } = file;
}
