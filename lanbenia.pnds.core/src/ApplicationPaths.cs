using System.Reflection;

namespace lanbenia.pnds.core;

/// <summary>
/// Is a read only record to hold and read different internal paths
/// </summary>
public readonly struct ApplicationPaths
{
    /// <summary>
    /// All sub folders should not be changed.The platform depends onth the structure
    /// </summary>
    private const string LogsSubFolder = ".\\logs";

    /// <summary>
    /// The sub folders are relative with a ".\\" prefix. GetFullPath after Combine folds that away,
    /// so the root plus ".\\db" becomes the root folder followed by "\\db".
    /// </summary>
    private const string DbSubFolder = ".\\db";
    private const string ProjectsSubFolder = ".\\projects";
    /// <summary>
    /// Themes and SystemTemplates are capitalised unlike the others. Keep the casing where the file
    /// system is case sensitive.
    /// </summary>
    private const string ThemesSubFolder = ".\\Theme";
    private const string TemplatesSubFolder = ".\\templates";
    private const string SystemTemplatesSubFolder = ".\\SystemTemplates";
    /// <summary>
    /// This sits inside the templates folder, so DefaultTemplatesFolder is always a child of
    /// TemplatesFolder.
    /// </summary>
    private const string DefaultTemplatesSubFolder = ".\\templates\\default";
    private const string TemporaryFilesSubFolder = ".\\tmp";
    private const string MetaSubFolder = ".\\meta";
    private const string MetaDataFileName = "pnds.json";
    private const string MetaSettingsFileName = "settings.json";
    private const string CommonOdFile = ".\\Resources\\ODXML\\CommonOD.xml";
    /// <summary>
    /// The last segment contains a space, so quote this path when passing it on a command line.
    /// </summary>
    private const string NanoJProjectFolder = ".\\NanoJ\\workspace\\NanoJ project";
    /// <summary>
    /// The trailing separator survives GetFullPath, so NanoJRootFolderPath ends with a separator.
    /// </summary>
    private const string NanoJRootFolder = ".\\NanoJ\\";
    /// <summary>
    /// These are bare file names with no folder, returned as is. Callers must join them to a folder
    /// themselves.
    /// </summary>
    private const string NanoJJsonFileName = "app.json";
    private const string NanoJHeaderFileName = "app.h";
    private const string NanoJCppFileName = "app.cpp";

    /// <summary>
    /// The help paths are built in layers: Help under the root, Content under Help, and the object
    /// dictionary folder under Content.
    /// </summary>
    private const string HelpSubFolder    = ".\\Help";           // under RootFolder
    private const string HelpContentSubFolder = ".\\Content";    // under HelpSubFolder
    private const string HelpContentOdSubFolder = ".\\object_dictionary_pnds"; // under HelpContentSubFolder
    private const string HelpZipFileName  = "pnds3.zip";         // under HelpSubFolder

   
    
    public string HelpFolderPath => Path.GetFullPath(Path.Combine(RootFolder, HelpSubFolder));
    public string HelpZipFilePath => Path.GetFullPath(Path.Combine(HelpFolderPath, HelpZipFileName));
    public string HelpContentFolder => Path.GetFullPath(Path.Combine(HelpFolderPath, HelpContentSubFolder));
    /// <summary>
    /// Three parts are combined, giving the root, then Help, then Content, then
    /// object_dictionary_pnds.
    /// </summary>
    public string HelpContentOdFolder =>
        Path.GetFullPath(Path.Combine(HelpFolderPath, HelpContentSubFolder, HelpContentOdSubFolder));

    /// <summary>
    /// The folder where the executable is located
    /// </summary>
    public string RootFolder => Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
                                                 Directory.GetCurrentDirectory());

    /// <summary>
    /// The Logs folder in the root directory.
    /// </summary>
    public string LogsFolder => Path.GetFullPath(Path.Combine(RootFolder, LogsSubFolder));

    /// <summary>
    /// The Db folder in the root directory.
    /// </summary>
    public string DbFolder => Path.GetFullPath(Path.Combine(RootFolder, DbSubFolder));

    /// <summary>
    /// The Templates folder in the root directory.
    /// </summary>
    public string TemplatesFolder => Path.GetFullPath(Path.Combine(RootFolder, TemplatesSubFolder));
    
    /// <summary>
    /// The Themes folder in the root directory.
    /// </summary>
    public string ThemesFolder => Path.GetFullPath(Path.Combine(RootFolder, ThemesSubFolder));

    /// <summary>
    /// The Default Templates folder in the root directory.
    /// </summary>
    public string DefaultTemplatesFolder => Path.GetFullPath(Path.Combine(RootFolder, DefaultTemplatesSubFolder));

    /// <summary>
    /// SystemTemplates is a sibling of templates under the root, not nested inside it.
    /// </summary>
    public string SystemTemplatesFolder => Path.GetFullPath(Path.Combine(RootFolder, SystemTemplatesSubFolder));

    /// <summary>
    /// The Temp folder in the root directory.
    /// </summary>
    public string TemporaryFilesFolder => Path.GetFullPath(Path.Combine(RootFolder, TemporaryFilesSubFolder));

    /// <summary>
    /// The project folder in the root directory.
    /// </summary>
    public string ProjectFolder => Path.GetFullPath(Path.Combine(RootFolder, ProjectsSubFolder));

    /// <summary>
    /// The meta folder in the root directory.
    /// </summary>
    public string MetaFolder => Path.GetFullPath(Path.Combine(RootFolder, MetaSubFolder));

    /// <summary>
    /// The metadata file in the root directory.
    /// </summary>
    public string MetadataFile => Path.GetFullPath(Path.Combine(RootFolder, MetaSubFolder, MetaDataFileName));
    
    /// <summary>
    /// The config file in the root directory.
    /// </summary>
    public string SettingsFile => Path.GetFullPath(Path.Combine(RootFolder, MetaSubFolder, MetaSettingsFileName));
    
    /// <summary>
    /// The File for CommonOD
    /// </summary>
    public string CommonOdFilePath => Path.GetFullPath(Path.Combine(RootFolder, CommonOdFile));
    
    /// <summary>
    /// The NanoJ project folder in the root directory.
    /// </summary>
    public string NanoJProjectFolderPath => Path.GetFullPath(Path.Combine(RootFolder, NanoJProjectFolder));

    /// <summary>
    /// The file name of nanoJ project variables File.
    /// </summary>
    public string NanoJVariblesJsonName => NanoJJsonFileName;
    
    /// <summary>
    /// The C header file name for the nanoj Varibles.
    /// </summary>
    public string NanoJVariblesHeaderName => NanoJHeaderFileName;
    
    /// <summary>
    /// The C++ file name for the nanoj Varibles.
    /// </summary>
    public string NanoJVariblesCppName => NanoJCppFileName;
    
    /// <summary>
    /// The NanoJ root folder in the root directory.
    /// </summary>
    public string NanoJRootFolderPath => Path.GetFullPath(Path.Combine(RootFolder, NanoJRootFolder));
}
