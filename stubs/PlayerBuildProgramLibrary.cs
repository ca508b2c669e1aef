// Stand-in for the engine's player build program library: the base class that reads the editor's input data and
// lays out what every player has, and the copy helpers. Setup calls copy or write at once and return what they wrote.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bee.Core;
using Newtonsoft.Json.Linq;
using NiceIO;
using PlayerBuildProgramLibrary.Data;
using Unity.IL2CPP.Bee.BuildLogic;

namespace PlayerBuildProgramLibrary
{
    public static class FilesHelper
    {
        public static IEnumerable<NPath> SetupCopyOfExistingFilesInDirectory(NPath targetDir, NPath sourceDir, Func<NPath, bool> filter = null)
        {
            if (!sourceDir.DirectoryExists())
                return Array.Empty<NPath>();
            return sourceDir.Files(true).Where(file => filter == null || filter(file))
                .Select(file => CopyTool.Instance().Setup(targetDir.Combine(file.RelativeTo(sourceDir)), file)).ToArray();
        }

        // Files that another build step makes; without a build graph they are on disk already.
        public static IEnumerable<NPath> SetupCopyOfGeneratedFilesInDirectory(NPath targetDir, NPath sourceDir) => SetupCopyOfExistingFilesInDirectory(targetDir, sourceDir);

        public static NPath SetupCopyFile(NPath target, NPath source) => CopyTool.Instance().Setup(target, source);

        public static NPath SetupCopyFileTo(NPath targetDir, NPath source) => SetupCopyFile(targetDir.Combine(source.FileName), source);
    }

    public static class NoOverwriteAction
    {
        public static NPath SetupWriteText(NPath path, string text, string actionName) => File.Exists(path.ToString()) ? path : TextFile.Setup(path, text);
    }

    public class InputData
    {
        readonly JObject m_Json;

        public InputData(string file)
        {
            m_Json = JObject.Parse(File.ReadAllText(file));
        }

        public T Get<T>() => (m_Json[typeof(T).Name] ?? throw new InvalidDataException($"The input data has no {typeof(T).Name}")).ToObject<T>();
    }

    public class Backend
    {
        public readonly List<string> ExtensionsScannedByHash = new List<string>();

        public void AddExtensionToBeScannedByHashInsteadOfTimeStamp(string extension) => ExtensionsScannedByHash.Add(extension);
    }

    // What il2cpp gives an IDE project: the generated sources (kept per configuration) and the symbol files.
    public record Il2CppIdeOutput(GeneratedCode GeneratedCode, FileList SymbolFiles);
    public record GeneratedCode(PerConfiguration<NPath[]> Sources);
    public record FileList(NPath[] Files);

    // A value that il2cpp keeps per build configuration; the stand-in has one configuration.
    public record PerConfiguration<T>(T Value)
    {
        public T ForAny() => Value;
    }

    public abstract class PlayerBuildProgramBase : IDisposable
    {
        protected readonly (InputData InputData, Backend Backend) m_Context;

        // args[0] holds the assembly search dirs (Program.Main uses them), args[1] the input data file.
        protected PlayerBuildProgramBase(string[] args)
        {
            m_Context = (new InputData(args[1]), new Backend());
            PlayerBuildConfig = m_Context.InputData.Get<PlayerBuildConfig>();
            EditorConfig = m_Context.InputData.Get<EditorConfig>();
            Il2CppConfig = m_Context.InputData.Get<Il2CppConfig>();
        }

        protected PlayerBuildConfig PlayerBuildConfig { get; }
        protected EditorConfig EditorConfig { get; }
        protected Il2CppConfig Il2CppConfig { get; }

        protected NPath DestinationPath => PlayerBuildConfig.DestinationPath;
        protected NPath CoreCLRSharedFolder => $"{PlayerBuildConfig.PlayerPackage}/CoreCLR";
        protected NPath PlayerBackupDir => $"{DestinationPath.Parent}/{PlayerBuildConfig.ProductName}_BackUpThisFolder_ButDontShipItWithYourGame";
        protected NPath Il2CppOutput => $"{PlayerBuildConfig.StagingArea}/Il2CppOutput";
        protected NPath LinkerOutput => $"{PlayerBuildConfig.StagingArea}/Managed";
        protected string PlayerIl2CppDataDir => "il2cpp_data";

