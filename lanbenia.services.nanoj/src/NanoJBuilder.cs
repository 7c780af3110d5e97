using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using lanbenia.techbase.reflection;
using lanbenia.techbase.utils;
using Serilog;
using System.Threading;
using Version = lanbenia.services.nanoj.model.enums.Version;

namespace lanbenia.services.nanoj
{
    public class NanoJBuilder
    {
        private bool _initialized = false;
        public event EventHandler<string>? CommandExecuted = null;
        private const string SearchErrors = "error:";
        private const string SearchWarnings = "warning:";
        private const string SearchFunction = "In function";

        public void Initialize(string toolchainRootPath)
        {
            _initialized = true;
        }

        public bool Initialized => _initialized;

        public BuildResult Build(NanoJPaths nanoJPaths, LinkerInformation linkerInfo, int delay, IReadOnlyCollection<string>? additionalCppFiles = null)
        {
            var buildResult = new BuildResult(nanoJPaths);
            if (!_initialized)
            {
                buildResult.AddError("NanoJ is not yet initialized.");
                return buildResult;
            }

            try
            {
                CheckAccess(nanoJPaths);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Access error - {e.Message}.");
                return buildResult;
            }

            buildResult.AddInfo("Building NanoJ program started...");
            try
            {
                GenerateBaseStructure(nanoJPaths, linkerInfo);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error occured when generating base structure - {e.Message}");
                return buildResult;
            }

            var mapping = ExtractMappingFromFile(nanoJPaths.MainFilePath, buildResult);
            if (buildResult.Status != BuildStatus.Ok)
            {
                return buildResult;
            }

            try
            {
                GenerateMappingTxt(mapping, nanoJPaths);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error occured when generating {Path.GetFileName(nanoJPaths.MappingTxtFilePath)} - {e.Message}");
                return buildResult;
            }
            try
            {
                GenerateMappingH(mapping, nanoJPaths);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error occured when generating {Path.GetFileName(nanoJPaths.MappingHFilePath)} - {e.Message}");
                return buildResult;
            }
            try
            {
                GenerateMappingCxx(mapping, nanoJPaths);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error occured when generating {Path.GetFileName(nanoJPaths.MappingCxxFilePath)} - {e.Message}");
                return buildResult;
            }

            try
            {
                RemoveMappingsFromSourceFile(nanoJPaths);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error occured when removing the mappings from {Path.GetFileName(nanoJPaths.StrippedVmmCodeCppPath)} - {e.Message}");
                return buildResult;
            }

            buildResult.AddInfo("Created mapping files.");

            try
            {
                var cppFilesToCompile = additionalCppFiles == null ? GetAdditionalCppFiles(nanoJPaths) : additionalCppFiles.ToList();
                var consoleOutput = BuildElfFile(nanoJPaths, linkerInfo, cppFilesToCompile, buildResult, delay);
                foreach (var message in buildResult.Messages)
                {
                    if (message.Type == NanoJConsoleMessageType.Error) throw new ArgumentException("Build errors.");
                }
                Log.Logger.Information(consoleOutput);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error compiling elf file {Path.GetFileName(nanoJPaths.VmmCodeElfPath)} - {e.Message}");
                return buildResult;
            }

            try
            {
                var consoleOutput = BuildBinFile(nanoJPaths, buildResult, delay);
                Log.Logger.Information(consoleOutput);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error compiling bin file {Path.GetFileName(nanoJPaths.VmmCodeBinPath)} - {e.Message}");
                return buildResult;
            }

            buildResult.AddInfo("Created bin file.");

            try
            {
                var lines = BuildLinesFile(nanoJPaths, buildResult, delay);
                File.WriteAllText(nanoJPaths.VmmCodeLinesPath, lines);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error compiling lines file {Path.GetFileName(nanoJPaths.VmmCodeLinesPath)} - {e.Message}");
                return buildResult;
            }

            try
            {
                var info = BuildInfoFile(nanoJPaths, buildResult, delay);
                File.WriteAllText(nanoJPaths.VmmCodeInfoPath, info);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error compiling info file {Path.GetFileName(nanoJPaths.VmmCodeInfoPath)} - {e.Message}");
                return buildResult;
            }

            try
            {
                var usrFile = BuildUsrFile(nanoJPaths, mapping, linkerInfo, buildResult);
                File.WriteAllBytes(nanoJPaths.UsrFilePath, usrFile);
            }
            catch (Exception e)
            {
                buildResult.AddError($"Error compiling info file {nanoJPaths.UserFileName} - {e.Message}");
                return buildResult;
            }

            if (buildResult.Status == BuildStatus.Ok)
            {
                buildResult.Status = BuildStatus.Success;
            }
            buildResult.AddInfo("NanoJ program build successful.");
            return buildResult;
        }

