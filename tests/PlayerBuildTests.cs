/*
 * Runs the Windows player build end to end on the example and checks the laid-out folder by which
 * files exist and what they hold. Each example file holds its own source path as text, so reading
 * a copied file shows which source it came from. The tests cover each scripting backend,
 * installing into the variation folder, the rules that pick native binaries, a start that fails on
 * a bad input file, and a check that refuses to overwrite a different kind of project. Several
 * tests run one Build more than once, so settings from earlier Set calls still apply to later
 * runs.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WinPlayerBuildProgramTests
{
    public class PlayerBuildTests
    {
        /// <summary>
        /// A folder prefix; a test appends a variation name such as
        /// win64_player_nondevelopment_il2cpp to pick the binaries the build uses.
        /// </summary>
        internal const string Variations = "example/player/Variations/";

        [Fact]
        public void MonoPlayerBuildLaysOutThePlayer()
        {
            using var build = new Build();

            Assert.Equal(0, build.Run());
            // The staged WindowsPlayer.exe is copied under the product name, so its content is
            // still its source path.
            Assert.Equal("staging/WindowsPlayer.exe", build.Read("out/MyGame.exe"));
            // Company and product on two lines, as SetupAppInfo in the base class writes them.
            Assert.Equal("MyCompany\nMyGame", build.Read("out/MyGame_Data/app.info"));
            Assert.True(build.Has("out/MyGame_Data/globalgamemanagers"));
            Assert.True(build.Has("out/MyGame_Data/Resources/unity default resources"));
            Assert.True(build.Has("out/MyGame_Data/Plugins/x86_64/lib_burst_generated.dll"));
            Assert.True(build.Has("out/UnityPlayer.dll"));
            Assert.True(build.Has("out/D3D12/D3D12Core.dll"));
            // This non-development build must leave out the D3D12 SDK layers, while the
            // development build in InstallIntoBuildsFolderFillsTheVariationFolder must include
            // them.
            Assert.False(build.Has("out/D3D12/d3d12SDKLayers.dll"));
        }

        [Fact]
        public void Il2CppPlayerBuildAddsGameAssemblyAndBacksUpItsPdb()
        {
            using var build = new Build().Set("PlayerBuildConfig.ScriptingBackend", "IL2CPP")
                .Set("WinPlayerBuildConfig.VariationFolder", Variations + "win64_player_nondevelopment_il2cpp");

            Assert.Equal(0, build.Run());
            // The library name comes from the build logic (GameAssembly) plus the generated-code
            // extension, copied from the staging area's Il2CppOutput/build.
            Assert.True(build.Has("out/GameAssembly.dll"));
            Assert.True(build.Has("out/MyGame_Data/il2cpp_data/Metadata/global-metadata.dat"));
            // The pdb goes to the backup folder named after the product, beside the destination,
            // and not next to the player.
            Assert.True(build.Has("out/MyGame_BackUpThisFolder_ButDontShipItWithYourGame/GameAssembly.pdb"));
            Assert.False(build.Has("out/GameAssembly.pdb"));

            // Same build rerun with CopyPdbFiles added, so the pdb should now sit next to the
            // player as well.
            Assert.Equal(0, build.Set("WinPlayerBuildConfig.CopyPdbFiles", true).Run());
            Assert.True(build.Has("out/GameAssembly.pdb"));
        }

        [Fact]
        public void CoreCLRPlayerBuildAddsTheSharedCoreCLRFolder()
        {
            using var build = new Build().Set("PlayerBuildConfig.ScriptingBackend", "CoreCLR")
                .Set("WinPlayerBuildConfig.VariationFolder", Variations + "win64_player_nondevelopment_coreclr");

            Assert.Equal(0, build.Run());
            Assert.True(build.Has("out/MyGame.exe"));
            // The content shows that the shared folder comes from the player package's CoreCLR/x64
            // folder.
            Assert.Equal("player/CoreCLR/x64/CoreCLR/coreclr.dll", build.Read("out/CoreCLR/coreclr.dll"));
        }

        [Fact]
        public void InstallIntoBuildsFolderFillsTheVariationFolder()
        {
            const string variation = Variations + "win64_player_nondevelopment_coreclr/";
            using var build = new Build().Set("PlayerBuildConfig.ScriptingBackend", "CoreCLR")
                .Set("PlayerBuildConfig.InstallIntoBuildsFolder", true).Set("PlayerBuildConfig.Development", true)
                .Set("WinPlayerBuildConfig.VariationFolder", variation);

            // With InstallIntoBuildsFolder the output lands in the variation folder itself, player
            // data goes under DataSource, and nothing is written to the destination.
            Assert.Equal(0, build.Run());
            Assert.True(build.Has(variation + "DataSource/globalgamemanagers"));
            Assert.True(build.Has(variation + "CoreCLR/coreclr.dll"));
            Assert.True(build.Has(variation + "D3D12/D3D12Core.dll"));
            Assert.True(build.Has(variation + "D3D12/d3d12SDKLayers.dll"));
            Assert.False(build.Has("out/MyGame.exe"));
        }

        [Fact]
        public void VariationNativeBinariesFollowTheirRules()
        {
            using var build = new Build();

            Assert.Equal(0, build.Run());
            // The default Mono run must copy the runtime but not the raw player executable, the
            // baselib import library, pdbs or the NVIDIA plugin.
            Assert.True(build.Has("out/MonoBleedingEdge/EmbedRuntime/mono-2.0-bdwgc.dll"));
            Assert.False(build.Has("out/WindowsPlayer.exe"));
            Assert.False(build.Has("out/baselib.dll.lib"));
            Assert.False(build.Has("out/UnityPlayer.pdb"));
            Assert.False(build.Has("out/NVUnityPlugin.dll"));

            // Replacing the package list with one that names the NVIDIA module should bring in its
            // plugin, and CopyPdbFiles brings in the player pdb.
            build.Set("WinPlayerBuildConfig.CopyPdbFiles", true).Set("EditorConfig.Packages", JArray.Parse("[{ 'Name': 'com.unity.modules.nvidia' }]"));
            Assert.Equal(0, build.Run());
            Assert.True(build.Has("out/UnityPlayer.pdb"));
            Assert.True(build.Has("out/NVUnityPlugin.dll"));

            // The example has no win32 Mono variation folder, so the build should fail with exit
            // code 1 and print the hint.
            Assert.Equal(1, build.Set("WinPlayerBuildConfig.VariationFolder", Variations + "win32_player_nondevelopment_mono").Run());
            Assert.Contains("Did you build this variation?", build.Output);
        }

        [Fact]
        public void StartFailsWithTheErrorPrinted()
        {
            using var build = new Build();

            // Main gets a file that does not exist (input.json is still rewritten), and the
            // exception's type name must appear in the captured output.
            Assert.Equal(1, build.Run("example/missing.json"));
            Assert.Contains("FileNotFoundException", build.Output);
        }

        [Fact]
        public void SafeOverwriteCheckRefusesToReplaceAnotherProject()
        {
            using var build = new Build().Set("PlayerBuildConfig.GenerateIdeProject", true);

            // Generating the same kind of project twice must succeed, so the check allows
            // overwriting its own output.
            Assert.Equal(0, build.Run());
            Assert.Equal(0, build.Run());

            // Switching the backend of an existing IDE project to IL2CPP must fail.
            Assert.Equal(1, build.Set("PlayerBuildConfig.ScriptingBackend", "IL2CPP").Run());
            Assert.Contains("error:  ", build.Output);

            // A plain player build over the IDE project must fail as well, before any player file
            // is written.
            Assert.Equal(1, build.Set("PlayerBuildConfig.ScriptingBackend", "Mono").Set("PlayerBuildConfig.GenerateIdeProject", false).Run());
            Assert.Contains("error:  ", build.Output);
            Assert.False(build.Has("out/MyGame.exe"));
            Assert.False(build.Has("out/MyGame_Data/app.info"));
        }
    }
}
