/*
 * Stores the startup command-line arguments so MainWindow can add them as files once its window
 * has loaded.
 */
using System.Windows;

namespace BatchLock;

public partial class App : Application
{
    public string[] StartupFiles { get; private set; } = System.Array.Empty<string>();

    protected override void OnStartup(StartupEventArgs e)
    {
        // Files passed on the command line.
        StartupFiles = e.Args;
        base.OnStartup(e);
    }
}
