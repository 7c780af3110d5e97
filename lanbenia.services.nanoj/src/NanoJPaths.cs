/*
 * Resolves every file and tool location a build uses from two roots given at construction. Static
 * Local* properties hold relative paths: generated sources under gen, build outputs under bin, and
 * toolchain executables under toolchain/bin. Each instance getter joins one of them onto
 * ProjectRootPath or ToolchainRootPath on each call, so the static values are shared by all
 * instances and read at the moment a getter runs. The constructor rejects missing roots or empty
 * names, so a constructed object has all four values set.
 */
namespace lanbenia.services.nanoj;

public class NanoJPaths
{
    public string ProjectRootPath { get; } = string.Empty;
    public string ToolchainRootPath { get; } = string.Empty;
    public string MainFilePath { get; } = string.Empty;
    public string UserFileName { get; } = string.Empty;

    public NanoJPaths(string projectRootPath, string toolchainRootPath, string mainFilePath, string userFileName)
    {
        // Path.Exists accepts either a file or a directory at each root and returns false for
        // null, so null and missing roots both end in the ArgumentException below.
        if (Path.Exists(projectRootPath) &&
            Path.Exists(toolchainRootPath) &&
            !String.IsNullOrEmpty(userFileName) &&
            !String.IsNullOrEmpty(mainFilePath))
        {
            ProjectRootPath = projectRootPath;
            ToolchainRootPath = toolchainRootPath;
            MainFilePath = mainFilePath;
            UserFileName = userFileName;
        }
        else
        {
            throw new ArgumentException("Cannot initialize NanoJPaths");
        }
    }

    // The toolchain executables carry ".exe" on Windows hosts only.
    private static readonly string ExeSuffix = OperatingSystem.IsWindows() ? ".exe" : string.Empty;

    /// <summary>
    /// Each Local* initializer runs once, in declaration order, so later ones read values already
    /// set above; moving one above its base would pass null to Path.Combine, which throws. Setting
    /// a base afterwards does not update the paths built from it: assigning LocalGenPath later
    /// leaves LocalMappingTxtFilePath at gen/mapping.txt.
    /// </summary>
    public static string LocalGenPath { get; set; } = Path.Combine("gen");
    public static string LocalMappingTxtFilePath { get; set; } = Path.Combine(LocalGenPath, "mapping.txt");
    public static string LocalMappingHFilePath { get; set; } = Path.Combine(LocalGenPath, "mapping.h");
    public static string LocalMappingCxxFilePath { get; set; } = Path.Combine(LocalGenPath, "mapping.cxx");
    public static string LocalUserLdFilePath { get; set; } = Path.Combine(LocalGenPath, "user.ld");
    public static string LocalWrapperHFilePath { get; set; } = Path.Combine(LocalGenPath, "wrapper.h");
    public static string LocalWrapperOFilePath { get; set; } = Path.Combine(LocalGenPath, "wrapper.o");
    public static string LocalWrapperCFilePath { get; set; } = Path.Combine(LocalGenPath, "wrapper.c");
    public static string LocalTypesHFilePath { get; set; } = Path.Combine(LocalGenPath, "types.h");
    public static string LocalMappingsPath { get; set; } = Path.Combine(LocalGenPath, "mappings");
    public static string LocalStrippedVmmCodeCppPath { get; set; } = Path.Combine(LocalMappingsPath, "vmmcode.cpp");
    public static string LocalBinPath { get; set; } = Path.Combine("bin");
    public static string LocalVmmCodeMapPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.map");
    public static string LocalVmmCodeLinesPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.lines");
    public static string LocalVmmCodeInfoPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.info");
    public static string LocalVmmCodeElfPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.elf");
    public static string LocalVmmCodeBinPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.bin");
    public static string LocalToolchainFolder { get; set; } = Path.Combine("toolchain");
    public static string LocalToolchainBinFolder { get; set; } = Path.Combine(LocalToolchainFolder, "bin");
    /// <summary>
    /// On Windows this is toolchain\bin\arm-none-eabi-gcc.exe and elsewhere
    /// toolchain/bin/arm-none-eabi-gcc, because ExeSuffix is chosen once from the host OS.
    /// </summary>
    public static string LocalGccPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-gcc" + ExeSuffix);
    public static string LocalObjCopyPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-objcopy" + ExeSuffix);
    public static string LocalReadElfPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-readelf" + ExeSuffix);


    /// <summary>
    /// Path.Combine discards the root when its second part is rooted, so if a Local* property has
    /// been set to an absolute path, this getter and the ones below return that path unchanged.
    /// </summary>
    public string GenPath
    {
        get { return Path.Combine(ProjectRootPath, LocalGenPath); }
    }

    public string MappingTxtFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalMappingTxtFilePath); }
    }

    public string MappingHFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalMappingHFilePath); }
    }

    public string MappingCxxFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalMappingCxxFilePath); }
    }

    public string UserLdFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalUserLdFilePath); }
    }

    public string WrapperHFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalWrapperHFilePath); }
    }

    public string WrapperOFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalWrapperOFilePath); }
    }

    public string WrapperCFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalWrapperCFilePath); }
    }

    public string TypesHFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalTypesHFilePath); }
    }

    public string MappingsPath
    {
        get { return Path.Combine(ProjectRootPath, LocalMappingsPath); }
    }

    public string StrippedVmmCodeCppPath
    {
        get { return Path.Combine(ProjectRootPath, LocalStrippedVmmCodeCppPath); }
    }

    public string BinPath
    {
        get { return Path.Combine(ProjectRootPath, LocalBinPath); }
    }

    public string VmmCodeMapPath
    {
        get { return Path.Combine(ProjectRootPath, LocalVmmCodeMapPath); }
    }

    public string VmmCodeLinesPath
    {
        get { return Path.Combine(ProjectRootPath, LocalVmmCodeLinesPath); }
    }

    public string VmmCodeInfoPath
    {
        get { return Path.Combine(ProjectRootPath, LocalVmmCodeInfoPath); }
    }

    public string VmmCodeElfPath
    {
        get { return Path.Combine(ProjectRootPath, LocalVmmCodeElfPath); }
    }

    public string VmmCodeBinPath
    {
        get { return Path.Combine(ProjectRootPath, LocalVmmCodeBinPath); }
    }

    /// <summary>
    /// The only path built from a per-instance name rather than a static one: root /p with
    /// UserFileName app.usr gives /p/bin/app.usr, beside the vmmcode outputs in LocalBinPath.
    /// </summary>
    public string UsrFilePath
    {
        get { return Path.Combine(ProjectRootPath, LocalBinPath, UserFileName); }
    }

    public string ToolchainFolder
    {
        get { return Path.Combine(ToolchainRootPath, LocalToolchainFolder); }
    }

    public string ToolchainBinFolder
    {
        get { return Path.Combine(ToolchainRootPath, LocalToolchainBinFolder); }
    }

    /// <summary>
    /// Joined onto ToolchainRootPath, not the project root: with toolchain root /opt/t on Linux
    /// this gives /opt/t/toolchain/bin/arm-none-eabi-gcc.
    /// </summary>
    public string GccPath
    {
        get { return Path.Combine(ToolchainRootPath, LocalGccPath); }
    }

    public string ObjCopyPath
    {
        get { return Path.Combine(ToolchainRootPath, LocalObjCopyPath); }
    }

    public string ReadElfPath
    {
        get { return Path.Combine(ToolchainRootPath, LocalReadElfPath); }
    }
}
