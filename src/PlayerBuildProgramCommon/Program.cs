/*
 * Sets up assembly lookup from a path list given as the first argument, then runs the build
 * program through the wrapper. Any exception is printed and turned into exit code 1, with
 * TargetInvocationException layers peeled off first.
 */
using System;
using System.Reflection;

public class Program
{
    /// <summary>
    /// Assigned only when arguments exist, and the handler is registered only then, so it is never
    /// null inside the handler.
    /// </summary>
    static string[] s_AssemblySearchDirs;

    static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
    {
        /* First try to find the assembly in the current AppDomain.
         * This may happen if this AppDomain is nested into another one and the parent has already the requested assembly loaded. */
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.FullName == args.Name)
                return assembly;
        }

        foreach (string dir in s_AssemblySearchDirs)
        {
            var nameWithoutSuffix = $"{dir}/{args.Name.Split(',')[0]}";
            var nameWithDll = nameWithoutSuffix + ".dll";
            if (System.IO.File.Exists(nameWithDll))
                return Assembly.LoadFrom(nameWithDll);

            var nameWithExe = nameWithoutSuffix + ".exe";
            if (System.IO.File.Exists(nameWithExe))
                return Assembly.LoadFrom(nameWithExe);
        }

        // Returning null lets the runtime raise its usual load failure.
        return null;
    }

    internal static int Main(string[] args)
    {
        try
        {
            if (args.Length > 0)
            {
                // args[0] is not removed and still reaches Run with the other arguments.
                s_AssemblySearchDirs = args[0].Split(System.IO.Path.PathSeparator);

                AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;
            }

            PlayerBuildProgramTypeWrapper.Run(args);

            return 0;
        }
        catch (Exception e)
        {
            return HandleException(e);
        }
    }

    static int HandleException(Exception e)
    {
        // Recursing unwraps nested reflection wrappers so the underlying exception gets printed.
        if (e is TargetInvocationException tie)
            return HandleException(tie.InnerException);
        Console.WriteLine(e.ToString());

        return 1;
    }
}