        private static void CheckAccess(NanoJPaths paths)
        {
            var fileName = $"test_{Guid.NewGuid():N}.txt";
            var text = "Testing access";
            string[] folders = [paths.ProjectRootPath, paths.ToolchainRootPath];
            foreach (var folder in folders)
            {
                var filePath = Path.Combine(folder, fileName);
                File.WriteAllText(filePath, text);
                File.Delete(filePath);
            }

            File.ReadAllLines(paths.MainFilePath);
        }

        public static string GetDefaultProgramText()
        {
            var assembly = Assembly.GetExecutingAssembly();
            return ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.vmmcode.cpp");
        }

        private static void GenerateBaseStructure(NanoJPaths paths, LinkerInformation linkerInformation)
        {
            var binDirInfo = Directory.CreateDirectory(paths.BinPath);
            if (binDirInfo.Exists)
            {
                Directory.Delete(binDirInfo.FullName, recursive: true);
            }

            binDirInfo = Directory.CreateDirectory(binDirInfo.FullName);
            Log.Logger.Information($"{binDirInfo.FullName} created successfully.");

            var genDirInfo = new DirectoryInfo(paths.GenPath);
            if (genDirInfo.Exists)
            {
                Directory.Delete(genDirInfo.FullName, recursive: true);
            }

            genDirInfo = Directory.CreateDirectory(genDirInfo.FullName);
            Log.Logger.Information($"{genDirInfo.FullName} created successfully.");

            var linkerFileText = GenerateLinkerFileText(linkerInformation);
            File.WriteAllText(paths.UserLdFilePath, linkerFileText);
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


            var mappingsDirInfo = Directory.CreateDirectory(paths.MappingsPath);
            Log.Logger.Information($"{mappingsDirInfo.FullName} created successfully.");
        }

