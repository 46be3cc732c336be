/*
 * Writes an Applications entry named ManagedResourcePlugin under the installation's version and
 * product key in HKEY_CURRENT_USER, with LOADER pointing at the plugin DLL. CreateSubKey opens an
 * existing key, so a repeat run overwrites the same values.
 */
using System;
using Microsoft.Win32;

namespace CadLauncher.Services;

public sealed class PluginRegistrar
{
    public const string PluginName = "ManagedResourcePlugin";

    public void RegisterPlugin(CadInstallation installation, string pluginPath)
    {
        if (installation == null)
        {
            throw new ArgumentNullException(nameof(installation));
        }

        if (string.IsNullOrWhiteSpace(pluginPath))
        {
            throw new ArgumentNullException(nameof(pluginPath));
        }

        var subKeyPath = $@"Software\Autodesk\AutoCAD\{installation.RegistryVersionKey}\{installation.ProductKey}\Applications\{PluginName}";

        // The per-user hive is used for this write.
        using var key = Registry.CurrentUser.CreateSubKey(subKeyPath);
        if (key == null)
        {
            throw new InvalidOperationException("无法创建插件注册表键。");
        }

        key.SetValue("DESCRIPTION", "自动加载的定制插件");
        key.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
        key.SetValue("MANAGED", 1, RegistryValueKind.DWord);
        key.SetValue("LOADER", pluginPath);
    }
}
