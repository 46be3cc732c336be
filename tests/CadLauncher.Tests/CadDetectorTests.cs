/*
 * Builds fake AutoCAD installs for CadDetector.FindInstallations and checks which ones it reports
 * and in what order. Seed writes a version key and a product key under the HKLM AutoCAD key, with
 * optional name and folder values. Folder makes a temporary folder that may hold an empty
 * acad.exe. Dispose removes the seeded Autodesk key and the temporary folders, so each test starts
 * with no AutoCAD key.
 */
using System;
using System.IO;
using System.Linq;
using CadLauncher.Services;
using Microsoft.Win32;
using Xunit;

namespace CadLauncher.Tests;

/// <summary>
/// The detection job as the window runs it on load and on Refresh. Mono keeps key names in lower
/// case, so they are seeded that way.
/// </summary>
public sealed class CadDetectorTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own random folder under the
    /// temp path.
    /// </summary>
    private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose()
    {
        // Passing false lets cleanup run after the empty-registry test, which never creates the
        // key.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Autodesk", false);
        Directory.Delete(_root, true);
    }

    [Fact]
    public void FindInstallations_ListsSupportedInstallsOnceNewestFirst()
    {
        var dir2015 = Folder("2015", withAcad: true);
        var dir2022 = Folder("2022", withAcad: true);
        var dir2024 = Folder("2024", withAcad: true);
        Seed("r20.0", "acad-e001:409", "AutoCAD 2015", installDir: dir2015);
        Seed("r24.3", "acad-7101:804", "AutoCAD 2024", acadLocation: dir2024);
        // InstallDir is expected to win over AcadLocation: this entry is reported with dir2022,
        // not dir2024.
        Seed("r23.1", "acad-6101:804", "AutoCAD 2022", installDir: dir2022, acadLocation: dir2024);
        Seed("r19.1", "acad-d001:409", "AutoCAD 2014", installDir: Folder("2014", withAcad: true));
        Seed("r25.0", "acad-8101:409", "AutoCAD 2025", installDir: Folder("2025", withAcad: true));
        // The folder has no acad.exe, so this entry must not appear.
        Seed("r24.0", "acad-5101:409", "AutoCAD 2021", installDir: Folder("gone", withAcad: false));
        // This entry has no ProductName and reuses dir2015, yet the result still lists 2015 only
        // once.
        Seed("r24.1", "acad-5001:409", null, installDir: dir2015);

        var found = new CadDetector().FindInstallations();

        Assert.Equal(new[] { "AutoCAD 2024", "AutoCAD 2022", "AutoCAD 2015" }, found.Select(i => i.DisplayName));
        Assert.Equal(new[] { dir2024, dir2022, dir2015 }, found.Select(i => i.InstallPath));
        // The identifier joins the version key and the product key with a bar.
        Assert.Equal("r24.3|acad-7101:804", found[0].Identifier);
    }

    [Fact]
    public void FindInstallations_WithoutAutoCadKey_IsEmpty()
    {
        Assert.Empty(new CadDetector().FindInstallations());
    }

    private string Folder(string name, bool withAcad)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
        if (withAcad)
        {
            // An empty file is enough, because the detector can only be checking that the file
            // exists.
            File.WriteAllText(Path.Combine(folder, "acad.exe"), "");
        }

        return folder;
    }

    private static void Seed(string version, string product, string productName, string installDir = null, string acadLocation = null)
    {
        using var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Autodesk\AutoCAD\{version}\{product}");
        if (productName != null) key.SetValue("ProductName", productName);
        if (installDir != null) key.SetValue("InstallDir", installDir);
        if (acadLocation != null) key.SetValue("AcadLocation", acadLocation);
    }
}
