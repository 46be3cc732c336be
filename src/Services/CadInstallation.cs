/*
 * Immutable record of one detected AutoCAD product, with derived values for its selection key and
 * executable path.
 */
using System.IO;

namespace CadLauncher.Services;

public sealed class CadInstallation
{
    public CadInstallation(string displayName, string registryVersionKey, string productKey, string installPath)
    {
        DisplayName = displayName;
        RegistryVersionKey = registryVersionKey;
        ProductKey = productKey;
        InstallPath = installPath;
    }

    public string DisplayName { get; }

    public string RegistryVersionKey { get; }

    public string ProductKey { get; }

    public string InstallPath { get; }

    /// <summary>
    /// Joins the two subkey names; e.g. "V" and "P" give "V|P". This is the value saved as the
    /// default.
    /// </summary>
    public string Identifier => $"{RegistryVersionKey}|{ProductKey}";

    public string AcadExecutablePath => Path.Combine(InstallPath, "acad.exe");
}
