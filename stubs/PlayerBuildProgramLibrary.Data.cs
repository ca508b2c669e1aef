// Stand-in for the settings types of the engine's player build program library, read from the input data file.
using BeeBuildProgramCommon.Data;

namespace PlayerBuildProgramLibrary.Data
{
    public enum ScriptingBackend
    {
        Mono,
        IL2CPP,
        CoreCLR
    }

    public class PlayerBuildConfig
    {
        public string DestinationPath;
        public string ProductName;
        public string CompanyName;
        public string StagingArea;
        public string PlayerPackage;
        public ScriptingBackend ScriptingBackend;
        public string Architecture;
        public bool Development;
        public bool InstallIntoBuildsFolder;
        public bool GenerateIdeProject;
    }

    public class EditorConfig
    {
        public PackageInfo[] Packages;
        public string Il2CppDir;
        public string EditorContentsPath;
    }

    public class Il2CppConfig
    {
        public string[] IDEProjectDefines;
    }
}
