// Stand-in for IL2CPP's API and build logic. IL2CPP's C++ build is not rebuilt: the staging area already holds
// the library it makes, and the build logic only names it.
namespace Unity.IL2CPP.Api
{
    public enum Architecture
    {
        x86,
        x64,
        Arm64
    }
}

namespace Unity.IL2CPP.Bee.BuildLogic
{
    // What IL2CPP's build logic knows of the machine it builds on; the stand-in needs nothing of it.
    public class EnvironmentData
    {
    }

    public abstract class PlatformBuildLogic
    {
        protected PlatformBuildLogic(EnvironmentData data)
        {
        }

        public abstract string GeneratedCodeLibraryName { get; }
    }
}

namespace Unity.IL2CPP.Bee.BuildLogic.WindowsDesktop
{
    public class WindowsDesktopBuildLogic : PlatformBuildLogic
    {
        public WindowsDesktopBuildLogic(EnvironmentData data) : base(data)
        {
        }

        public override string GeneratedCodeLibraryName => "GameAssembly";
    }
}