        private static string GenerateLinkerFileText(LinkerInformation linkerInformation)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var text = ReflectionHelper.GetEmbeddedTextFile(assembly, "lib.user.ld");
            var regex = @"  rom \(rx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            var replace = $"  rom (rx)  : ORIGIN = 0x{linkerInformation.RomOrigin:x8}, LENGTH = {linkerInformation.RomLength}";
            text = Regex.Replace(text, regex, replace, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            regex = @"  input\(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replace = $"  input(rwx)  : ORIGIN = 0x{linkerInformation.InputOrigin:x8}, LENGTH = {linkerInformation.InputLength}";
            text = Regex.Replace(text, regex, replace, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            regex = @"  output \(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replace = $"  output (rwx)  : ORIGIN = 0x{linkerInformation.OutputOrigin:x8}, LENGTH = {linkerInformation.OutputLength}";
            text = Regex.Replace(text, regex, replace, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            regex = @"  inoutput\(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replace = $"  inoutput(rwx)  : ORIGIN = 0x{linkerInformation.InoutputOrigin:x8}, LENGTH = {linkerInformation.InoutputLength}";
            text = Regex.Replace(text, regex, replace, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            regex = @"  ram \(rwx\)  : ORIGIN = (?<origin>0x[0-9a-fA-F]{8}), LENGTH = (?<length>\d+)";
            replace = $"  ram (rwx)  : ORIGIN = 0x{linkerInformation.RamOrigin:x8}, LENGTH = {linkerInformation.RamLength}";
            text = Regex.Replace(text, regex, replace, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            return text;
        }

        private static Mapping? CreateMappingFromString(string input)
        {
            const string dataTypeGroup = "dataType";
            const string nameGroup = "name";
            const string typeGroup = "type";
            const string indexGroup = "index";
            const string subindexGroup = "subindex";
            const string pattern = $@"map[\s]+(?<{dataTypeGroup}>INT|UINT|U64|S64|U32|S32|U16|S16|U08|S08)[\s]+(?<{nameGroup}>\S+)[\s]+as[\s]+(?<{typeGroup}>input|output|inout|\w+)[\s]+(?<{indexGroup}>0x[\da-fA-F]+|\d+):(?<{subindexGroup}>0x[\da-fA-F]+|\d+)\s*";
            var matches = Regex.Matches(input, pattern, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            if (matches == null)
            {
                Log.Logger.Error("matches is null");
                throw new ArgumentException("Internal matching error");
            }
            if (matches.Count == 0) throw new ArgumentException("Incorrect mappings strings format!");
            if (matches.Count > 1) throw new ArgumentException("More than 1 mapping strings found!");

            return matches.Cast<Match>().Select(match => new { match, dataType = InOutDataType.ParseFromString(match.Groups[dataTypeGroup].Value) }).Select(s => new { s, name = s.match.Groups[nameGroup].Value }).Select(s => new { s.s.match, s.s.dataType, s.name }).Select(x =>
            {
                InOutType type;
                try
                {
                    type = InOutType.ParseFromString(x.match.Groups[typeGroup].Value);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Invalid type - " + e.Message);
                }

                ushort index;
                try
                {
                    var indexString = x.match.Groups[indexGroup].Value;
                    var fromBase = indexString.StartsWith("0x") ? 16 : 10;
                    index = Convert.ToUInt16(indexString, fromBase);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Invalid index - " + e.Message);
                }

                byte subindex;
                try
                {
                    var indexString = x.match.Groups[subindexGroup].Value;
                    var fromBase = indexString.StartsWith("0x") ? 16 : 10;
                    subindex = Convert.ToByte(indexString, fromBase);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Invalid subindex - " + e.Message);
                }

                return new Mapping(type, x.name, x.dataType, index, subindex);
            }).FirstOrDefault();
        }

        private static List<Mapping> ExtractMappingFromFile(string filePath, BuildResult buildResult)
        {
            var mappings = new List<Mapping>();
            var lines = File.ReadAllLines(filePath);

            var lineIndex = 0;
            foreach (var line in lines)
            {
                lineIndex++;
                if (!Regex.IsMatch(line, @"^\s*map\s", RegexOptions.None, TimeSpan.FromMilliseconds(300))) continue;
                try
                {
                    var mapping = CreateMappingFromString(line);
                    if (mapping != null) mappings.Add(mapping);
                }
                catch (Exception e)
                {
                    buildResult.AddError($"Cannot extract mapping - {e.Message}", new FileLocationInformation(filePath, lineIndex, 0));
                }
            }

            return mappings;
        }

        private static void GenerateMappingTxt(List<Mapping> mappings, NanoJPaths paths)
        {
            var inMappingsAddressText = new StringBuilder();
            var outMappingsAddressText = new StringBuilder();
            var inoutMappingsAddressText = new StringBuilder();

            inMappingsAddressText.Append(InOutType.In.MappingTxtName);
            outMappingsAddressText.Append(InOutType.Out.MappingTxtName);
            inoutMappingsAddressText.Append(InOutType.Inout.MappingTxtName);
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inMappingsAddressText.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    case InOutTypeEnum.Out:
                        outMappingsAddressText.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappingsAddressText.Append($"${mapping.GetMemoryAddress():X8};");
                        break;
                    default:
                        throw new ArgumentException("Not a valid InOut Mapping type.");
                }
            }

            File.WriteAllText(paths.MappingTxtFilePath,
                $"{inMappingsAddressText}{outMappingsAddressText}{inoutMappingsAddressText}");
        }

        private static void GenerateMappingH(List<Mapping> mappings, NanoJPaths paths)
        {
            var inMappingsText = new StringBuilder();
            var outMappingsText = new StringBuilder();
            var inoutMappingsText = new StringBuilder();
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inMappingsText.Append($"{mapping.InOutDataType.ShortName} {mapping.Name};" + Environment.NewLine);
                        break;
                    case InOutTypeEnum.Out:
                        outMappingsText.Append($"{mapping.InOutDataType.ShortName} {mapping.Name};" + Environment.NewLine);
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappingsText.Append($"{mapping.InOutDataType.ShortName} {mapping.Name};" + Environment.NewLine);
                        break;
                    default:
                        throw new ArgumentException("Not a valid InOut Mapping type.");
                }
            }

            var fileText = "/* GENERATED FILE, DO NOT EDIT! */\r\n#ifndef MAPPING_H_\r\n#define MAPPING_H_\r\n#include \"types.h\"\r\n\r\n";

            if (inMappingsText.ToString() != string.Empty)
            {
                fileText += $"typedef PACKED(struct{{\r\n    {inMappingsText}\r\n}}) {InOutType.In.ShortName}_type;\r\nextern {InOutType.In.ShortName}_type {InOutType.In.UpperShortName};\r\n";
            }

            if (outMappingsText.ToString() != string.Empty)
            {
                fileText += $"typedef PACKED(struct{{\r\n    {outMappingsText}\r\n}}) {InOutType.Out.ShortName}_type;\r\nextern {InOutType.Out.ShortName}_type {InOutType.Out.UpperShortName};\r\n";
            }

            if (inoutMappingsText.ToString() != string.Empty)
            {
                fileText += $"typedef PACKED(struct{{\r\n    {inoutMappingsText}\r\n}}) {InOutType.Inout.ShortName}_type;\r\nextern {InOutType.Inout.ShortName}_type {InOutType.Inout.UpperShortName};\r\n";
            }

            fileText += "#endif";

            File.WriteAllText(paths.MappingHFilePath, fileText);
        }

        private static void GenerateMappingCxx(List<Mapping> mappings, NanoJPaths paths)
        {
            var hasInMappings = false;
            var hasOutMappings = false;
            var hasInoutMappings = false;
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        hasInMappings = true;
                        break;
                    case InOutTypeEnum.Out:
                        hasOutMappings = true;
                        break;
                    case InOutTypeEnum.Inout:
                        hasInoutMappings = true;
                        break;
                    default:
                        throw new ArgumentException("Not a valid InOut Mapping type.");
                }
            }

