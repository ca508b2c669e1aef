/*
 * Gives each test its own throwaway copy of the example folder and runs the build program in it.
 * The constructor finds the repository by walking up from the test binary until example/input.json
 * appears, copies the example into a new temp directory, and parses that input file. Set edits the
 * parsed JSON in memory. Run writes the JSON back, switches the working directory to the copy and
 * calls Program.Main, capturing console output in Output. PathOf, Has and Read look at files in
 * the copy, and Dispose restores the working directory and deletes the copy. Tests are not run in
 * parallel, since the working directory and Console.Out are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinPlayerBuildProgramTests
{
    // A temporary copy of example/, built through Program.Main with the settings that a test changes.
    public sealed class Build : IDisposable
    {
        readonly string m_Root = Directory.CreateTempSubdirectory().FullName;
        readonly string m_StartDirectory = Directory.GetCurrentDirectory();
        readonly JObject m_Input;

        public Build()
        {
            var repository = AppContext.BaseDirectory;
            // If no ancestor holds the file, GetDirectoryName reaches null at the root and
            // Path.Combine then throws.
            while (!File.Exists(Path.Combine(repository, "example/input.json")))
                repository = Path.GetDirectoryName(repository);
            foreach (var file in Directory.GetFiles(Path.Combine(repository, "example"), "*", SearchOption.AllDirectories)
                         .Select(file => Path.GetRelativePath(repository, file)).Where(file => !file.StartsWith("example/out/")))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_Root, file)));
                File.Copy(Path.Combine(repository, file), Path.Combine(m_Root, file));
            }
            m_Input = JObject.Parse(File.ReadAllText(Path.Combine(m_Root, "example/input.json")));
        }

        public string Output { get; private set; }

        public Build Set(string setting, JToken value)
        {
            // The setting must already exist in the example input, since SelectToken gives null
            // for an unknown path. Returning this lets calls chain, and edits stay in force for
            // every later Run of the same Build.
            m_Input.SelectToken(setting).Replace(value);
            return this;
        }

        public int Run(string inputFile = "example/input.json")
        {
            // The edited JSON is written on every run even when another inputFile is passed, so
            // example/input.json always holds the latest settings.
            File.WriteAllText(Path.Combine(m_Root, "example/input.json"), m_Input.ToString());
            Directory.SetCurrentDirectory(m_Root);
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Relative paths such as example/input.json resolve against the copy because of
                // the directory change above.
                return Program.Main(new[] { AppContext.BaseDirectory, inputFile });
            }
            finally
            {
                // Restored in finally, so Output holds everything printed even when Main throws.
                Console.SetOut(console);
                Output = output.ToString();
            }
        }

        // A path below the root of the copy; "out/" stands for the example's destination folder.
        public string PathOf(string path) => Path.Combine(m_Root, path.StartsWith("out/") ? "example/" + path : path);

        public bool Has(string path) => File.Exists(PathOf(path));

        public string Read(string path) => File.ReadAllText(PathOf(path)).Trim();

        public void Dispose()
        {
            // Done before the delete, because Windows will not delete a process's current
            // directory.
            Directory.SetCurrentDirectory(m_StartDirectory);
            Directory.Delete(m_Root, true);
        }
    }
}
