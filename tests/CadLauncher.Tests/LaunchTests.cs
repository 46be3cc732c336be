/*
 * Tests the two calls MainWindow makes to launch: writing the add-in entry under the user's
 * AutoCAD key, and starting acad.exe from the install folder. Every test uses the same
 * installation, whose version and product keys fix the registry path it checks. Dispose removes
 * the user's Autodesk key and the temporary install folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CadLauncher.Services;
using Microsoft.Win32;
using Xunit;

namespace CadLauncher.Tests;

/// <summary>
/// The Launch job's two steps, registering the add-in and starting the chosen acad.exe, as
/// MainWindow calls them.
/// </summary>
public sealed class LaunchTests : IDisposable
{
    /// <summary>
    /// The version and product parts must match Installation, or the assertions would read a key
    /// that was never written.
    /// </summary>
    private const string EntryPath = @"Software\Autodesk\AutoCAD\r24.3\acad-7101:804\Applications\" + PluginRegistrar.PluginName;

    private readonly string _installDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    /// <summary>
    /// The property builds a new installation on each read, all pointing at this test's temporary
    /// folder.
    /// </summary>
    private CadInstallation Installation => new("AutoCAD 2024", "r24.3", "acad-7101:804", _installDir);

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Autodesk", false);
        Directory.Delete(_installDir, true);
    }

    [Fact]
    public void RegisterPlugin_WritesAutoLoadEntryForShippedAddIn()
    {
        var pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Plugin", "YourPlugin.dll");
        // The add-in must be copied to the build output, so a missing file fails here instead of
        // at a later assertion.
        Assert.True(File.Exists(pluginPath));

        new PluginRegistrar().RegisterPlugin(Installation, pluginPath);

        using var key = Registry.CurrentUser.OpenSubKey(EntryPath);
        Assert.Equal("自动加载的定制插件", key.GetValue("DESCRIPTION"));
        // Both flags must be stored as DWORD values, not as strings, so their kinds are checked
        // too.
        Assert.Equal(2, key.GetValue("LOADCTRLS"));
        Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("LOADCTRLS"));
        Assert.Equal(1, key.GetValue("MANAGED"));
        Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("MANAGED"));
        Assert.Equal(pluginPath, key.GetValue("LOADER"));
    }

    [Fact]
    public void RegisterPlugin_BlankPath_ThrowsAndWritesNothing()
    {
        Assert.Throws<ArgumentNullException>(() => new PluginRegistrar().RegisterPlugin(Installation, " "));
        // No key may exist after the throw, so the path must be checked before anything is
        // written.
        Assert.Null(Registry.CurrentUser.OpenSubKey(EntryPath));
    }

    [Fact]
    public void StartCad_StartsAcadInItsInstallFolder()
    {
        // The acad.exe in the build output is expected to write its working folder to acad.log.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acad.exe"), Path.Combine(_installDir, "acad.exe"));
        var log = Path.Combine(_installDir, "acad.log");
        string Logged() => File.Exists(log) ? File.ReadAllText(log) : "";

        // The Services prefix is needed because CadLauncher here would name the namespace, not the
        // class.
        new Services.CadLauncher().StartCad(Installation);

        // The log may exist before its line is written, so the wait is for the line itself.
        var clock = Stopwatch.StartNew();
        // Polls every 100 ms and gives up after 30 seconds, so a program that never starts fails
        // the assertion below instead of hanging the test run.
        while (!Logged().Contains(_installDir) && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Thread.Sleep(100);
        }

        Assert.Contains(_installDir, Logged());
    }

    [Fact]
    public void StartCad_WithoutAcadExe_Throws()
    {
        // Nothing is copied into the fresh folder, so there is no acad.exe to start.
        Assert.Throws<InvalidOperationException>(() => new Services.CadLauncher().StartCad(Installation));
    }
}