            var pcMappings = "";
            var targetMappings = "";
            if (hasInMappings)
            {
                pcMappings += $"{InOutType.In.ShortName}_type {InOutType.In.UpperShortName};\r\n";
                targetMappings += $"{InOutType.In.ShortName}_type __attribute__((section(\"{InOutType.In.SectionName}\"))) {InOutType.In.UpperShortName};\r\n";
            }
            if (hasOutMappings)
            {
                pcMappings += $"{InOutType.Out.ShortName}_type {InOutType.Out.UpperShortName};\r\n";
                targetMappings += $"{InOutType.Out.ShortName}_type __attribute__((section(\"{InOutType.Out.SectionName}\"))) {InOutType.Out.UpperShortName};\r\n";
            }
            if (hasInoutMappings)
            {
                pcMappings += $"{InOutType.Inout.ShortName}_type {InOutType.Inout.UpperShortName};\r\n";
                targetMappings += $"{InOutType.Inout.ShortName}_type __attribute__((section(\"{InOutType.Inout.SectionName}\"))) {InOutType.Inout.UpperShortName};\r\n";
            }

            var file = $"/* GENERATED FILE, DO NOT EDIT! */\r\n#include \"mapping.h\"\r\n#ifdef TARGET_PLATFORM_PC\r\n{pcMappings}#else\r\n{targetMappings}#endif";
            File.WriteAllText(paths.MappingCxxFilePath, file);
        }

