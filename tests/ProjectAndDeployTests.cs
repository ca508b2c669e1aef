/*
 * Checks the Visual Studio solution that the build writes when GenerateIdeProject is set, for Mono
 * and for IL2CPP, and the remote-deploy layout with its app manifest. The last test calls
 * WindowsAppManifestTemplateProcessor directly with a small template and image set. It checks how
 * logo attributes and tile entries are kept or dropped, and which templates are refused. Like
 * PlayerBuildTests, it checks copied files by the source path they hold.
 */
using System;
using System.IO;
using System.Text;
using WinPlayerBuildProgram;
using WinPlayerBuildProgram.Data;
using Xunit;

namespace WinPlayerBuildProgramTests
{
    public class ProjectAndDeployTests
    {
        [Fact]
        public void VisualStudioSolutionHoldsTheVariationsThatExist()
        {
            using var build = new Build().Set("PlayerBuildConfig.GenerateIdeProject", true);

            Assert.Equal(0, build.Run());
            // The solution refers to the project by a backslash path relative to the solution
            // folder.
            Assert.Contains(@"""MyGame\MyGame.vcxproj""", build.Read("out/MyGame.sln"));
            Assert.Contains("<ScriptingBackend>mono</ScriptingBackend>", build.Read("out/UnityCommon.props"));
            Assert.True(build.Has("out/UnityPlayerStub/UnityPlayerStub.vcxproj"));
            Assert.True(build.Has("out/MyGame/MyGame.vcxproj"));
            Assert.Equal("staging/WindowsPlayer.ico", build.Read("out/MyGame/WindowsPlayer.ico"));
            // Player binaries are laid out per architecture and configuration under build/bin; the
            // example has only x64 variations, so no x86 folder may appear.
            Assert.True(build.Has("out/build/bin/x64/Debug/UnityPlayer.dll"));
            Assert.True(build.Has("out/build/bin/x64/Master/UnityPlayer.dll"));
            Assert.False(Directory.Exists(build.PathOf("out/build/bin/x86")));
            Assert.True(build.Has("out/build/bin/MyGame_Data/globalgamemanagers"));
            Assert.False(build.Has("out/MyGame.exe"));

            // A second copy built alongside the first; the server variation is non-development,
            // and the test expects Master binaries but no Debug ones.
            using var server = new Build().Set("PlayerBuildConfig.GenerateIdeProject", true).Set("WinPlayerBuildConfig.ServerPlayer", true)
                .Set("WinPlayerBuildConfig.VariationFolder", PlayerBuildTests.Variations + "win64_server_nondevelopment_mono");
            Assert.Equal(0, server.Run());
            Assert.True(server.Has("out/build/bin/x64/Master/UnityPlayer.dll"));
            Assert.False(server.Has("out/build/bin/x64/Debug/UnityPlayer.dll"));
        }

        [Fact]
        public void Il2CppVisualStudioSolutionAddsTheIl2CppOutputProject()
        {
            using var build = new Build().Set("PlayerBuildConfig.GenerateIdeProject", true).Set("PlayerBuildConfig.ScriptingBackend", "IL2CPP")
                .Set("WinPlayerBuildConfig.VariationFolder", PlayerBuildTests.Variations + "win64_player_nondevelopment_il2cpp");

            Assert.Equal(0, build.Run());
            const string project = "out/Il2CppOutputProject/";
            // Both the generated sources and their Symbols folder are expected under
            // Source/il2cppOutput in the project.
            Assert.True(build.Has(project + "Source/il2cppOutput/Assembly-CSharp.cpp"));
            Assert.True(build.Has(project + "Source/il2cppOutput/Symbols/LineNumberMappings.json"));
            Assert.True(build.Has(project + "libil2cpp/il2cpp-api.h"));
            Assert.True(build.Has(project + "IL2CPP/il2cpp_root"));
            Assert.True(build.Has(project + "IL2CPP/usymtool.exe"));
            var projectFile = build.Read(project + "Il2CppOutputProject.vcxproj");
            // Item paths are relative to the project folder and use backslashes, as
            // MakeProjectItems writes them.
            Assert.Contains(@"<ClCompile Include=""Source\il2cppOutput\Assembly-CSharp.cpp"" />", projectFile);
            // The usymtool switch must point into the project's own IL2CPP folder through
            // $(ProjectDir), not at the editor path that the il2cpp command line is given, and be
            // followed by --dont-deploy-baselib.
            Assert.Contains(@"--usymtool-path=""$(ProjectDir)/IL2CPP/usymtool.exe"" --dont-deploy-baselib", projectFile);
            // Filter names are folder paths relative to the filter root, joined with backslashes.
            Assert.Contains(@"<Filter>external\zlib</Filter>", build.Read(project + "Il2CppOutputProject.vcxproj.filters"));
            Assert.True(build.Has("out/MyGame/Managed/Assembly-CSharp.dll"));
            // Even though an IDE project builds GameAssembly itself, the il2cpp data still has to
            // reach the player data under build/bin.
            Assert.True(build.Has("out/build/bin/MyGame_Data/il2cpp_data/Metadata/global-metadata.dat"));
            Assert.True(build.Has("out/build/bin/x64/MasterWithLTCG/baselib.dll.lib"));
            Assert.Contains("Il2CppOutputProject.vcxproj", build.Read("out/MyGame.sln"));
            // MasterWithLTCG is among the configurations that the project writer emits, so the
            // solution must list it for x64.
            Assert.Contains("MasterWithLTCG|x64", build.Read("out/MyGame.sln"));
        }

