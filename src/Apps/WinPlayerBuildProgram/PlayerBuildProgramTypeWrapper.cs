//!!!!!!
//Don't want to modify this file unless you really know what you're doing!!!
//(TLDR: SIGNATURE MUST NOT CHANGE)
//!!!!!!

public static class PlayerBuildProgramTypeWrapper
{
    public static void Run(string[] args)
    {
        using (var p = new WinPlayerBuildProgram.WinPlayerBuildProgram(args))
            p.RunBuildProgram();
    }
}