        private static void RemoveMappingsFromSourceFile(NanoJPaths paths)
        {
            var allLines = File.ReadAllLines(paths.MainFilePath);
            for (var i = 0; i < allLines.Length; i++)
            {
                if (allLines[i].TrimStart().StartsWith("map "))
                {
                    allLines[i] = allLines[i].Insert(0, "// ");
                }
            }

            File.WriteAllLines(paths.StrippedVmmCodeCppPath, allLines);
        }

        private static List<string> GetAdditionalCppFiles(NanoJPaths paths)
        {
            var projectDirInfo = new DirectoryInfo(paths.ProjectRootPath);
            var files = projectDirInfo.EnumerateFiles().Where(file => Path.GetExtension(file.Name) == ".cpp").Select(file => file.FullName).ToList();
            files.Remove(paths.MainFilePath);
            return files;
        }

        private string ExecuteCommand(string command, List<string> args, BuildResult result, int delay)
        {
            var errors = new List<string>();
            var argsString = string.Join(' ', args);
            var consoleOutput = ProcessHelper.ExecuteCommand(command, argsString, errors);
            if (delay > 0) Thread.Sleep(delay);
            OnCommandExecuted($"{Path.GetFileName(command)} {argsString}");

            ParseErrorData(errors, result);
            return consoleOutput;
        }

        private void OnCommandExecuted(string output)
        {
            CommandExecuted?.Invoke(this, output);
        }

        private static void ParseErrorData(List<string> errors, BuildResult result)
        {
            var currentErrorLocationIndex = 0;
            var currentErrorMethodName = "";
            foreach (var error in errors)
            {
                if (!string.IsNullOrWhiteSpace(error))
                {
                    if (error.Contains(SearchFunction))
                    {
                        var splitError = error.Split(SearchFunction, StringSplitOptions.TrimEntries);
                        var methodName = splitError[^1];
                        currentErrorMethodName = methodName.Replace("'", string.Empty).Replace(":", string.Empty);
                    }
                    else if (error.Contains(SearchWarnings))
                    {
                        result.AddWarning(string.Join(Environment.NewLine, errors.GetRange(currentErrorLocationIndex, Math.Min(3, errors.Count - currentErrorLocationIndex))), ExtractLineLocationFromString(error));
                    }
                    else if (error.Contains(SearchErrors))
                    {
                        if (errors.Count >= currentErrorLocationIndex + 3)
                        {
                            result.AddError(string.Join(Environment.NewLine, errors.GetRange(currentErrorLocationIndex, 3)), ExtractLineLocationFromString(error));
                        }
                        else
                        {
                            result.AddError(string.Join(Environment.NewLine, errors.GetRange(currentErrorLocationIndex, errors.Count - currentErrorLocationIndex)), ExtractLineLocationFromString(error));
                        }
                    }
                    else
                    {
                        result.AddInfo(error);
                    }
                }
                currentErrorLocationIndex++;
            }
        }

        private string BuildElfFile(NanoJPaths paths, LinkerInformation info, List<string> additionalCppFiles, BuildResult result, int delay)
        {

            var args = new List<string>{
                "-nostdlib",              // wegen memset waere es sonst unterdrueckt
                "-fno-exceptions",
                "-fmessage-length=0",
                "-fno-common",
                "-mcpu=cortex-m4",
                "-O0",
                "-g",
                "-Wa,-a,-ad",
                "-mthumb",
                "-Wall",
                "-static",
                "-fno-common",
                "-fgcse-after-reload",    // added for returning virtual functions
                " -fno-builtin",          // added for returning virtual functions
                "-fsingle-precision-constant",
                "-fdata-sections",
                "-Wl,-Map=\"" + paths.VmmCodeMapPath + "\",--gc-sections",
                "-I \"" + paths.ToolchainFolder + "\"", 
                "-I \"" + paths.GenPath + "\"", 
                 "-I .",
                 "-I \"" + paths.ProjectRootPath + "\"",
                 "-T \"" + paths.UserLdFilePath + "\"",
                "-o \"" + paths.VmmCodeElfPath + "\"",
                info.Version == Version.V3 ? "\"" + paths.WrapperCFilePath + "\"" : "\"" + paths.WrapperOFilePath + "\"",
                "-xc++ \"" + paths.MappingCxxFilePath + "\"",
                "-xc++ \"" + paths.StrippedVmmCodeCppPath + "\"",
            };

            foreach (var cppFile in additionalCppFiles)
            {
                args.Add("-xc++ \"" + cppFile + "\"");
            }

            args.Add("\"" + paths.MappingHFilePath + "\"");

            return ExecuteCommand(paths.GccPath, args, result, delay);
        }

