// Stand-in for the engine's build system Bee. It has no build graph: each Setup call copies or writes at once
// and returns the path it wrote. Only the members that the build program calls.
using System;
using System.Collections.Generic;
using System.IO;
using NiceIO;

namespace Bee.Core
{
    public class CopyTool
    {
        static readonly CopyTool s_Instance = new CopyTool();

        public static CopyTool Instance() => s_Instance;

        public NPath Setup(NPath target, NPath source)
        {
            Directory.CreateDirectory(target.Parent.ToString());
            File.Copy(source.ToString(), target.ToString(), true);
            return target;
        }
    }

    public static class TextFile
    {
        public static NPath Setup(NPath path, string text)
        {
            Directory.CreateDirectory(path.Parent.ToString());
            File.WriteAllText(path.ToString(), text);
            return path;
        }
    }

    // Bee's list that can be frozen once the graph is built; this program never freezes it.
    public class FreezableList<T> : List<T>
    {
    }

    // Bee's profiler; the stand-in records nothing.
    public class TinyProfiler2
    {
        public static readonly TinyProfiler2 Global = new TinyProfiler2();

        public IDisposable Section(string name) => new Section();
    }

    class Section : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Bee.Tools
{
    public static class ListExtensions
    {
        public static void Add<T>(this List<T> list, IEnumerable<T> items) => list.AddRange(items);
    }
}

namespace BeeBuildProgramCommon.Data
{
    public class PackageInfo
    {
        public string Name;
    }
}