        [Fact]
        public void RemoteDeployLaysOutImagesAndManifest()
        {
            using var build = new Build().Set("WinPlayerBuildConfig.WindowsBuildAndRunRemoteDeploy", true);

            Assert.Equal(0, build.Run());
            // A remote deploy names the data folder Data instead of MyGame_Data.
            Assert.True(build.Has("out/Data/Resources/unity default resources"));
            // The store logo falls back to the player package's icon, while the tile logos come
            // from the project images at one chosen scale (150 for the square tile, 200 for the
            // wide one). A splash screen with no image gets no file.
            Assert.Equal("player/Images/playstore-icon.png", build.Read("out/Assets/StoreLogo.png"));
            Assert.Equal("images/Square150x150Logo.scale-150.png", build.Read("out/Assets/Square150x150Logo.png"));
            Assert.Equal("images/Wide.scale-200.png", build.Read("out/Assets/Wide.png"));
            Assert.False(build.Has("out/Assets/SplashScreen.png"));
            Assert.True(build.Has("out/baselib.dll.lib"));
            var manifest = File.ReadAllBytes(build.PathOf("out/AppxManifest.xml"));
            // The manifest must start with a UTF-8 byte order mark, then the XML text.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'<' }, manifest[..4]);
            Assert.Contains(@"<Logo>Assets\StoreLogo.png</Logo>", Encoding.UTF8.GetString(manifest));

            // Hand edits to the manifest must survive a rebuild: it is written only when absent,
            // like NoOverwriteAction.SetupWriteText.
            File.WriteAllText(build.PathOf("out/AppxManifest.xml"), "edited");
            Assert.Equal(0, build.Run());
            Assert.Equal("edited", build.Read("out/AppxManifest.xml"));
        }

        [Fact]
        public void ManifestDropsAbsentLogosAndRefusesBrokenTemplates()
        {
            // {0} fills DisplayName; the template has an empty Logo element, two tile logo
            // attributes and two ShowOn entries.
            const string template = "<Package xmlns='http://schemas.microsoft.com/appx/manifest/foundation/windows10' xmlns:uap='http://schemas.microsoft.com/appx/manifest/uap/windows10'><Properties><DisplayName>{0}</DisplayName><Logo /></Properties><Applications><Application><uap:VisualElements><uap:DefaultTile Square71x71Logo='x' Square310x310Logo='x'><uap:ShowNameOnTiles><uap:ShowOn Tile='square150x150Logo' /><uap:ShowOn Tile='square310x310Logo' /></uap:ShowNameOnTiles></uap:DefaultTile></uap:VisualElements></Application></Applications></Package>";
            var images = new ProjectImages();
            foreach (var type in new[] { ImageType.StoreLogo, ImageType.MediumTile, ImageType.SmallTile, ImageType.Wide })
                images[type] = $"Assets/{type}.png";

            var manifest = WindowsAppManifestTemplateProcessor.CreateManifestFromTemplate(string.Format(template, "MyGame"), images);
            // A set image fills its attribute with a backslash path. With these four images, the
            // 71 and 310 logo attributes and the ShowOn entry for the 310 tile are expected gone,
            // while the 150 entry stays.
            Assert.Contains(@"Square150x150Logo=""Assets\MediumTile.png""", manifest);
            Assert.DoesNotContain("Square71x71Logo", manifest);
            Assert.DoesNotContain("Square310x310Logo", manifest);
            Assert.DoesNotContain("square310x310Logo", manifest);
            Assert.Contains("square150x150Logo", manifest);

            // Adding a LargeTile image must bring back both the 310 attribute and its ShowOn
            // entry.
            images[ImageType.LargeTile] = "Assets/LargeTile.png";
            manifest = WindowsAppManifestTemplateProcessor.CreateManifestFromTemplate(string.Format(template, "MyGame"), images);
            Assert.Contains(@"Square310x310Logo=""Assets\LargeTile.png""", manifest);
            Assert.Contains("square310x310Logo", manifest);

            // A template without the Logo element is refused, and the message names the XPath that
            // was not found.
            var error = Assert.Throws<Exception>(() => WindowsAppManifestTemplateProcessor.CreateManifestFromTemplate(template.Replace("<Logo />", ""), images));
            Assert.Contains("/x:Package/x:Properties/x:Logo", error.Message);
            // A display name that holds the placeholder text must be refused, with a message about
            // unexpected placeholders.
            error = Assert.Throws<Exception>(() => WindowsAppManifestTemplateProcessor.CreateManifestFromTemplate(string.Format(template, "**UNITY_IMAGE_PLACEHOLDER**"), images));
            Assert.Contains("unexpected image placeholders", error.Message);
        }
    }
}
