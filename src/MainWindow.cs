/*
 * Runs the launcher window. When MainWindow_OnLoaded or the refresh button fires, it detects
 * AutoCAD installations on a worker thread, fills the combo box and preselects the saved default.
 * On launch it writes the plugin's registry entry, starts the chosen AutoCAD and closes. The
 * detector, registrar and launcher are each called through Task.Run, and SetBusy disables the
 * controls meanwhile. The _isBusy flag is shared with the selection handler so that selection
 * changes made by code during loading leave the checkbox alone. The saved default id lives in user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CadLauncher.Services;

namespace CadLauncher
{
    public partial class MainWindow : Window
    {
        private readonly CadDetector _detector = new();
        private readonly PluginRegistrar _registrar = new();
        private readonly CadLauncher.Services.CadLauncher _cadLauncher = new();

        /// <summary>
        /// True while detection or launch is running; CadCombo_OnSelectionChanged reads it to
        /// ignore selection changes made by code.
        /// </summary>
        private bool _isBusy;
        private IReadOnlyList<CadInstallation> _installations = Array.Empty<CadInstallation>();

        public MainWindow()
        {
            InitializeComponent();
            // CadCombo only exists after InitializeComponent, so the handler can't be attached
            // earlier.
            CadCombo.SelectionChanged += CadCombo_OnSelectionChanged;
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            await LoadCadInstallationsAsync();
        }

        private async Task LoadCadInstallationsAsync()
        {
            SetBusy(true, "正在检测已安装的 AutoCAD...");

            try
            {
                // The registry scan and file checks run off the UI thread. The await resumes on
                // the UI thread, so the combo box can be set directly afterwards.
                _installations = await Task.Run(() => _detector.FindInstallations());

                CadCombo.ItemsSource = _installations;

                // With nothing found the combo stays empty and the method returns early; finally
                // still clears the busy state.
                if (_installations.Count == 0)
                {
                    UpdateStatus("未找到 AutoCAD 2015-2024 安装。");
                    return;
                }

                // A saved id that matches no detected entry sets no selection and unticks the
                // checkbox, so Launch will ask the user to pick one.
                var defaultId = Properties.Settings.Default.DefaultCadId;
                if (!string.IsNullOrWhiteSpace(defaultId))
                {
                    var defaultItem = _installations.FirstOrDefault(i => i.Identifier == defaultId);
                    if (defaultItem != null)
                    {
                        CadCombo.SelectedItem = defaultItem;
                        DefaultCheckBox.IsChecked = true;
                    }
                    else
                    {
                        DefaultCheckBox.IsChecked = false;
                    }
                }
                else
                {
                    // Without a saved default the first entry is preselected, which is the newest
                    // year after CadDetector's sort.
                    CadCombo.SelectedIndex = 0;
                    DefaultCheckBox.IsChecked = false;
                }

                UpdateStatus($"检测到 {_installations.Count} 个 AutoCAD 安装。");
            }
            catch (Exception ex)
            {
                UpdateStatus("检测失败：" + ex.Message);
                MessageBox.Show(this, ex.Message, "检测失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async void LaunchButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (CadCombo.SelectedItem is not CadInstallation installation)
            {
                MessageBox.Show(this, "请先选择一个 AutoCAD 版本。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The plugin must sit under Resources\Plugin beside the executable; this check fails
            // before anything is written to the registry.
            var pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Plugin", "YourPlugin.dll");
            if (!File.Exists(pluginPath))
            {
                MessageBox.Show(this, "未找到插件：" + pluginPath, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SetBusy(true, "正在写入注册表...");

            try
            {
                // Registration finishes before StartCad, so the registry entry already exists when
                // the AutoCAD process starts.
                await Task.Run(() => _registrar.RegisterPlugin(installation, pluginPath));
                UpdateStatus("注册表写入完成，正在启动 AutoCAD...");

                await Task.Run(() => _cadLauncher.StartCad(installation));

                // The default is saved only if both steps did not throw. An unticked box leaves
                // any earlier saved default untouched.
                if (DefaultCheckBox.IsChecked == true)
                {
                    Properties.Settings.Default.DefaultCadId = installation.Identifier;
                    Properties.Settings.Default.Save();
                }

                UpdateStatus("AutoCAD 已启动，启动器即将退出。");
                Close();
            }
            catch (Exception ex)
            {
                // A failure in either step lands here and the window stays open, so the user can
                // retry.
                UpdateStatus("操作失败：" + ex.Message);
                MessageBox.Show(this, ex.Message, "启动失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            await LoadCadInstallationsAsync();
        }

        private void ExitButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CadCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // LoadCadInstallationsAsync sets the checkbox itself after changing the selection, so
            // changes made while busy are skipped.
            if (_isBusy)
            {
                return;
            }

            if (CadCombo.SelectedItem is CadInstallation i)
            {
                // Ticks the box only when the picked entry is the saved default; e.g. if "V|P" is
                // saved, picking the entry whose Identifier is "V|P" ticks it.
                DefaultCheckBox.IsChecked = i.Identifier == Properties.Settings.Default.DefaultCadId;
            }
            else
            {
                DefaultCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Switches every input control together, leaving the exit button enabled. A null or blank
        /// message keeps the current status text, which is how SetBusy(false) leaves the last
        /// result visible.
        /// </summary>
        private void SetBusy(bool isBusy, string? statusMessage = null)
        {
            _isBusy = isBusy;
            LaunchButton.IsEnabled = !isBusy;
            RefreshButton.IsEnabled = !isBusy;
            CadCombo.IsEnabled = !isBusy;
            DefaultCheckBox.IsEnabled = !isBusy;
            BusyProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;

            if (!string.IsNullOrWhiteSpace(statusMessage))
            {
                UpdateStatus(statusMessage);
            }
        }

        private void UpdateStatus(string message)
        {
            StatusTextBlock.Text = message;
        }
    }
}
