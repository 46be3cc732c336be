// Stands in for AutoCAD, which is not rebuilt here: started, it only appends one line to acad.log
// in its working directory, saying that it started and in which folder.
using System;
using System.IO;

namespace Acad;

public static class Program
{
    public static void Main()
    {
        var folder = Environment.CurrentDirectory;
        File.AppendAllText(Path.Combine(folder, "acad.log"), $"AutoCAD 替身已启动，目录：{folder}{Environment.NewLine}");
    }
}
