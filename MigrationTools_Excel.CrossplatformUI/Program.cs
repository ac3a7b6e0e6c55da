/*
 * Starts App with platform detection, the Inter font and a classic desktop lifetime.
 */
using Avalonia;

namespace MigrationTools_Excel.CrossplatformUI;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().StartWithClassicDesktopLifetime(args);
}
