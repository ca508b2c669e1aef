/*
 * Builds the text of a Visual Studio solution for the generated player projects. It always lists a
 * project named after the product and UnityPlayerStub. IL2CPP builds add Il2CppOutputProject and a
 * MasterWithLTCG configuration. Every project is then listed under every configuration and
 * platform pair. ProjectGuid derives each GUID from the project name, so a project gets the same
 * GUID in both sections and in every run.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WinPlayerBuildProgram
{
    static class WinPlayerVisualStudioProject
    {
        /// <summary>
        /// Visual Studio's project type GUID for C++ projects.
        /// </summary>
        const string CppProjectType = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91E6BF2}";

        // The projects that SetupVisualStudioProject lays out, each mapped to every configuration it makes bin folders for.
        public static string GetSolutionFileContents(string productName, bool isIl2Cpp, bool isServer)
        {
            var projects = new List<(string name, string path)>
            {
                (productName, $@"{productName}\{productName}.vcxproj"),
                ("UnityPlayerStub", @"UnityPlayerStub\UnityPlayerStub.vcxproj"),
            };
            var configurations = new List<string> { "Debug", "Release", "Master" };
            if (isIl2Cpp)
            {
                projects.Add(("Il2CppOutputProject", @"Il2CppOutputProject\Il2CppOutputProject.vcxproj"));
                configurations.Add("MasterWithLTCG");
            }
            // The solution calls the 32-bit platform x86 but the projects call it Win32. Each pair
            // maps a solution platform to its project platform in the ActiveCfg and Build.0 lines.
            var platforms = new[] { (solution: "x86", project: "Win32"), (solution: "x64", project: "x64"), (solution: "ARM64", project: "ARM64") };

            var text = new StringBuilder();
            text.AppendLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            text.AppendLine("# Visual Studio Version 17");
            foreach (var project in projects)
                text.AppendLine($"Project(\"{CppProjectType}\") = \"{project.name}\", \"{project.path}\", \"{ProjectGuid(project.name)}\"").AppendLine("EndProject");

            text.AppendLine("Global").AppendLine("\tGlobalSection(SolutionConfigurationPlatforms) = preSolution");
            foreach (var configuration in configurations)
                foreach (var platform in platforms)
                    text.AppendLine($"\t\t{configuration}|{platform.solution} = {configuration}|{platform.solution}");
            text.AppendLine("\tEndGlobalSection").AppendLine("\tGlobalSection(ProjectConfigurationPlatforms) = postSolution");
            // Each project gets both an ActiveCfg and a Build.0 line for every pair, so every
            // project builds in every configuration. With IL2CPP that is 3 projects × 12 pairs, or
            // 72 lines.
            foreach (var project in projects)
                foreach (var configuration in configurations)
                    foreach (var platform in platforms)
                    {
                        var prefix = $"\t\t{ProjectGuid(project.name)}.{configuration}|{platform.solution}";
                        text.AppendLine($"{prefix}.ActiveCfg = {configuration}|{platform.project}");
                        text.AppendLine($"{prefix}.Build.0 = {configuration}|{platform.project}");
                    }
            text.AppendLine("\tEndGlobalSection").AppendLine("EndGlobal");
            return text.ToString();
        }

        /// <summary>
        /// MD5 yields 16 bytes, exactly what the Guid constructor takes. The "B" format adds
        /// braces, and uppercasing matches the style of CppProjectType.
        /// </summary>
        static string ProjectGuid(string name) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))).ToString("B").ToUpperInvariant();
    }
}
