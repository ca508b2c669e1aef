// Stand-in for NiceIO, the engine's path library: an NPath is a path value kept with '/', compared as text.
// Only the members that the build program calls.
using System;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public enum SlashMode
    {
        Forward,
        Backward
    }

    public class NPath
    {
        readonly string m_Path;

        public NPath(string path)
        {
            var normalized = path.Replace('\\', '/');
            while (normalized.Contains("//"))
                normalized = normalized.Replace("//", "/");
            m_Path = normalized.Length > 1 ? normalized.TrimEnd('/') : normalized;
        }

        public static implicit operator NPath(string path) => path == null ? null : new NPath(path);

        public static bool operator ==(NPath a, NPath b) => a?.m_Path == b?.m_Path;
        public static bool operator !=(NPath a, NPath b) => !(a == b);
        public override bool Equals(object obj) => obj is NPath other && this == other;
        public override int GetHashCode() => m_Path.GetHashCode();

        public override string ToString() => m_Path;
        public string ToString(SlashMode slashMode) => slashMode == SlashMode.Backward ? m_Path.Replace('/', '\\') : m_Path;

        public NPath Parent
        {
            get
            {
                var slash = m_Path.LastIndexOf('/');
                return slash < 0 ? "." : slash == 0 ? "/" : m_Path.Substring(0, slash);
            }
        }

        public string FileName => m_Path.Substring(m_Path.LastIndexOf('/') + 1);
        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FileName);
        public string Extension => Path.GetExtension(FileName).TrimStart('.');

        public NPath Combine(params NPath[] parts) => new NPath(string.Join("/", parts.Select(p => p.m_Path).Prepend(m_Path)));

        public bool DirectoryExists() => Directory.Exists(m_Path);

        public bool HasExtension(string extension) => FileName.EndsWith("." + extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase);

        public bool IsChildOf(NPath parent) => m_Path.StartsWith(parent.m_Path + "/");

        public NPath[] Files(bool recurse) =>
            Directory.EnumerateFiles(m_Path, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(file => new NPath(file)).ToArray();

        public NPath RelativeTo(NPath basePath) => Path.GetRelativePath(basePath.m_Path, m_Path);
    }

    public static class Extensions
    {
        public static NPath ToNPath(this string path) => new NPath(path);
    }
}
