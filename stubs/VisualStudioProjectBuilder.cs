// Stand-in for the engine's Visual Studio project writer: plain MSBuild text made from the arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Bee.Core;
using NiceIO;
using Unity.IL2CPP.Api;

namespace PlayerBuildProgramLibrary
{
    public static class VisualStudioProjectBuilder
    {
        static readonly XNamespace MSBuild = "http://schemas.microsoft.com/developer/msbuild/2003";
        static readonly string[] Configurations = { "Debug", "Release", "Master", "MasterWithLTCG" };

        static string ItemType(NPath file) => file.Extension == "h" ? "ClInclude" : "ClCompile";

        static string PlatformName(Architecture architecture) =>
            architecture == Architecture.x86 ? "Win32" : architecture == Architecture.Arm64 ? "ARM64" : "x64";

        public static NPath SetupUnityCommonPropsFile(NPath dir, Dictionary<string, string> properties) =>
            TextFile.Setup(dir.Combine("UnityCommon.props"), new XElement(MSBuild + "Project",
                new XElement(MSBuild + "PropertyGroup", properties.Select(p => new XElement(MSBuild + p.Key, p.Value)))).ToString());

        public static string MakeProjectItems(IEnumerable<NPath> files, NPath projectDir) =>
            string.Join(Environment.NewLine, files.Select(file =>
                $"    <{ItemType(file)} {new XAttribute("Include", file.RelativeTo(projectDir).ToString(SlashMode.Backward))} />"));

        // One filter per folder; the last two arguments shape il2cpp's own filter layout, which the stand-in leaves out.
        public static NPath SetupProjectFiltersFileContents(NPath projectFile, IEnumerable<NPath> files, NPath rootDir, string filterPrefix, bool _)
        {
            var items = files.Select(file => (file, filter: file.Parent.RelativeTo(rootDir).ToString(SlashMode.Backward))).ToArray();
            var folders = items.SelectMany(item =>
            {
                var parts = item.filter.Split('\\');
                return Enumerable.Range(1, parts.Length).Select(count => string.Join("\\", parts.Take(count)));
            }).Distinct();

            var project = new XElement(MSBuild + "Project", new XAttribute("ToolsVersion", "4.0"),
                new XElement(MSBuild + "ItemGroup", folders.Select(folder => new XElement(MSBuild + "Filter", new XAttribute("Include", folder),
                    new XElement(MSBuild + "UniqueIdentifier", new Guid(MD5.HashData(Encoding.UTF8.GetBytes(folder))).ToString("B"))))),
                new XElement(MSBuild + "ItemGroup", items.Select(item => new XElement(MSBuild + ItemType(item.file),
                    new XAttribute("Include", item.file.RelativeTo(projectFile.Parent).ToString(SlashMode.Backward)),
                    new XElement(MSBuild + "Filter", item.filter)))));
            return TextFile.Setup($"{projectFile}.filters", project.ToString());
        }

        public static string GetIl2CppProjectFileContent(Architecture[] architectures, string items, string[] defines, string[] switches, string outDir, string toolset)
        {
            var configurations = Configurations.SelectMany(configuration => architectures.Select(architecture =>
                $"    <ProjectConfiguration Include=\"{configuration}|{PlatformName(architecture)}\"><Configuration>{configuration}</Configuration><Platform>{PlatformName(architecture)}</Platform></ProjectConfiguration>"));
            return $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Project DefaultTargets=""Build"" xmlns=""{MSBuild}"">
  <ItemGroup Label=""ProjectConfigurations"">
{string.Join(Environment.NewLine, configurations)}
  </ItemGroup>
  <Import Project=""$(VCTargetsPath)\Microsoft.Cpp.Default.props"" />
  <PropertyGroup>
    <ConfigurationType>DynamicLibrary</ConfigurationType>
    <PlatformToolset>{toolset}</PlatformToolset>
    <OutDir>{outDir}\</OutDir>
    <Il2CppArguments>{string.Join(" ", switches)}</Il2CppArguments>
  </PropertyGroup>
  <Import Project=""$(VCTargetsPath)\Microsoft.Cpp.props"" />
  <ItemDefinitionGroup>
    <ClCompile>
      <PreprocessorDefinitions>{string.Join(";", defines)};%(PreprocessorDefinitions)</PreprocessorDefinitions>
    </ClCompile>
  </ItemDefinitionGroup>
  <ItemGroup>
{items}
  </ItemGroup>
  <Import Project=""$(VCTargetsPath)\Microsoft.Cpp.targets"" />
</Project>
";
        }
    }
}
