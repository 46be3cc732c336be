/*
 * Finds AutoCAD 2015–2024 installations by walking HKLM\SOFTWARE\Autodesk\AutoCAD in the 64-bit
 * and then the 32-bit registry view, reading each version/product subkey's product name and
 * install folder. Results go into a case-insensitive dictionary keyed by Identifier. An
 * installation seen in both views is kept once, and the 32-bit entry replaces the 64-bit one. The
 * returned list keeps only entries whose acad.exe exists, ordered newest year first and then by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace CadLauncher.Services;

public sealed class CadDetector
{
    /// <summary>
    /// Matches the first "20" followed by two digits; e.g. "AutoCAD 2020 - English" gives 2020.
    /// </summary>
    private static readonly Regex YearRegex = new Regex("20\\d{2}", RegexOptions.Compiled);

    public IReadOnlyList<CadInstallation> FindInstallations()
    {
        var installations = new Dictionary<string, CadInstallation>(StringComparer.OrdinalIgnoreCase);

        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            ScanRegistry(view, installations);
        }

        return installations.Values
            .Where(i => File.Exists(i.AcadExecutablePath))
            .OrderByDescending(i => ExtractYear(i.DisplayName))
            .ThenBy(i => i.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static void ScanRegistry(RegistryView view, IDictionary<string, CadInstallation> results)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        // A view without this key just contributes nothing.
        using var autoCadKey = baseKey.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD");
        if (autoCadKey == null)
        {
            return;
        }

        foreach (var versionKeyName in autoCadKey.GetSubKeyNames())
        {
            using var versionKey = autoCadKey.OpenSubKey(versionKeyName);
            if (versionKey == null)
            {
                continue;
            }

            foreach (var productKeyName in versionKey.GetSubKeyNames())
            {
                using var productKey = versionKey.OpenSubKey(productKeyName);
                if (productKey == null)
                {
                    continue;
                }

                var displayName = productKey.GetValue("ProductName") as string;
                // AcadLocation is used only when InstallDir is absent or not a string. An empty
                // InstallDir doesn't fall back, and the whitespace check below then skips the
                // product.
                var installPath = productKey.GetValue("InstallDir") as string ?? productKey.GetValue("AcadLocation") as string;

                if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installPath))
                {
                    continue;
                }

                // Names without a year give 0 and are dropped along with years outside the range.
                var year = ExtractYear(displayName);
                if (year < 2015 || year > 2024)
                {
                    continue;
                }

                // Trimming keeps stray spaces out of the display name and the acad.exe path.
                var installation = new CadInstallation(displayName.Trim(), versionKeyName, productKeyName, installPath.Trim());
                results[installation.Identifier] = installation;
            }
        }
    }

    /// <summary>
    /// Returns 0 for blank text or no match, so such names would sort last.
    /// </summary>
    private static int ExtractYear(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        var match = YearRegex.Match(text);
        return match.Success && int.TryParse(match.Value, out var year) ? year : 0;
    }
}
