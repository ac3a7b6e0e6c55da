/*
 * Starts the desktop application. It loads the XAML markup and reads the settings JSON from the
 * program's directory. It then creates the main window and sets a MainViewModel built from those
 * settings and that window as the window's data context.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using MigrationTools_Excel.App;
using MigrationTools_Excel.CrossplatformUI.ViewModels;
using MigrationTools_Excel.CrossplatformUI.Views;

namespace MigrationTools_Excel.CrossplatformUI;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The settings file ships beside the program.
            var settings = JsonSerializer.Deserialize<AppSettings>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            var window = new MainWindow();
            // The view model receives the window itself so it can open file pickers and modal
            // dialogs over it.
            window.DataContext = new MainViewModel(settings, window);
            desktop.MainWindow = window;
        }
        base.OnFrameworkInitializationCompleted();
    }
}
