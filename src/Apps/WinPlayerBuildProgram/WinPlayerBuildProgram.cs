/*
 * Builds a Windows player by deriving output directories from the build configuration and, in
 * SetupPlayerBuild, collecting the NPath outputs of many Setup* steps into one list. There are two
 * flows: a remote-deploy flow that also copies default resources, images and player files and
 * writes an AppxManifest.xml, and a normal flow. The image step fills the shared
 * AppxManifestImages table, which the manifest step reads afterwards. When an IDE project is
 * requested, SetupPlayer adds nothing. SetupVisualStudioProject then writes a solution, copies
 * stub sources and per-configuration binaries, and for IL2CPP builds a C++ project from the
 * generated code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeeBuildProgramCommon.Data;
using Bee.Core;
using Bee.Tools;
using NiceIO;
using PlayerBuildProgramLibrary;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.BuildLogic.WindowsDesktop;
using WinPlayerBuildProgram.Data;
using PlayerBuildProgramLibrary.Data;

namespace WinPlayerBuildProgram
{
    public class WinPlayerBuildProgram : PlayerBuildProgramBase
    {
        /// <summary>
        /// Prepended to every text written through SetupWriteTextToUserProject, so each such file
        /// starts with a byte order mark.
        /// </summary>
        private const char Utf8BOM = '\uFEFF';

        /// <summary>
        /// Cases are checked in precedence order: builds folder, then IDE project, then remote
        /// deploy, then the default beside the executable. Example: with none of the flags set,
        /// DestinationPath C:/Out/Game.exe gives C:/Out/Game_Data.
        /// </summary>
        protected override NPath PlayerDataDir
        {
            get
            {
                // install into builds folder
                if (PlayerBuildConfig.InstallIntoBuildsFolder)
                    return $"{VariationDir}/DataSource";

                // install IDE project
                if (PlayerBuildConfig.GenerateIdeProject)
                    return $"{IdeProjectRootDirectory}/build/bin/{PlayerBuildConfig.ProductName}_Data";

                // a remote deploy names its data folder Data
                if (WinPlayerBuildConfig.WindowsBuildAndRunRemoteDeploy)
                    return $"{DestinationPath.Parent}/Data";

                return
                    $"{DestinationPath.Parent}/{DestinationPath.FileNameWithoutExtension}_Data";
            }
        }

        protected override NPath PlayerPluginsDir => $"{PlayerDataDir}/Plugins";

        protected override NPath BurstPluginSourcePath => $"{PlayerBuildConfig.StagingArea}/Data/Plugins";

        /// <summary>
        /// Native player libraries go in the same folder as the destination executable.
        /// </summary>
        protected override NPath PlayerLibDir => DestinationPath.Parent;

        protected override NPath BaseLibDir => VariationDir;

        NPath UserProjectDirectory => DestinationPath.Parent;

        /// <summary>
        /// Valid only when an IDE project is generated; otherwise the getter throws
        /// InvalidOperationException. Callers therefore reach it only after GenerateIdeProject has
        /// been checked, as PlayerDataDir and SetupVisualStudioProject do.
        /// </summary>
        NPath IdeProjectRootDirectory
        {
            get
            {
                if (!PlayerBuildConfig.GenerateIdeProject)
                    throw new InvalidOperationException("Not generating an IDE project");
                return DestinationPath.Parent;
            }
        }

        protected override PlatformBuildLogic MakePlatformBuildLogic(EnvironmentData data)
        {
            return new WindowsDesktopBuildLogic(data);
        }

        protected override string Il2CppPlatformName => "WindowsDesktop";
        WinPlayerBuildConfig WinPlayerBuildConfig { get; }

        /// <summary>
        /// Takes the last '/'-separated segment of VariationDir, e.g.
        /// '.../Variations/win64_player_development_mono' gives 'win64_player_development_mono'.
        /// </summary>
        protected string VariationFolder
        {
            get
            {
                var segmentsArray = VariationDir.ToString().Split('/');
                return segmentsArray[segmentsArray.Length - 1];
            }
        }

        NPath VariationDir => WinPlayerBuildConfig.VariationFolder;
        NPath BackendVariationFolder => VariationDir;
        NPath DefaultImageDir => $"{PlayerPackage}/Images";

        /// <summary>
        /// Finds the configured asset image that matches both type and scale and converts its Path
        /// to an NPath; the ?. keeps a null Path as null.
        /// </summary>
        NPath GetAssetImagePath(ImageType type, ImageScale scale)
        {
            return WinPlayerBuildConfig.AssetImages.FirstOrDefault(image => image.Scale == scale && image.Type == type).Path?.ToNPath();
        }

        NPath PlayerFilesTargetDirectory => DestinationPath.Parent;

        protected override NPath GeneratedCodeLibraryExtension { get; } = ".dll";

        /// <summary>
        /// SetupCopyImages fills this with Assets-relative image paths and SetupAppXManifest reads
        /// it, so the image sequence has to be enumerated before the manifest is built.
        /// </summary>
        private readonly ProjectImages AppxManifestImages = new ProjectImages();
        /// <summary>
        /// Collects every file written through SetupWriteTextToUserProject.
        /// </summary>
        private readonly FreezableList<NPath> _userProjectFiles = new FreezableList<NPath>();
        private readonly FreezableList<NPath> _unityDataProjectFiles = new FreezableList<NPath>();

        /// <summary>
        /// Reads the Windows-specific config from the context input before anything else uses
        /// WinPlayerBuildConfig, then runs the overwrite check. A failure is echoed to the console
        /// with an 'error:' prefix and rethrown, so construction fails.
        /// </summary>
        public WinPlayerBuildProgram(string[] args) : base(args)
        {
            WinPlayerBuildConfig = m_Context.InputData.Get<WinPlayerBuildConfig>();

            try
            {
                WinPlayerPrerequisiteChecks.CheckSafeProjectOverwrite(PlayerBuildConfig);
            }
            catch (Exception exception)
            {
                Console.WriteLine("error:  " + exception.Message);
                throw;
            }

            // Change detection for .exe outputs compares content hashes instead of timestamps.
            m_Context.Backend.AddExtensionToBeScannedByHashInsteadOfTimeStamp(".exe" );
        }

        NPath PlayerPackage => PlayerBuildConfig.PlayerPackage;

        /// <summary>
        /// Both branches start with the base setup and then add app info, resources, player
        /// binaries and the IDE project. Only remote deploy adds default resources, images, player
        /// files and the manifest. In that branch, SetupCopyImages must come before
        /// SetupAppXManifest, because the manifest reads the image paths the image step stores.
        /// </summary>
        public override IEnumerable<NPath> SetupPlayerBuild()
        {
            if (WinPlayerBuildConfig.WindowsBuildAndRunRemoteDeploy)
            {
                var list = new List<NPath>();
                list.Add(base.SetupPlayerBuild());
                list.Add(SetupCopyDefaultResources());
                // A null from GetImage means no file was set up, and AppxManifestImages keeps no
                // entry for that image type.
                list.Add(SetupCopyImages().Where(t => t != null)); //exclude images that can fallback to default resource
                list.Add(SetupCopyPlayerFiles());
                list.Add(SetupAppXManifest());
                list.Add(SetupAppInfo());
                list.Add(SetupResources());
                list.Add(SetupPlayer());
                list.Add(SetupVisualStudioProject());

                return list;
            }
            else
            {
                var list = new List<NPath>();
                list.Add(base.SetupPlayerBuild());
                list.Add(SetupAppInfo());
                list.Add(SetupResources());
                list.Add(SetupPlayer());
                list.Add(SetupVisualStudioProject());

                return list;
            }
        }

        /// <summary>
        /// Writes the content with the BOM in front to a file beside the destination executable and
        /// records that path in _userProjectFiles. Example: 'AppxManifest.xml' with destination
        /// C:/Out/Game.exe targets C:/Out/AppxManifest.xml.
        /// </summary>
        NPath SetupWriteTextToUserProject(string filename, string content)
        {
            var targetFile = new NPath($"{UserProjectDirectory}/{filename}");

            _userProjectFiles.Add(targetFile);
            return NoOverwriteAction.SetupWriteText(targetFile, Utf8BOM + content, null);
        }

        /// <summary>
        /// Copies whichever files exist in the variation's Data/Resources into the player data
        /// Resources folder.
        /// </summary>
        IEnumerable<NPath> SetupResources()
        {
            return FilesHelper.SetupCopyOfExistingFilesInDirectory($"{PlayerDataDir}/Resources", $"{VariationDir}/Data/Resources");
        }

        /// <summary>
        /// Has three exclusive outcomes. IDE projects get nothing here. Builds-folder installs get
        /// only CoreCLR and D3D12 files inside VariationDir. A normal build copies the staged
        /// WindowsPlayer.exe to DestinationPath itself, so it takes the product's executable name,
        /// then adds the variation binaries and backend-specific extras beside it.
        /// </summary>
        IEnumerable<NPath> SetupPlayer()
        {
            var deployables = new List<NPath>();

            // IDE project files are set up separately
            if (PlayerBuildConfig.GenerateIdeProject)
                return deployables;

            // variation dir files
            if (PlayerBuildConfig.InstallIntoBuildsFolder)
            {
                if (PlayerBuildConfig.ScriptingBackend == ScriptingBackend.CoreCLR)
                    deployables.AddRange(FilesHelper.SetupCopyOfExistingFilesInDirectory(VariationDir.Combine("CoreCLR"), CoreCLRSharedFolder.Combine(PlayerBuildConfig.Architecture + "/CoreCLR")));

                deployables.AddRange(SetupAgilityBinaries(VariationDir, PlayerBuildConfig.Architecture, PlayerBuildConfig.Development));

                return deployables;
            }

            // copy player native binary
            deployables.Add(FilesHelper.SetupCopyFile(DestinationPath, $"{PlayerBuildConfig.StagingArea}/WindowsPlayer.exe"));
            deployables.AddRange(SetupVariationNativeBinaries(PlayerLibDir, VariationDir, PlayerBuildConfig.Architecture, PlayerBuildConfig.Development));

            if (PlayerBuildConfig.ScriptingBackend == ScriptingBackend.CoreCLR)
            {
                deployables.AddRange(FilesHelper.SetupCopyOfExistingFilesInDirectory(PlayerLibDir.Combine("CoreCLR"), CoreCLRSharedFolder.Combine(PlayerBuildConfig.Architecture + "/CoreCLR")));
            }

            if (PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP)
            {
                // Keep pdb file in the product
                deployables.Add(FilesHelper.SetupCopyFileTo(PlayerBackupDir, $"{Il2CppOutput}/build/GameAssembly.pdb"));

                // The IL2CPP pdb always goes to PlayerBackupDir; a second copy beside the binaries
                // is made only when CopyPdbFiles is set.
                if (WinPlayerBuildConfig.CopyPdbFiles)
                    deployables.Add(FilesHelper.SetupCopyFileTo(PlayerLibDir, $"{Il2CppOutput}/build/GameAssembly.pdb"));
            }

            return deployables;
        }

        /// <summary>
        /// Returns an empty set unless an IDE project is requested.
        /// </summary>
        IEnumerable<NPath> SetupVisualStudioProject()
        {
            if (!PlayerBuildConfig.GenerateIdeProject)
                return new NPath[] { };

            // Variation directory names combine architecture, target, development flag and the
            // lowercased backend. Example: x64 Master for a non-server IL2CPP build uses
            // Variations/win64_player_nondevelopment_il2cpp.
            string variationsDir = $"{PlayerBuildConfig.PlayerPackage}/Variations";
            string scriptingBackend = PlayerBuildConfig.ScriptingBackend.ToString().ToLowerInvariant();
            string target = WinPlayerBuildConfig.ServerPlayer ? "server" : "player";

            // For each of the three architectures, Debug and Release both use the development
            // variation and Master uses the non-development one.
            var architectureConfigurations = new List<(string architecture, NPath configuration, NPath baseVariation, bool developmentBuild)>
            {
                ("x86", "x86/Debug", $"{variationsDir}/win32_{target}_development_{scriptingBackend}", true),
                ("x86", "x86/Release", $"{variationsDir}/win32_{target}_development_{scriptingBackend}", true),
                ("x86", "x86/Master", $"{variationsDir}/win32_{target}_nondevelopment_{scriptingBackend}", false),
                ("x64", "x64/Debug", $"{variationsDir}/win64_{target}_development_{scriptingBackend}", true),
                ("x64", "x64/Release", $"{variationsDir}/win64_{target}_development_{scriptingBackend}", true),
                ("x64", "x64/Master", $"{variationsDir}/win64_{target}_nondevelopment_{scriptingBackend}", false),
                ("Arm64", "arm64/Debug", $"{variationsDir}/win_arm64_{target}_development_{scriptingBackend}", true),
                ("Arm64", "arm64/Release", $"{variationsDir}/win_arm64_{target}_development_{scriptingBackend}", true),
                ("Arm64", "arm64/Master", $"{variationsDir}/win_arm64_{target}_nondevelopment_{scriptingBackend}", false),
            };
            // IL2CPP adds a MasterWithLTCG configuration per architecture, also built from the
            // non-development variation; other backends add nothing.
            architectureConfigurations.AddRange((PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP) ?
                    new (string architecture, NPath configuration, NPath baseVariation, bool developmentBuild)[] {
                        ("x86", "x86/MasterWithLTCG", $"{variationsDir}/win32_{target}_nondevelopment_{scriptingBackend}", false),
                        ("x64", "x64/MasterWithLTCG", $"{variationsDir}/win64_{target}_nondevelopment_{scriptingBackend}", false),
                        ("Arm64", "arm64/MasterWithLTCG", $"{variationsDir}/win_arm64_{target}_nondevelopment_{scriptingBackend}", false),
                    }
                : Array.Empty<(string architecture, NPath configuration, NPath baseVariation, bool developmentBuild)>());

            string products = PlayerBuildConfig.PlayerPackage + "/Source/WindowsPlayer";

            // The player sources are copied with the vcxproj and icon excluded because those two
            // are handled on their own. The project is renamed to <ProductName>.vcxproj, and the
            // icon comes from the staging area rather than the source folder.
            var deployables = new List<NPath>
            {
                TextFile.Setup($"{IdeProjectRootDirectory}/{PlayerBuildConfig.ProductName}.sln",
                    WinPlayerVisualStudioProject.GetSolutionFileContents(
                        PlayerBuildConfig.ProductName,
                        PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP,
                        WinPlayerBuildConfig.ServerPlayer)),
                VisualStudioProjectBuilder.SetupUnityCommonPropsFile(IdeProjectRootDirectory, new Dictionary<string, string>()
                {
                    { "ProjectName", PlayerBuildConfig.ProductName },
                    { "ScriptingBackend", scriptingBackend },
                }),
                FilesHelper.SetupCopyOfExistingFilesInDirectory($"{IdeProjectRootDirectory}/UnityPlayerStub", $"{products}/UnityPlayerStub"),
                FilesHelper.SetupCopyOfExistingFilesInDirectory($"{IdeProjectRootDirectory}/{PlayerBuildConfig.ProductName}", $"{products}/WindowsPlayer", file => file.FileName != "WindowsPlayer.vcxproj" && file.FileName != "WindowsPlayer.ico"),
                FilesHelper.SetupCopyFile($"{IdeProjectRootDirectory}/{PlayerBuildConfig.ProductName}/{PlayerBuildConfig.ProductName}.vcxproj", $"{products}/WindowsPlayer/WindowsPlayer.vcxproj"),
                FilesHelper.SetupCopyFile($"{IdeProjectRootDirectory}/{PlayerBuildConfig.ProductName}/WindowsPlayer.ico", $"{PlayerBuildConfig.StagingArea}/WindowsPlayer.ico")
            };
            // Only configurations whose variation directory exists contribute binaries, each into
            // build/bin/<configuration>, which avoids the DirectoryNotFoundException thrown by
            // SetupVariationNativeBinaries. Example: if only win64 variations were built, only the
            // x64 entries are used.
            deployables.AddRange(architectureConfigurations.Where(e => e.baseVariation.DirectoryExists()).SelectMany(v => SetupVariationNativeBinaries($"{IdeProjectRootDirectory}/build/bin/{v.configuration}" , v.baseVariation , v.architecture, v.developmentBuild)));

            if (PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP)
            {
                string[] il2CppCommandLineSwitches = null;
                // Fills il2CppCommandLineSwitches through ref. The same array is rewritten below
                // and embedded in the project file.
                var resultIl2Cpp = SetupIl2CppIdeCommandLine(ref il2CppCommandLineSwitches);
                var generatedCppFiles = resultIl2Cpp.GeneratedCode.Sources.ForAny();
                string il2CppProjectDir = $"{IdeProjectRootDirectory}/Il2CppOutputProject";

                // Changes the array in place, so the project file written at the end carries the
                // project-relative usymtool path.
                RemapUsymtoolPathToProject(il2CppCommandLineSwitches);
                // The result feeds both the deployables and, filtered to cpp, c and h files, the
                // project items.
                var linkAllFiles = SetupCopyIl2CppContentsForIDEProject(il2CppProjectDir + "/" , "build", "external", "libil2cpp", "libmono");

                // Keeps a generated file's path relative to Il2CppOutput/cpp, e.g.
                // {Il2CppOutput}/cpp/Foo.cpp becomes
                // {il2CppProjectDir}/Source/il2cppOutput/Foo.cpp.
                Func<NPath, NPath> mapPathToProject = p => $"{il2CppProjectDir}/Source/il2cppOutput/{p.RelativeTo($"{Il2CppOutput}/cpp")}";

                var copyGeneratedFilesToProject = generatedCppFiles.Select(p => CopyTool.Instance().Setup(mapPathToProject(p), p)).ToArray();

                // Symbol files use the same mapping, so they sit next to the generated sources
                // inside the project.
                var symbolFilesProject = resultIl2Cpp.SymbolFiles.Files.Select(p => CopyTool.Instance().Setup(mapPathToProject(p), p)).ToArray();
                deployables.AddRange(symbolFilesProject);

                // The IL2CPP data output is copied into the player data folder under
                // PlayerIl2CppDataDir.
                var unityDataDir = $"{PlayerDataDir}/{PlayerIl2CppDataDir}";
                var metaDataSource = $"{Il2CppOutput}/data";
                var metaData = FilesHelper.SetupCopyOfGeneratedFilesInDirectory(unityDataDir, metaDataSource).ToArray();
                deployables.AddRange(metaData);

                var generatedFiles = new List<NPath>();
                generatedFiles.AddRange(copyGeneratedFilesToProject);
                // Only sources and headers become project items; other linked files are still
                // deployed but are not listed in the project.
                generatedFiles.AddRange(linkAllFiles.Where(file => new[] {"cpp", "c", "h"}.Contains(file.Extension)));
                NPath il2CppProjectFile = $"{IdeProjectRootDirectory}/Il2CppOutputProject/Il2CppOutputProject.vcxproj";
                var projectXML = VisualStudioProjectBuilder.MakeProjectItems(generatedFiles, il2CppProjectFile.Parent);

                var il2CppProjectDeployables = new List<NPath>();
                il2CppProjectDeployables.AddRange(linkAllFiles);
                il2CppProjectDeployables.AddRange(copyGeneratedFilesToProject);
                // il2cpp_root and usymtool.exe go into the project's IL2CPP folder, and the
                // remapped --usymtool-path switch points at that usymtool.exe.
                il2CppProjectDeployables.Add(FilesHelper.SetupCopyFileTo($"{il2CppProjectDir}/IL2CPP", $"{EditorConfig.Il2CppDir}/il2cpp_root"));
                il2CppProjectDeployables.Add(FilesHelper.SetupCopyFileTo($"{il2CppProjectDir}/IL2CPP", $"{EditorConfig.EditorContentsPath}/Tools/usymtool.exe"));

                var managedAssembliesDir = $"{IdeProjectRootDirectory}/{PlayerBuildConfig.ProductName}/Managed";
                il2CppProjectDeployables.AddRange(FilesHelper.SetupCopyOfGeneratedFilesInDirectory(managedAssembliesDir, LinkerOutput));

                il2CppProjectDeployables.Add(VisualStudioProjectBuilder.SetupProjectFiltersFileContents(il2CppProjectFile, generatedFiles, il2CppProjectDir, "", false));
                // The project targets x86, x64 and Arm64 and builds into
                // build/bin/<platform>/<configuration> under the solution. It passes the IL2CPP
                // switches with --dont-deploy-baselib appended.
                il2CppProjectDeployables.Add(TextFile.Setup(il2CppProjectFile, VisualStudioProjectBuilder.GetIl2CppProjectFileContent(new[] { Architecture.x86, Architecture.x64, Architecture.Arm64 }, projectXML, Il2CppConfig.IDEProjectDefines, il2CppCommandLineSwitches.Append("--dont-deploy-baselib").ToArray(), "$(SolutionDir)\\build\\bin\\$(PlatformShortName)\\$(Configuration)", "$(DefaultPlatformToolset)")));

                deployables.AddRange(il2CppProjectDeployables);
            }
            return deployables;
        }

        /// <summary>
        /// Rewrites only the first switch that starts with --usymtool-path= so it points at the
        /// copy in the project's IL2CPP folder. An array without such a switch is left unchanged.
        /// </summary>
        private static void RemapUsymtoolPathToProject(string[] il2CppCommandLineSwitches)
        {
            for (int i = 0; i < il2CppCommandLineSwitches.Length; i++)
            {
                if (il2CppCommandLineSwitches[i].StartsWith("--usymtool-path="))
                {
                    il2CppCommandLineSwitches[i] = "--usymtool-path=\"$(ProjectDir)/IL2CPP/usymtool.exe\"";
                    break;
                }
            }
        }

        /// <summary>
        /// Throws if the variation directory does not exist. The filter takes every file under
        /// MonoBleedingEdge. From the top level of the variation it takes all files except
        /// WindowsPlayer*.exe, WindowsPlayer*.pdb for IDE projects, .lib, .exp and .ilk files, any
        /// .pdb unless CopyPdbFiles is set, and the two plugin files named in the filter when the
        /// checked package is absent. Other subfolders are not copied.
        /// </summary>
        IEnumerable<NPath> SetupVariationNativeBinaries(NPath targetBinDir, NPath sourceVariationDir, string architecture, bool developmentBuild)
        {
            if (!sourceVariationDir.DirectoryExists())
                throw new DirectoryNotFoundException($"Could not find {sourceVariationDir} for building Windows Standalone player. Did you build this variation?");

            // The package list decides whether the two plugin files named in the filter are kept.
            bool nvidiaModuleEnabled = EditorConfig.Packages.Any(x => x.Name == "com.unity.modules.nvidia");

            var deployables = new List<NPath>(FilesHelper.SetupCopyOfExistingFilesInDirectory(targetBinDir, sourceVariationDir, file =>
                    (file.Parent == sourceVariationDir && !
                        ((file.HasExtension("exe") && file.FileName.StartsWith("WindowsPlayer")) ||
                        (file.HasExtension("pdb") && file.FileName.StartsWith("WindowsPlayer") && PlayerBuildConfig.GenerateIdeProject) ||
                        file.HasExtension("lib") || file.HasExtension("exp") || file.HasExtension("ilk") ||
                        (file.HasExtension("pdb") && !WinPlayerBuildConfig.CopyPdbFiles) || ((!nvidiaModuleEnabled) && (file.FileNameWithoutExtension == "NVUnityPlugin" || file.FileNameWithoutExtension == "nvngx_dlss")))) ||
                file.IsChildOf($"{sourceVariationDir}/MonoBleedingEdge")
                ));

            // IDE IL2CPP projects also get baselib.dll.lib, which the .lib exclusion in the filter
            // above leaves out.
            if (PlayerBuildConfig.GenerateIdeProject && PlayerBuildConfig.ScriptingBackend == ScriptingBackend.IL2CPP)
                deployables.Add(FilesHelper.SetupCopyFileTo(targetBinDir, $"{sourceVariationDir}/baselib.dll.lib"));

            deployables.AddRange(SetupAgilityBinaries(targetBinDir, architecture, developmentBuild));

            return deployables;
        }

        /// <summary>
        /// Acts only when CopyD3D12Files is set. It copies D3D12Core.dll, plus d3d12SDKLayers.dll
        /// for development builds, from PlayerPackage/External/AgilitySDK/&lt;architecture&gt; into
        /// &lt;targetBinDir&gt;/D3D12. Otherwise it returns an empty list.
        /// </summary>
        private IEnumerable<NPath> SetupAgilityBinaries(NPath targetBinDir, string architecture, bool developmentBuild)
        {
            var deployables = new List<NPath>();

            if (WinPlayerBuildConfig.CopyD3D12Files)
            {
                var agilitySDKFolder = PlayerBuildConfig.PlayerPackage.ToNPath().Combine("External/AgilitySDK", architecture);
                var d3d12Path = targetBinDir.Combine("D3D12");

                deployables.Add(FilesHelper.SetupCopyFileTo(d3d12Path, agilitySDKFolder.Combine("D3D12Core.dll")));
                if (developmentBuild)
                    deployables.Add(FilesHelper.SetupCopyFileTo(d3d12Path, agilitySDKFolder.Combine("d3d12SDKLayers.dll")));
            }

            return deployables;
        }

        /// <summary>
        /// Copies the default resources file from the variation's Data/Resources, with the first
        /// argument giving its relative place in the player data.
        /// </summary>
        IEnumerable<NPath> SetupCopyDefaultResources() =>  SetupPlayerDataFile("Resources/unity default resources", $"{BackendVariationFolder}/Data/Resources/unity default resources");

        IEnumerable<NPath> SetupCopyImages()
        {
            // A default file name, when given, takes priority over any configured asset. Otherwise
            // scales are tried in the given order and the last one with a path wins, so {100, 200,
            // 150} prefers 150, then 200, then 100. A null result means nothing was copied and
            // nothing was stored.
            NPath GetImage(ImageType imageType, ImageScale[] imageScales, string destinationName, string defaultImageFileName = null)
            {
                var defaultImagePath = defaultImageFileName != null
                    ? $"{DefaultImageDir}/{defaultImageFileName}".ToNPath()
                    : imageScales.Select(imageScale => GetAssetImagePath(imageType, imageScale)).LastOrDefault(path => path != null);

                if (defaultImagePath != null)
                {
                    // Example: a chosen .png for destination name Wide is copied to
                    // Assets/Wide.png beside the executable, and that relative path is stored for
                    // the manifest.
                    var destRelativePath = "Assets/" + destinationName + "." + defaultImagePath.Extension;
                    AppxManifestImages[imageType] = destRelativePath;
                    return CopyTool.Instance().Setup($"{DestinationPath.Parent}/{destRelativePath}", defaultImagePath);
                }

                return null;
            }

            // Each GetImage call runs only when the sequence is enumerated, and that is when
            // AppxManifestImages gets its entries.
            yield return GetImage(ImageType.Wide, new ImageScale[] {ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "Wide");
            yield return GetImage(ImageType.PackageSplashScreen, new ImageScale[] { ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "SplashScreen");
            yield return GetImage(ImageType.StoreLogo, new ImageScale[] { ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "StoreLogo", defaultImageFileName: "playstore-icon.png");
            yield return GetImage(ImageType.SmallTile, new ImageScale[] { ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "Square44x44Logo");
            yield return GetImage(ImageType.MediumTile, new ImageScale[] { ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "Square150x150Logo");
            yield return GetImage(ImageType.LargeTile, new ImageScale[] { ImageScale.Scale100, ImageScale.Scale200, ImageScale.Scale150 }, "Square310x310Logo");
        }

        /// <summary>
        /// Copies every dll and dll.lib, plus pdb files when CopyPdbFiles is set, from the whole
        /// variation tree except its Data folder. Each file keeps its path relative to the
        /// variation, e.g. &lt;VariationDir&gt;/sub/x.dll goes to &lt;destination
        /// folder&gt;/sub/x.dll.
        /// </summary>
        IEnumerable<NPath> SetupCopyPlayerFiles()
        {
            // The profiler section lasts for the whole lazy enumeration, not just the first call.
            using var s = TinyProfiler2.Global.Section("SetupCopyPlayerFiles");
            bool copyPdbFiles = WinPlayerBuildConfig.CopyPdbFiles;
            var extensions = new List<string>() { "dll" };

            if(copyPdbFiles)
                extensions.Add("pdb");

            extensions.Add("dll.lib");
            NPath variationFolder = VariationDir;
            NPath playerFilesTargetDir = PlayerFilesTargetDirectory;

            //  We exclude all files inside the "Data" folder
            string ignoreDirectory = $"{VariationDir}/Data";
            var variationFiles = variationFolder.Files(true).Where(file => !file.IsChildOf(ignoreDirectory) && extensions.Any(file.HasExtension));
            foreach (var file in variationFiles)
                yield return CopyTool.Instance().Setup(playerFilesTargetDir.Combine(file.RelativeTo(variationFolder)), file);
        }

        /// <summary>
        /// Builds the manifest from the configured template and the image paths in
        /// AppxManifestImages, then writes it as AppxManifest.xml beside the executable.
        /// </summary>
        NPath SetupAppXManifest()
        {
            string manifest = WindowsAppManifestTemplateProcessor.CreateManifestFromTemplate(WinPlayerBuildConfig.ManifestTemplate, AppxManifestImages);
            return SetupWriteTextToUserProject("AppxManifest.xml", manifest);
        }
    }
}
