// Plain stand-in for the WPF-UI control library (not served here): only the members that App.xaml,
// MainWindow.xaml and MainWindow use. The controls are plain WPF ones and theme calls change nothing.
using System.Windows;
using System.Windows.Markup;
using Wpf.Ui.Appearance;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls;

public enum ControlAppearance { Primary, Secondary }

public enum WindowBackdropType { None, Mica }

public class FluentWindow : Window { }

public class Button : System.Windows.Controls.Button
{
    public ControlAppearance Appearance { get; set; } = ControlAppearance.Secondary;
}

/// <summary>WPF's own PasswordBox is sealed, so this one wraps it.</summary>
public class PasswordBox : System.Windows.Controls.ContentControl
{
    private readonly System.Windows.Controls.PasswordBox _box = new();

    public PasswordBox() => Content = _box;

    // Focus() on the wrapper goes on to the box inside.
    protected override void OnGotFocus(RoutedEventArgs e) => _box.Focus();

    public string Password
    {
        get => _box.Password;
        set => _box.Password = value;
    }
}

public class ThemesDictionary : ResourceDictionary
{
    public ApplicationTheme Theme { get; set; }
}

public class ControlsDictionary : ResourceDictionary { }
