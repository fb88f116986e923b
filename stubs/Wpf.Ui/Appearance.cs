// Plain stand-in for the WPF-UI theme calls that MainWindow makes: they change nothing.
using System.Windows;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme { Unknown, Dark, Light, HighContrast }

public static class ApplicationThemeManager
{
    public static void ApplySystemTheme() { }
}

public static class SystemThemeWatcher
{
    public static void Watch(Window window, WindowBackdropType backdrop, bool updateAccents) { }
}
