/*
 * Starts a chosen installation's acad.exe through the shell with the runas verb, which asks
 * Windows for elevation, using the install folder as working directory.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CadLauncher.Services;

public sealed class CadLauncher
{
    public void StartCad(CadInstallation installation)
    {
        if (installation == null)
        {
            throw new ArgumentNullException(nameof(installation));
        }

        // Checks again because the file may be gone since detection.
        if (!File.Exists(installation.AcadExecutablePath))
        {
            throw new InvalidOperationException("无法找到 AutoCAD 可执行文件：" + installation.AcadExecutablePath);
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = installation.AcadExecutablePath,
            WorkingDirectory = installation.InstallPath,
            UseShellExecute = true,
            Verb = "runas"
        };

        // If the elevation prompt is declined, Process.Start throws and MainWindow reports it.
        Process.Start(startInfo);
    }
}
