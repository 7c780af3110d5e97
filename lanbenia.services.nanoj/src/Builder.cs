using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using lanbenia.techbase.reflection;
using lanbenia.techbase.utils;
using Serilog;
using Version = lanbenia.services.nanoj.model.enums.Version;

namespace lanbenia.services.nanoj
{
    /// <summary>
    /// Main class of NanoJ
    /// </summary>
    public class Builder
    {
        private bool _initialized = false;

        /// <summary>
        /// Initializes NanoJ. Extract the toolchain from a ZIP File if present
        /// </summary>
        /// <param name="toolchainRootPath">path toolchain folder</param>
        public void Initialize(string toolchainRootPath)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var toolchainPath = Path.Combine(toolchainRootPath, "toolchain.zip");
                    var paths = new NanoJPaths(string.Empty, toolchainRootPath, string.Empty, string.Empty);
                    if (File.Exists(toolchainPath))
                    {
                        if (Directory.Exists(paths.ToolchainFolder))
                        {
                            Directory.Delete(paths.ToolchainFolder, recursive: true);
                        }

                        ZipFile.ExtractToDirectory(toolchainPath, paths.ToolchainFolder);
                    }
                    _initialized = true;
                }
                catch (Exception ex)
                {
                    Log.Error("Error preparing NanoJ toolchain", ex);
                }
            });
        }

        /// <summary>
        /// True when NanoJ was initialized & ready to build without errors. False if initialization failed or hasn't taken place
        /// </summary>
        public bool Initialized => _initialized;

        /// <summary>
        /// Starts the build of a NanoJ program.
        /// </summary>
        /// <param name="projectRootPath">The root directory of the project.</param>
        /// <param name="mainFilePath">The path of the file containing the entry point. This must be a relative path into the project root.</param>
        /// <param name="linkerInformation">Contains all the linker attributes.</param>
        /// <param name="toolchainRootPath">The directory where the toolchain is located.</param>
        /// <param name="usrFileName">Name for the output file (*.usr).</param>
        /// <returns>Returns whether the build succeeded or produced errors.</returns>
        public BuildResult Build(string projectRootPath, string mainFilePath, LinkerInformation linkerInformation,
                                 string toolchainRootPath, string usrFileName)
        {
            var paths = new NanoJPaths(projectRootPath, toolchainRootPath, mainFilePath, usrFileName);
            var result = new BuildResult(paths);

            if (!_initialized)
            {
                result.AddError($"NanoJ is not yet initialized.", null);
                return result;
            }

            try
            {
                CheckAccess(paths);
            }
            catch (Exception ex)
            {
                result.AddError($"Access error - {ex.Message}.", null);
                return result;
            }

            result.AddInfo("Building NanoJ program started...");

            try
            {
                GenerateBaseStructure(paths, linkerInformation);
            }
            catch (Exception ex)
            {
                result.AddError($"Error occured when generating base structure - {ex.Message}", null);
                return result;
            }

            var mappings = ExtractMappingFromFile(paths.MainFilePath, result);
            if (result.Status != BuildStatus.Ok)
            {
                return result;
            }

            try
            {
                GenerateMappingTxt(mappings, paths);
            }
            catch (Exception ex)
            {
                result.AddError($"Error occured when generating {Path.GetFileName(paths.MappingTxtFilePath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                GenerateMappingH(mappings, paths);
            }
            catch (Exception ex)
            {
                result.AddError($"Error occured when generating {Path.GetFileName(paths.MappingHFilePath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                GenerateMappingCxx(mappings, paths);
            }
            catch (Exception ex)
            {
                result.AddError($"Error occured when generating {Path.GetFileName(paths.MappingCxxFilePath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                RemoveMappingsFromSourceFile(paths);
            }
            catch (Exception ex)
            {
                result.AddError($"Error occured when removing the mappings from {Path.GetFileName(paths.StrippedVmmCodeCppPath)} - {ex.Message}", null);
                return result;
            }

            result.AddInfo("Created mapping files.");

            try
            {
                var reason = BuildElfFile(paths, linkerInformation, GetAdditionalCppFiles(paths), result);
                foreach (var message in result.Messages)
                {
                    if (message.Type == NanoJConsoleMessageType.Error)
                    {
                        throw new ArgumentException($"Build errors.");
                    }
                }
                Log.Logger.Information(reason);
            }
            catch (Exception ex)
            {
                result.AddError($"Error compiling elf file {Path.GetFileName(paths.VmmCodeElfPath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                var reason = BuildBinFile(paths, result);
                Log.Logger.Information(reason);
            }
            catch (Exception ex)
            {
                result.AddError($"Error compiling bin file {Path.GetFileName(paths.VmmCodeBinPath)} - {ex.Message}", null);
                return result;
            }

            result.AddInfo("Created bin file.");

            try
            {
                string lines = BuildLinesFile(paths, result);
                File.WriteAllText(paths.VmmCodeLinesPath, lines);
            }
            catch (Exception ex)
            {
                result.AddError($"Error compiling lines file {Path.GetFileName(paths.VmmCodeLinesPath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                string lines = BuildInfoFile(paths, result);
                File.WriteAllText(paths.VmmCodeInfoPath, lines);
            }
            catch (Exception ex)
            {
                result.AddError($"Error compiling info file {Path.GetFileName(paths.VmmCodeInfoPath)} - {ex.Message}", null);
                return result;
            }

            try
            {
                byte[] usr = BuildUsrFile(paths, mappings, linkerInformation, result);
                File.WriteAllBytes(paths.UsrFilePath, usr);
            }
            catch (Exception ex)
            {
                result.AddError($"Error compiling info file {usrFileName} - {ex.Message}", null);
                return result;
            }

            if (result.Status == BuildStatus.Ok)
            {
                result.Status = BuildStatus.Success;
            }

            result.AddInfo($"NanoJ program build successful.");
            return result;
        }

        /// <summary>
        /// Checks access to project path and nanoj toolchain.
        /// </summary>
        /// <param name="paths">Container containing file and location data.</param>
        /// <exception cref="Exception">In case of no access.</exception>
        private void CheckAccess(NanoJPaths paths)
        {
            string fileName = $"test_{Guid.NewGuid():N}.txt";
            string text = "Testing access";
            //write into files in nanoj directories
            var pathsToCheck = new string[] { paths.ProjectRootPath, paths.ToolchainRootPath };

            foreach (var location in pathsToCheck)
            {
                var nanojFilePath = Path.Combine(location, fileName);
                File.WriteAllText(nanojFilePath, text);
                File.Delete(nanojFilePath);
            }

            File.ReadAllLines(paths.MainFilePath);
        }

        /// <summary>
        /// Returns the default program code for NanoJ
        /// </summary>
        /// <returns>default code as string</returns>
        public string GetDefaultProgramText()
        {
            return ReflectionHelper.GetEmbeddedTextFile(Assembly.GetExecutingAssembly(), "lib.vmmcode.cpp");
        }

        /// <summary>
        /// Generates the base structure Bin-/Gen-folder and linker file.
        /// </summary>
        /// <param name="paths">Container containing file and location data.</param>
        /// <param name="linkerInformation">Container containing linker specific data.</param>
        public void GenerateBaseStructure(NanoJPaths paths, LinkerInformation linkerInformation)
        {
            // (Re)create bin folder
            var binFolder = Directory.CreateDirectory(paths.BinPath);
            if (binFolder.Exists)
            {
                Directory.Delete(binFolder.FullName, recursive: true);
            }

            binFolder = Directory.CreateDirectory(binFolder.FullName);
            Log.Logger.Information(binFolder.FullName + " created successfully.");

            // (Re)create gen folder
            var genFolder = new DirectoryInfo(paths.GenPath);
            if (genFolder.Exists)
            {
                Directory.Delete(genFolder.FullName, recursive: true);
            }

            genFolder = Directory.CreateDirectory(genFolder.FullName);
            Log.Logger.Information(genFolder.FullName + " created successfully.");

            // Generate linker file with correct values
            File.WriteAllText(paths.UserLdFilePath, GenerateLinkerFileText(linkerInformation));

            var assembly = Assembly.GetExecutingAssembly();

            switch (linkerInformation.Version)
            {
                case Version.Legacy:
                    File.WriteAllText(paths.TypesHFilePath, ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.v2.types.h"));
                    File.WriteAllText(paths.WrapperHFilePath, ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.v2.wrapper.h"));
                    File.WriteAllBytes(paths.WrapperOFilePath, ReflectionHelper.GetEmbeddedBinaryFile(assembly, "lib.v2.wrapper.o"));
                    break;
                case Version.V3:
                    File.WriteAllText(paths.TypesHFilePath, ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.v3.types.h"));
                    File.WriteAllText(paths.WrapperHFilePath, ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.v3.wrapper.h"));
                    File.WriteAllText(paths.WrapperCFilePath, ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.v3.wrapper.c"));
                    break;
            }

            // (Re)create mapping folder
            var mappingsFolder = Directory.CreateDirectory(paths.MappingsPath);
            Log.Logger.Information(mappingsFolder.FullName + " created successfully.");
        }

        /// <summary>
        /// Generates the linker text based on default text from embedded file
        /// </summary>
        /// <param name="linkerInformation">containing linker information</param>
        /// <returns>Text for user.ld</returns>
        public string GenerateLinkerFileText(LinkerInformation linkerInformation)
        {
            string linkerFormatText = ReflectionHelper.GetEmbeddedTextFile(Assembly.GetExecutingAssembly(), "lib.user.ld");
            string pattern;

            pattern = @"  rom \(rx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            var replacement = $"  rom (rx)  : ORIGIN = 0x{linkerInformation.RomOrigin:x8}, LENGTH = {linkerInformation.RomLength}";
            linkerFormatText = Regex.Replace(linkerFormatText, pattern, replacement);


            pattern = @"  input\(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replacement = $"  input(rwx)  : ORIGIN = 0x{linkerInformation.InputOrigin:x8}, LENGTH = {linkerInformation.InputLength}";
            linkerFormatText = Regex.Replace(linkerFormatText, pattern, replacement);

            pattern = @"  output \(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replacement = $"  output (rwx)  : ORIGIN = 0x{linkerInformation.OutputOrigin:x8}, LENGTH = {linkerInformation.OutputLength}";
            linkerFormatText = Regex.Replace(linkerFormatText, pattern, replacement);

            pattern = @"  inoutput\(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replacement = $"  inoutput(rwx)  : ORIGIN = 0x{linkerInformation.InoutputOrigin:x8}, LENGTH = {linkerInformation.InoutputLength}";
            linkerFormatText = Regex.Replace(linkerFormatText, pattern, replacement);

            pattern = @"  ram \(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replacement = $"  ram (rwx)  : ORIGIN = 0x{linkerInformation.RamOrigin:x8}, LENGTH = {linkerInformation.RamLength}";
            linkerFormatText = Regex.Replace(linkerFormatText, pattern, replacement);

            return linkerFormatText;
        }

        private Mapping CreateMappingFromString(string input)
        {
            string dataTypeGroup = "dataType";
            string nameGroup = "name";
            string typeGroup = "type";
            string indexGroup = "index";
            string subIndexGroup = "subindex";

            var pattern = $"map[\\s]+(?<{dataTypeGroup}>INT|UINT|U64|S64|U32|S32|U16|S16|U08|S08)"
                          + $"[\\s]+(?<{nameGroup}>\\S+)[\\s]+as[\\s]+(?<{typeGroup}>input|output|inout|\\w+)[\\s]+(?<{indexGroup}>0x[\\da-fA-F]+|\\d+):(?<{subIndexGroup}>0x[\\da-fA-F]+|\\d+)\\s*";

            MatchCollection? matches = Regex.Matches(input, pattern);
            if (matches is null)
            {
                Log.Logger.Error("matches is null");
                throw new ArgumentException("Internal matching error");
            }

            if (matches.Count == 0)
            {
                throw new ArgumentException("Incorrect mappings strings format!");
            }

            if (matches.Count > 1)
            {
                throw new ArgumentException("More than 1 mapping strings found!");
            }

            foreach ((Match match, InOutDataType dataType, string name) in matches.Cast<Match>().Select(match => new { match, dataType = InOutDataType.ParseFromString(match.Groups[dataTypeGroup].Value) })
                                                                                  .Select(s => new { s, name = s.match.Groups[nameGroup].Value })
                                                                                  .Select(s => (s.s.match, s.s.dataType, s.name)))
            {
                //Try parsing the parts. This can fail if type or index or subindex is wrong. This is not catched by the regex.
                InOutType? inOutType;
                try
                {
                    inOutType = InOutType.ParseFromString(match.Groups[typeGroup].Value);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Invalid type - {ex.Message}");
                }

                ushort index;
                try
                {
                    string indexString = match.Groups[indexGroup].Value;
                    int fromBase = indexString.StartsWith("0x") ? 16 : 10;
                    index = Convert.ToUInt16(indexString, fromBase);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Invalid index - {ex.Message}");
                }

                byte subIndex;
                try
                {
                    string subIndexString = match.Groups[subIndexGroup].Value;
                    int fromBase = subIndexString.StartsWith("0x") ? 16 : 10;
                    subIndex = Convert.ToByte(subIndexString, fromBase);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Invalid subindex - {ex.Message}");
                }
                return new Mapping(inOutType, name, dataType, index, subIndex);
            }
            return null;
        }

        /// <summary>
        /// Goes through the file at specified path and looks for lines that start with a mapping statement.
        /// Builds a list of Mapping objects that contains all mappings found in the file.
        /// </summary>
        /// <param name="filePath">Path to the main file.</param>
        /// <returns>A List of the extracted Mappings.</returns>
        private List<Mapping> ExtractMappingFromFile(string filePath, BuildResult buildResult)
        {
            List<Mapping> mappings = new List<Mapping>();

            string[] lines = File.ReadAllLines(filePath);

            int lineIndex = 0;
            //Go through all lines and check if it begins with a mapping.
            foreach (var line in lines)
            {
                ++lineIndex;
                if (!Regex.IsMatch(line.Trim(), @"^map\s"))
                {
                    continue;
                }

                try
                {
                    var mapping = CreateMappingFromString(line);
                    if (mapping != null)
                    {
                        mappings.Add(mapping);
                    }
                }
                catch (Exception ex)
                {
                    buildResult.AddError($"Cannot extract mapping - {ex.Message}", new FileLocationInformation(filePath, lineIndex, 0));
                }
            }
            return mappings;
        }

        /// <summary>
        /// Generates the mapping.txt
        /// </summary>
        /// <param name="mappings">List of mappings.</param>
        /// <param name="paths">Container containing file and location data.</param>
        public void GenerateMappingTxt(List<Mapping> mappings, NanoJPaths paths)
        {
            var inputMappingsStringBuilder = new StringBuilder();
            var outputMappingsStringBuilder = new StringBuilder();
            var inoutMappingsStringBuilder = new StringBuilder();
            inputMappingsStringBuilder.Append($"{InOutType.In.MappingTxtName}");
            outputMappingsStringBuilder.Append($"{InOutType.Out.MappingTxtName}");
            inoutMappingsStringBuilder.Append($"{InOutType.Inout.MappingTxtName}");
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inputMappingsStringBuilder.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    case InOutTypeEnum.Out:
                        outputMappingsStringBuilder.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappingsStringBuilder.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    default:
                        throw new ArgumentException($"Not a valid InOut Mapping type.");
                }
            }
            File.WriteAllText(paths.MappingTxtFilePath,
                              inputMappingsStringBuilder.ToString() + outputMappingsStringBuilder.ToString() +
                              inoutMappingsStringBuilder.ToString());
        }

        /// <summary>
        /// Generates the mapping.h
        /// </summary>
        /// <param name="mappings">List of mappings.</param>
        /// <param name="paths">Container containing file and location data.</param>
        public void GenerateMappingH(List<Mapping> mappings, NanoJPaths paths)
        {
            var inputMappingsStringBuilder = new StringBuilder();
            var outputMappingsStringBuilder = new StringBuilder();
            var inoutMappingsStringBuilder = new StringBuilder();
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inputMappingsStringBuilder.Append(
                            mapping.InOutDataType.ShortName + " " + mapping.Name + ";" + Environment.NewLine);
                        break;
                    case InOutTypeEnum.Out:
                        outputMappingsStringBuilder.Append(
                            mapping.InOutDataType.ShortName + " " + mapping.Name + ";" + Environment.NewLine);
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappingsStringBuilder.Append(
                            mapping.InOutDataType.ShortName + " " + mapping.Name + ";" + Environment.NewLine);
                        break;
                    default:
                        throw new ArgumentException($"Not a valid InOut Mapping type.");
                }
            }

            string outputString = @"/* GENERATED FILE, DO NOT EDIT! */
#ifndef MAPPING_H_
#define MAPPING_H_
#include ""types.h""

";


            if (inputMappingsStringBuilder.ToString() != string.Empty)
            {
                outputString +=
                    $@"typedef PACKED(struct{{
    {inputMappingsStringBuilder.ToString()}
}}) {InOutType.In.ShortName}_type;
extern {InOutType.In.ShortName}_type {InOutType.In.UpperShortName};
";
            }

            if (outputMappingsStringBuilder.ToString() != string.Empty)
            {
                outputString += $@"typedef PACKED(struct{{
    {outputMappingsStringBuilder.ToString()}
}}) {InOutType.Out.ShortName}_type;
extern {InOutType.Out.ShortName}_type {InOutType.Out.UpperShortName};
";
            }

            if (inoutMappingsStringBuilder.ToString() != string.Empty)
            {
                outputString += $@"typedef PACKED(struct{{
    {inoutMappingsStringBuilder.ToString()}
}}) {InOutType.Inout.ShortName}_type;
extern {InOutType.Inout.ShortName}_type {InOutType.Inout.UpperShortName};
";
            }

            outputString += "#endif";

            File.WriteAllText(paths.MappingHFilePath, outputString);
        }

        /// <summary>
        /// Generates the mapping.cpp
        /// </summary>
        /// <param name="mappings">List of mappings.</param>
        /// <param name="paths">Container containing file and location data.</param>
        public void GenerateMappingCxx(List<Mapping> mappings, NanoJPaths paths)
        {
            bool hasInputMappings = false;
            bool hasOutputMappings = false;
            bool hasInoutMappings = false;
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        hasInputMappings = true;
                        break;
                    case InOutTypeEnum.Out:
                        hasOutputMappings = true;
                        break;
                    case InOutTypeEnum.Inout:
                        hasInoutMappings = true;
                        break;
                    default:
                        throw new ArgumentException($"Not a valid InOut Mapping type.");
                }
            }

            string pcMappingText = "";
            string dosMappingText = "";

            if (hasInputMappings)
            {
                pcMappingText += $"{InOutType.In.ShortName}_type {InOutType.In.UpperShortName};\r\n";
                dosMappingText += $"{InOutType.In.ShortName}_type __attribute__((section(\"{InOutType.In.SectionName}\"))) {InOutType.In.UpperShortName};\r\n";
            }

            if (hasOutputMappings)
            {
                pcMappingText += $"{InOutType.Out.ShortName}_type {InOutType.Out.UpperShortName};\r\n";
                dosMappingText += $"{InOutType.Out.ShortName}_type __attribute__((section(\"{InOutType.Out.SectionName}\"))) {InOutType.Out.UpperShortName};\r\n";
            }

            if (hasInoutMappings)
            {
                pcMappingText += $"{InOutType.Inout.ShortName}_type {InOutType.Inout.UpperShortName};\r\n";
                dosMappingText += $"{InOutType.Inout.ShortName}_type __attribute__((section(\"{InOutType.Inout.SectionName}\"))) {InOutType.Inout.UpperShortName};\r\n";
            }

            string outputString = $@"/* GENERATED FILE, DO NOT EDIT! */
