/*
 * Stops a player build from writing into a folder that already holds a Visual Studio project from
 * an earlier build. The build may go on only if it also generates an IDE project, and for the same
 * scripting backend.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NiceIO;
using PlayerBuildProgramLibrary.Data;

namespace WinPlayerBuildProgram
{
    static class WinPlayerPrerequisiteChecks
    {
        // A GenerateIdeProject build leaves UnityCommon.props, with its ScriptingBackend, beside the solution.
        public static void CheckSafeProjectOverwrite(PlayerBuildConfig config)
        {
            // The check runs on the parent of DestinationPath, the folder where the solution and
            // UnityCommon.props sit.
            var folder = new NPath(config.DestinationPath).Parent;
            var propsFile = folder.Combine("UnityCommon.props").ToString();
            // No props file means no earlier project, so there is nothing to protect.
            if (!File.Exists(propsFile))
                return;

            if (!config.GenerateIdeProject)
                throw new InvalidOperationException($"'{folder}' holds a Visual Studio project, which a player build would overwrite. Please build into an empty folder.");

            // Matching on the local name ignores any XML namespace in the file. A missing element
            // gives null, which never equals the backend name, so the build is refused.
            var projectBackend = XDocument.Load(propsFile).Descendants().FirstOrDefault(e => e.Name.LocalName == "ScriptingBackend")?.Value;
            if (!string.Equals(projectBackend, config.ScriptingBackend.ToString(), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"'{folder}' holds a Visual Studio project for the {projectBackend} scripting backend, which a project for {config.ScriptingBackend} would overwrite. Please build into an empty folder.");
        }
    }
}
