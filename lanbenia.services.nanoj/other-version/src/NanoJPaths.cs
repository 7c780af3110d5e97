/*
 * Resolves the file and tool locations a build uses. Static properties hold paths relative to a
 * root, and instance getters join them to the project root or the toolchain root given to the
 * constructor. Generated files sit under gen, build outputs under bin, and the compiler tools
 * under toolchain/bin. Each instance getter reads the current static value on every call, so
 * changing a static path affects every existing instance.
 */
namespace lanbenia.services.nanoj {
    public class NanoJPaths {
        /// <summary>
        /// The static defaults build on each other only once, when the type initializes. Assigning
        /// a new LocalGenPath later does not move LocalMappingTxtFilePath or the other gen files;
        /// they keep their computed values and must be reassigned one by one.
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

        /// <summary>
        /// For the same reason, reassigning LocalMappingsPath leaves LocalStrippedVmmCodeCppPath
        /// where it was unless that is updated too.
        /// </summary>
        public static string LocalMappingsPath { get; set; } = Path.Combine(LocalGenPath, "mappings");

        public static string LocalStrippedVmmCodeCppPath { get; set; } = Path.Combine(LocalMappingsPath, "vmmcode.cpp");

        /// <summary>
        /// Build outputs and the user file from UsrFilePath are placed in this folder.
        /// </summary>
        public static string LocalBinPath { get; set; } = Path.Combine("bin");

        public static string LocalVmmCodeMapPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.map");

        public static string LocalVmmCodeLinesPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.lines");

        public static string LocalVmmCodeInfoPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.info");

        public static string LocalVmmCodeElfPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.elf");

        public static string LocalVmmCodeBinPath { get; set; } = Path.Combine(LocalBinPath, "vmmcode.bin");

        /// <summary>
        /// The toolchain paths are relative to ToolchainRootPath rather than the project root, and
        /// the three tool names carry an .exe suffix.
        /// </summary>
        public static string LocalToolchainFolder { get; set; } = Path.Combine("toolchain");

        public static string LocalToolchainBinFolder { get; set; } = Path.Combine(LocalToolchainFolder, "bin");

        public static string LocalGccPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-gcc.exe");

        public static string LocalObjCopyPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-objcopy.exe");

        public static string LocalReadElfPath { get; set; } = Path.Combine(LocalToolchainBinFolder, "arm-none-eabi-readelf.exe");

        /// <summary>
        /// Only stores the four values; no path is checked or created, and no getter here reads
        /// MainFilePath.
        /// </summary>
        public NanoJPaths(string projectRootPath, string toolchainRootPath, string mainFilePath, string userFileName) {
            ProjectRootPath = projectRootPath;
            ToolchainRootPath = toolchainRootPath;
            MainFilePath = mainFilePath;
            UserFileName = userFileName;
        }

        public string ProjectRootPath { get; }

        public string ToolchainRootPath { get; }

        public string MainFilePath { get; }

        public string UserFileName { get; }

        /// <summary>
        /// Each project getter returns Path.Combine(ProjectRootPath, static value), computed per
        /// call, so root "proj" gives proj/gen with the platform separator. If a static value is
        /// set to an absolute path, Path.Combine drops the root and returns that path.
        /// </summary>
        public string GenPath {
            get { return Path.Combine(ProjectRootPath, LocalGenPath); }
        }

        public string MappingTxtFilePath {
            get { return Path.Combine(ProjectRootPath, LocalMappingTxtFilePath); }
        }

        public string MappingHFilePath {
            get { return Path.Combine(ProjectRootPath, LocalMappingHFilePath); }
        }

        public string MappingCxxFilePath {
            get { return Path.Combine(ProjectRootPath, LocalMappingCxxFilePath); }
        }

        public string UserLdFilePath {
            get { return Path.Combine(ProjectRootPath, LocalUserLdFilePath); }
        }

        public string WrapperHFilePath {
            get { return Path.Combine(ProjectRootPath, LocalWrapperHFilePath); }
        }

        public string WrapperOFilePath {
            get { return Path.Combine(ProjectRootPath, LocalWrapperOFilePath); }
        }

        public string WrapperCFilePath {
            get { return Path.Combine(ProjectRootPath, LocalWrapperCFilePath); }
        }

        public string TypesHFilePath {
            get { return Path.Combine(ProjectRootPath, LocalTypesHFilePath); }
        }

        public string MappingsPath {
            get { return Path.Combine(ProjectRootPath, LocalMappingsPath); }
        }

        public string StrippedVmmCodeCppPath {
            get { return Path.Combine(ProjectRootPath, LocalStrippedVmmCodeCppPath); }
        }

        public string BinPath {
            get { return Path.Combine(ProjectRootPath, LocalBinPath); }
        }

        public string VmmCodeMapPath {
            get { return Path.Combine(ProjectRootPath, LocalVmmCodeMapPath); }
        }

        public string VmmCodeLinesPath {
            get { return Path.Combine(ProjectRootPath, LocalVmmCodeLinesPath); }
        }

        public string VmmCodeInfoPath {
            get { return Path.Combine(ProjectRootPath, LocalVmmCodeInfoPath); }
        }

        public string VmmCodeElfPath {
            get { return Path.Combine(ProjectRootPath, LocalVmmCodeElfPath); }
        }

        public string VmmCodeBinPath {
            get { return Path.Combine(ProjectRootPath, LocalVmmCodeBinPath); }
        }

        /// <summary>
        /// Joins three parts and puts UserFileName inside the bin folder, as in
        /// proj/bin/&lt;UserFileName&gt;. It follows LocalBinPath because it has no static of its
        /// own.
        /// </summary>
        public string UsrFilePath {
            get { return Path.Combine(ProjectRootPath, LocalBinPath, UserFileName); }
        }

        /// <summary>
        /// The toolchain getters join ToolchainRootPath instead, so with root "sdk", GccPath
        /// becomes sdk/toolchain/bin/arm-none-eabi-gcc.exe.
        /// </summary>
        public string ToolchainFolder {
            get { return Path.Combine(ToolchainRootPath, LocalToolchainFolder); }
        }

        public string ToolchainBinFolder {
            get { return Path.Combine(ToolchainRootPath, LocalToolchainBinFolder); }
        }

        public string GccPath {
            get { return Path.Combine(ToolchainRootPath, LocalGccPath); }
        }

        public string ObjCopyPath {
            get { return Path.Combine(ToolchainRootPath, LocalObjCopyPath); }
        }

        public string ReadElfPath {
            get { return Path.Combine(ToolchainRootPath, LocalReadElfPath); }
        }
    }
}