#include ""mapping.h""
#ifdef TARGET_PLATFORM_PC
{pcMappingText}#else
{dosMappingText}#endif";

            File.WriteAllText(paths.MappingCxxFilePath, outputString);
        }

        /// <summary>
        /// Removes the mappings from main file by commenting out the lines.
        /// </summary>
        /// <param name="paths">Container containing file and location data.</param>
        public void RemoveMappingsFromSourceFile(NanoJPaths paths)
        {
            string[] lines = File.ReadAllLines(paths.MainFilePath);

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].TrimStart().StartsWith("map "))
                {
                    lines[i] = lines[i].Insert(0, "// ");
                }
            }

            File.WriteAllLines(paths.StrippedVmmCodeCppPath, lines);
        }

        //Return list with full paths of C++ files.
        private List<string> GetAdditionalCppFiles(NanoJPaths paths)
        {
            var projectRoot = new DirectoryInfo(paths.ProjectRootPath);
            List<string> files = projectRoot.EnumerateFiles().Where(file => Path.GetExtension(file.Name) == ".cpp").Select(file => file.FullName).ToList();
            files.Remove(paths.MainFilePath);
            return files;
        }

        /// <summary>
        /// Executes a toolchain command and adds its error output to the build result.
        /// </summary>
        private string ExecuteCommand(string command, List<string> args, BuildResult result)
        {
            var errors = new List<string>();
            string joinedArguments = string.Join(' ', args);
            string output = ProcessHelper.ExecuteCommand(command, joinedArguments, errors);
            ParseErrorData(errors, result);
            return output;
        }

        /// <summary>
        /// Converts the error output of the toolchain into warnings and errors of the build result.
        /// </summary>
        private void ParseErrorData(List<string> errors, BuildResult result)
        {
            string functionMarker = "In function";
            int lineIndex = 0;
            foreach (var line in errors)
            {
                if (!string.IsNullOrWhiteSpace(line) && !line.Contains(functionMarker))
                {
                    if (line.Contains("warning:"))
                    {
                        result.AddWarning(string.Join(Environment.NewLine, errors.GetRange(lineIndex, Math.Min(3, errors.Count - lineIndex))), ExtractLineLocationFromString(line));
                    }
                    else if (line.Contains("error:"))
                    {
                        if (errors.Count > lineIndex + 2)
                        {
                            result.AddError(string.Join(Environment.NewLine, errors.GetRange(lineIndex, 3)), ExtractLineLocationFromString(line));
                        }
                        else
                        {
                            result.AddError(string.Join(Environment.NewLine, errors.GetRange(lineIndex, errors.Count - lineIndex)), ExtractLineLocationFromString(line));
                        }
                    }
                    else
                    {
                        result.AddInfo(line);
                    }
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Executes command line calls needed to build the ELF file.
        /// </summary>
        private string BuildElfFile(NanoJPaths paths, LinkerInformation info, List<string> additionalCppFiles, BuildResult result)
        {
            List<string> arguments = new List<string>();

            arguments.Add("-nostdlib");
            arguments.Add("-fno-exceptions");
            arguments.Add("-fmessage-length=0");
            arguments.Add("-fno-common");
            arguments.Add("-mcpu=cortex-m4");
            arguments.Add("-O0");
            arguments.Add("-g");
            arguments.Add("-Wa,-a,-ad");
            arguments.Add("-mthumb");
            arguments.Add("-Wall");
            arguments.Add("-static");
            arguments.Add("-fno-common");
            arguments.Add("-fgcse-after-reload");
            arguments.Add(" -fno-builtin");
            arguments.Add("-fsingle-precision-constant");
            arguments.Add("-fdata-sections");
            arguments.Add($"-Wl,-Map=\"{paths.VmmCodeMapPath}\",--gc-sections");
            arguments.Add($"-I \"{paths.ToolchainFolder}\"");
            arguments.Add($"-I \"{paths.GenPath}\"");
            arguments.Add("-I .");
            arguments.Add($"-I \"{paths.ProjectRootPath}\"");
            arguments.Add($"-T \"{paths.UserLdFilePath}\"");
            arguments.Add($"-o \"{paths.VmmCodeElfPath}\"");
            if (info.Version == Version.V3)
            {
                arguments.Add($"\"{paths.WrapperCFilePath}\"");
            }
            else
            {
                arguments.Add($"\"{paths.WrapperOFilePath}\"");
            }
            arguments.Add("-xc++ " + $"\"{paths.MappingCxxFilePath}\"");
            arguments.Add("-xc++ " + $"\"{paths.StrippedVmmCodeCppPath}\"");
            foreach (var file in additionalCppFiles)
            {
                arguments.Add("-xc++ " + $"\"{file}\"");
            }
            arguments.Add($"\"{paths.MappingHFilePath}\"");


            return ExecuteCommand(paths.GccPath, arguments, result);
        }

        /// <summary>
        /// Executes command line calls needed to build the BIN file.
        /// </summary>
        private string BuildBinFile(NanoJPaths paths, BuildResult result)
        {
            List<string> arguments = new List<string>();

            arguments.Add($"-R {InOutType.Inout.SectionName}");
            arguments.Add($"-R {InOutType.In.SectionName}");
            arguments.Add($"-R {InOutType.Out.SectionName}");
            arguments.Add($"-O binary");
            arguments.Add($"\"{paths.VmmCodeElfPath}\"");
            arguments.Add($"\"{paths.VmmCodeBinPath}\"");

            return ExecuteCommand(paths.ObjCopyPath, arguments, result);
        }

        /// <summary>
        /// Executes command line calls needed to build the bytecode lines file.
        /// </summary>
        private string BuildLinesFile(NanoJPaths paths, BuildResult result)
        {
            List<string> arguments = new List<string>();

            arguments.Add("--debug-dump=decodedline,");
            arguments.Add($"\"{paths.VmmCodeElfPath}\"");

            return ExecuteCommand(paths.ReadElfPath, arguments, result);
        }

        /// <summary>
        /// Executes command line calls needed to build the bytecode info file.
        /// </summary>
        private string BuildInfoFile(NanoJPaths paths, BuildResult result)
        {
            List<string> arguments = new List<string>();

            arguments.Add("--debug-dump=info,");
            arguments.Add($"\"{paths.VmmCodeElfPath}\"");

            return ExecuteCommand(paths.ReadElfPath, arguments, result);
        }

        /// <summary>
        /// Executes command line calls needed to build the USR file.
        /// </summary>
        private byte[] BuildUsrFile(NanoJPaths paths,
                                    List<Mapping> mappings,
                                    LinkerInformation linkerInformation,
                                    BuildResult result)
        {
            byte[] binFile = File.ReadAllBytes(paths.VmmCodeBinPath);
            int additionalBytesCount = binFile.Length % 4;
            if (additionalBytesCount != 0)
            {
                additionalBytesCount = 4 - additionalBytesCount;
            }

            byte[] crcInputFile = new byte[binFile.Length + additionalBytesCount];
            Buffer.BlockCopy(binFile, 0, crcInputFile, 0, binFile.Length);

            byte[] header = BuildNanoJUsrFileHeader(mappings, binFile.Length, linkerInformation);
            byte[] footer = BuildNanoJUsrFileFooter(crcInputFile);

            var usrFile = new byte[header.Length + footer.Length + crcInputFile.Length];
            Array.Copy(header, usrFile, header.Length);
            Array.Copy(crcInputFile, 0, usrFile, header.Length, crcInputFile.Length);
            Array.Copy(footer, 0, usrFile, header.Length + crcInputFile.Length, footer.Length);

            //Calculate crc checksum for usr file.
            //The last value in the usr file has to contain the crc. The footer leaves it zeroed,
            //so it gets overwritten by the calculated checksum.
            //calculate crc
            Crc32Mpeg2.Reset();
            Crc32Mpeg2.CalculateChecksum(usrFile, 0, usrFile.Length);
            //cast result to byte array and copy into usr file
            byte[] crcResultBytes = BitConverter.GetBytes(Crc32Mpeg2.Result);
            Array.Copy(crcResultBytes, 0, usrFile, usrFile.Length - 4, 4);


            return usrFile;
        }

        /// <summary>
        /// Builds the Header for the USR file.
        /// </summary>
        /// <param name="mappings">List of mappings.</param>
        /// <param name="binFileLength"></param>
        /// <param name="linkerInformation"></param>
        /// <returns> The byte array representing the USR header. </returns>
        private byte[] BuildNanoJUsrFileHeader(List<Mapping> mappings, int binFileLength,
                                               LinkerInformation linkerInformation)
        {
            List<Mapping> inputMappings = new List<Mapping>();
            List<Mapping> outputMappings = new List<Mapping>();
            List<Mapping> inoutMappings = new List<Mapping>();

            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inputMappings.Add(mapping);
                        break;
                    case InOutTypeEnum.Out:
                        outputMappings.Add(mapping);
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappings.Add(mapping);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"{mapping.Type} is not a valid mapping type");
                }
            }

            byte firmwareCompatibilityNumber = 0x02;
            if (linkerInformation.Version == Version.V3)
            {
                firmwareCompatibilityNumber = 0x03;
            }

            byte[] headerBytes = new byte[512];
            headerBytes[0] = 0x4E; //N
            headerBytes[1] = 0x56; //V
            headerBytes[2] = 0x4D; //M
            headerBytes[3] = 0x4D; //M

            //version number
            headerBytes[4] = 0x00; //x.x.x.x
            headerBytes[5] = firmwareCompatibilityNumber;
            headerBytes[6] = 0x00; //x.x.x.x
            headerBytes[7] = 0x00; //x.x.x.x

            headerBytes[8] = 0x00; //hex: 00000000
            headerBytes[9] = 0x02; //hex: 00000002 is for USR PDO Subroutine Mapping File
            headerBytes[10] = 0x00;
            headerBytes[11] = 0x00;

            //add number of convar bytes
            Array.Copy(BitConverter.GetBytes(inputMappings.Count), 0, headerBytes, 12, 4);

            //add number of convar bytes
            Array.Copy(BitConverter.GetBytes(outputMappings.Count), 0, headerBytes, 16, 4);

            //add number of convar bytes
            Array.Copy(BitConverter.GetBytes(inoutMappings.Count), 0, headerBytes, 20, 4);

            headerBytes[24] = 0xFF; //Unused; set to hex: 0xFFFFFFFF
            headerBytes[25] = 0xFF; //Unused; set to hex: 0xFFFFFFFF
            headerBytes[26] = 0xFF; //Unused; set to hex: 0xFFFFFFFF
            headerBytes[27] = 0xFF; //Unused; set to hex: 0xFFFFFFFF

            //size of the byte code file
            Array.Copy(BitConverter.GetBytes(binFileLength), 0, headerBytes, 28, 4);

            int currentByte = 32;
            // Write mapping information
            for (int i = 0; i < inputMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(inputMappings[i]), 0, headerBytes, currentByte, 4);
                currentByte += 4;
            }
            for (int i = 0; i < outputMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(outputMappings[i]), 0, headerBytes, currentByte, 4);
                currentByte += 4;
            }
            for (int i = 0; i < inoutMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(inoutMappings[i]), 0, headerBytes, currentByte, 4);
                currentByte += 4;
            }

            return headerBytes;
        }

        /// <summary>
        /// Converts the mapping into 4 Bytes.
        /// Byte directions are as follows: 3-2-1-0
        /// </summary>
        /// <param name="mapping">Mapping which is wanted converted </param>
        /// <returns> Mapping in byte[] </returns>
        private byte[] MappingToBytes(Mapping mapping)
        {
            if (!BitConverter.IsLittleEndian)
            {
                throw new NotSupportedException($"Feature not supported on machines using big endian encoding.");
            }

            byte[] bytes = BitConverter.GetBytes(mapping.GetMemoryAddress());
            byte[] returnValue = new byte[4];

            /* The little endian bytes of the memory address are cut to four bytes while copying. */
            Array.Copy(bytes, returnValue, 4);

            return returnValue;
        }

        /// <summary>
        /// Builds the footer for the USR file.
        /// </summary>
        /// <param name="binFile"></param>
        /// <returns> The byte array representing the USR footer. </returns>
        private byte[] BuildNanoJUsrFileFooter(byte[] binFile)
        {
            byte[] footerBytes = new byte[64];
            footerBytes[0] = 0x4D; //M
            footerBytes[1] = 0x45; //E
            footerBytes[2] = 0x54; //T
            footerBytes[3] = 0x41; //A

            //version number
            footerBytes[4] = 0x01; //hex: 00000001
            footerBytes[5] = 0x00;
            footerBytes[6] = 0x00;
            footerBytes[7] = 0x00;

            footerBytes[8]  = 0x40; //hex: 00000040
            footerBytes[9]  = 0x00;
            footerBytes[10] = 0x00;
            footerBytes[11] = 0x00;

            footerBytes[12] = Convert.ToByte(DateTime.Now.Year % 100); //current year (last two digits)
            footerBytes[13] = Convert.ToByte(DateTime.Now.Month);      //current month
            footerBytes[14] = Convert.ToByte(DateTime.Now.Day);        //current day
            footerBytes[15] = Convert.ToByte(DateTime.Now.Hour);       //current hour
            footerBytes[16] = Convert.ToByte(DateTime.Now.Minute);     //current Minute
            footerBytes[17] = Convert.ToByte(DateTime.Now.Second);     //current Second

            footerBytes[18] = 0x50; //P
            footerBytes[19] = 0x4E; //N
            footerBytes[20] = 0x44; //D
            footerBytes[21] = 0x53; //S

            for (int i = 22; i < 38; i++)
            {
                footerBytes[i] = 0x20; //Reserved; set to hex: 0x20202020202020202020202020202020
            }

            return footerBytes;
        }

        /// <summary>
        ///     Extract file path and line number from a message string in the format
        ///     filepath:line:column: error/warning: ...
        ///     It splits the string at ':' and extracts the path and line number, if it fails to extract the correct
        ///     data the values are set to default
        /// </summary>
        private FileLocationInformation ExtractLineLocationFromString(string text)
        {
            string[] parts = text.Split(":");
            if (parts.Length == 6)
            {
                return new FileLocationInformation(parts[0] + ":" + parts[1], Convert.ToInt32(parts[2]), Convert.ToInt32(parts[3]));
            }

            return new FileLocationInformation(parts[0] + ":" + parts[1], 1, 0);
        }
    }
}