        private string BuildBinFile(NanoJPaths paths, BuildResult result, int deley)
        {
            var args = new List<string>{
                "-R " + InOutType.Inout.SectionName,
                "-R " + InOutType.In.SectionName,
                "-R " + InOutType.Out.SectionName,
                "-O binary",
                "\"" + paths.VmmCodeElfPath + "\"", 
                "\"" + paths.VmmCodeBinPath + "\"", 
            };

            return ExecuteCommand(paths.ObjCopyPath, args, result, deley);
        }

        private string BuildLinesFile(NanoJPaths paths, BuildResult result, int deley)
        {
            var args = new List<string>{
                "--debug-dump=decodedline,",
                "\"" + paths.VmmCodeElfPath + "\"", 
            };

            return ExecuteCommand(paths.ReadElfPath, args, result, deley);
        }

        private string BuildInfoFile(NanoJPaths paths, BuildResult result, int deley)
        {
            var args = new List<string>{
                "--debug-dump=info,",
                "\"" + paths.VmmCodeElfPath + "\"", 
            };

            return ExecuteCommand(paths.ReadElfPath, args, result, deley);
        }

        private static byte[] BuildUsrFile(NanoJPaths paths, List<Mapping> mappings, LinkerInformation linkerInformation, BuildResult result)
        {
            var binBytes = File.ReadAllBytes(paths.VmmCodeBinPath);
            var remainderToFourBytes = binBytes.Length % 4;
            if (remainderToFourBytes != 0) remainderToFourBytes = 4 - remainderToFourBytes;
            var fileBytes = new byte[binBytes.Length + remainderToFourBytes];
            Buffer.BlockCopy(binBytes, 0, fileBytes, 0, binBytes.Length);

            var paddedInts = new uint[fileBytes.Length / 4];
            Buffer.BlockCopy(fileBytes, 0, paddedInts, 0, paddedInts.Length);

            var headerData = BuildNanoJUsrFileHeader(mappings, binBytes.Length, linkerInformation);
            var footerData = BuildNanoJUsrFileFooter(fileBytes);

            var headerAndFooterCount = headerData.Length + footerData.Length;
            var fileBytesToCheckCrc = new byte[headerAndFooterCount + fileBytes.Length];
            Array.Copy(headerData, fileBytesToCheckCrc, headerData.Length);
            Array.Copy(fileBytes, 0, fileBytesToCheckCrc, headerData.Length, fileBytes.Length);
            Array.Copy(footerData, 0, fileBytesToCheckCrc, headerData.Length + fileBytes.Length, footerData.Length);

            Crc32Mpeg2.Reset();
            Crc32Mpeg2.CalculateChecksum(fileBytesToCheckCrc, 0, fileBytesToCheckCrc.Length);

            var crc = BitConverter.GetBytes(Crc32Mpeg2.Result);
            Array.Copy(crc, 0, fileBytesToCheckCrc, fileBytesToCheckCrc.Length - 4, 4);

            return fileBytesToCheckCrc;
        }

        private static byte[] BuildNanoJUsrFileHeader(List<Mapping> mappings, int binFileLength, LinkerInformation linkerInformation)
        {
            var inMappings = new List<Mapping>();
            var outMappings = new List<Mapping>();
            var inoutMappings = new List<Mapping>();
            foreach (var mapping in mappings)
            {
                switch (mapping.Type.Type)
                {
                    case InOutTypeEnum.In:
                        inMappings.Add(mapping);
                        break;
                    case InOutTypeEnum.Out:
                        outMappings.Add(mapping);
                        break;
                    case InOutTypeEnum.Inout:
                        inoutMappings.Add(mapping);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"{mapping.Type} is not a valid mapping type");
                }
            }

