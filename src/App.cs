/*
 * Starts the WPF application, making MainWindow.xaml the startup window before Run begins the
 * message loop.
 */
using System;
using System.Windows;

namespace CadLauncher;

public class App : Application
{
    [STAThread]
    public static void Main()
    {
        var application = new App();
        application.InitializeComponent();
        application.Run();
    }
    
    public void InitializeComponent()
    {
        StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
    }
}