        protected abstract NPath PlayerDataDir { get; }
        protected abstract NPath PlayerPluginsDir { get; }
        protected abstract NPath BurstPluginSourcePath { get; }
        protected abstract NPath PlayerLibDir { get; }
        // Where IL2CPP's C++ build finds baselib; the stand-in builds no C++.
        protected abstract NPath BaseLibDir { get; }
        protected abstract string Il2CppPlatformName { get; }
        protected abstract NPath GeneratedCodeLibraryExtension { get; }
        protected abstract PlatformBuildLogic MakePlatformBuildLogic(EnvironmentData data);

        public void RunBuildProgram()
        {
            var outputs = SetupPlayerBuild().ToArray();
            foreach (var output in outputs)
                Console.WriteLine(output);
            Console.WriteLine($"{outputs.Length} files set up");
        }

        public virtual IEnumerable<NPath> SetupPlayerBuild()
        {
            NPath stagedData = $"{PlayerBuildConfig.StagingArea}/Data";
            var outputs = new List<NPath>(FilesHelper.SetupCopyOfExistingFilesInDirectory(PlayerDataDir, stagedData, file => !file.IsChildOf(stagedData.Combine("Plugins"))));
            outputs.AddRange(FilesHelper.SetupCopyOfExistingFilesInDirectory(PlayerPluginsDir, BurstPluginSourcePath));

            // An IDE project builds GameAssembly itself
            if (PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP && !PlayerBuildConfig.GenerateIdeProject)
            {
                var library = MakePlatformBuildLogic(new EnvironmentData()).GeneratedCodeLibraryName + GeneratedCodeLibraryExtension;
                outputs.Add(FilesHelper.SetupCopyFileTo(PlayerLibDir, Il2CppOutput.Combine("build", library)));
                outputs.AddRange(FilesHelper.SetupCopyOfExistingFilesInDirectory(PlayerDataDir.Combine(PlayerIl2CppDataDir), Il2CppOutput.Combine("data")));
            }

            return outputs;
        }

        protected NPath SetupAppInfo() => TextFile.Setup(PlayerDataDir.Combine("app.info"), $"{PlayerBuildConfig.CompanyName}\n{PlayerBuildConfig.ProductName}");

        protected IEnumerable<NPath> SetupPlayerDataFile(NPath relativePath, NPath source) => new[] { CopyTool.Instance().Setup(PlayerDataDir.Combine(relativePath), source) };

        // A plain stand-in of il2cpp: the staging area holds the code it generated; this gives its switches and files.
        protected Il2CppIdeOutput SetupIl2CppIdeCommandLine(ref string[] switches)
        {
            switches = new[]
            {
                $"--platform={Il2CppPlatformName}",
                $"--architecture={PlayerBuildConfig.Architecture}",
                $"--usymtool-path={EditorConfig.EditorContentsPath}/Tools/usymtool.exe",
            };
            NPath generatedCode = Il2CppOutput.Combine("cpp");
            NPath symbols = generatedCode.Combine("Symbols");
            var files = generatedCode.Files(true);
            var sources = files.Where(file => !file.IsChildOf(symbols) && new[] { "c", "cpp", "h" }.Contains(file.Extension)).ToArray();
            return new Il2CppIdeOutput(new GeneratedCode(new PerConfiguration<NPath[]>(sources)), new FileList(files.Where(file => file.IsChildOf(symbols)).ToArray()));
        }

        protected IEnumerable<NPath> SetupCopyIl2CppContentsForIDEProject(string targetDir, params string[] folders) =>
            folders.SelectMany(folder => FilesHelper.SetupCopyOfExistingFilesInDirectory(targetDir + folder, $"{EditorConfig.Il2CppDir}/{folder}")).ToArray();

        // Nothing is held open: each Setup call has finished its work.
        public void Dispose()
        {
        }
    }
}