            byte deviceType = 0x02;
            if (linkerInformation.Version == Version.V3)
            {
                deviceType = 0x03;
            }
            var fileByteArray = new byte[512];
            fileByteArray[0] = 0x4E;
            fileByteArray[1] = 0x56;
            fileByteArray[2] = 0x4D;
            fileByteArray[3] = 0x4D;
            fileByteArray[5] = deviceType;
            fileByteArray[9] = 0x02;
            Array.Copy(BitConverter.GetBytes(inMappings.Count), 0, fileByteArray, 12, 4);
            Array.Copy(BitConverter.GetBytes(outMappings.Count), 0, fileByteArray, 16, 4);
            Array.Copy(BitConverter.GetBytes(inoutMappings.Count), 0, fileByteArray, 20, 4);
            fileByteArray[24] = 0xFF;
            fileByteArray[25] = 0xFF;
            fileByteArray[26] = 0xFF;
            fileByteArray[27] = 0xFF;
            Array.Copy(BitConverter.GetBytes(binFileLength), 0, fileByteArray, 28, 4);

            var mappingByteIndex = 32;
            for (var i = 0; i < inMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(inMappings[i]), 0, fileByteArray, mappingByteIndex, 4);
                mappingByteIndex += 4;
            }

            for (var i = 0; i < outMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(outMappings[i]), 0, fileByteArray, mappingByteIndex, 4);
                mappingByteIndex += 4;
            }

            for (var i = 0; i < inoutMappings.Count; i++)
            {
                Array.Copy(MappingToBytes(inoutMappings[i]), 0, fileByteArray, mappingByteIndex, 4);
                mappingByteIndex += 4;
            }

            return fileByteArray;
        }

        private static byte[] MappingToBytes(Mapping mapping)
        {
            if (!BitConverter.IsLittleEndian) throw new NotSupportedException("Feature not supported on machines using big endian encoding.");
            var fullAddressBytes = BitConverter.GetBytes(mapping.GetMemoryAddress());
            var addressBytes = new byte[4];
            Array.Copy(fullAddressBytes, addressBytes, 4);
            return addressBytes;
        }

        private static byte[] BuildNanoJUsrFileFooter(byte[] binFile)
        {
            var fileByteArray = new byte[64];
            fileByteArray[0] = 0x4D;
            fileByteArray[1] = 0x45;
            fileByteArray[2] = 0x54;
            fileByteArray[3] = 0x41;
            fileByteArray[4] = 0x01;
            fileByteArray[8] = 0x40;
            fileByteArray[12] = (byte)(DateTime.Now.Year % 100);
            fileByteArray[13] = (byte)DateTime.Now.Month;
            fileByteArray[14] = (byte)DateTime.Now.Day;
            fileByteArray[15] = (byte)DateTime.Now.Hour;
            fileByteArray[16] = (byte)DateTime.Now.Minute;
            fileByteArray[17] = (byte)DateTime.Now.Second;
            fileByteArray[18] = 0x50;
            fileByteArray[19] = 0x4E;
            fileByteArray[20] = 0x44;
            fileByteArray[21] = 0x53;
            for (var i = 22; i < 38; i++)
            {
                fileByteArray[i] = 0x20;
            }

            return fileByteArray;
        }

        private static FileLocationInformation ExtractLineLocationFromString(string text)
        {
            var path = text;
            var line = 1;
            var column = 0;

            var regex = new Regex(@"^(.*?):(\d+):(\d+):", RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));
            var match = regex.Match(text);
            if (match.Success)
            {
                path = match.Groups[1].Value;
                line = int.TryParse(match.Groups[2].Value, out var parsedLine) ? parsedLine : 1;
                column = int.TryParse(match.Groups[3].Value, out var parsedColumn) ? parsedColumn : 0;
            }

            return new FileLocationInformation(path, line, column);
        }
    }
}
