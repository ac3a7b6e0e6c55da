/*
 * Holds the form state behind the main view: the user picks a workbook, edits the sheet name and
 * two options, then starts the import. RunExport copies the form into the shared AppSettings,
 * opens the file and runs ImportProcess with this object as its progress bar and a DialogProvider
 * over the same window. IsInputRequired is false during a run and turns true again whether it ends
 * or fails; any exception is shown in an error dialog.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using MigrationTools_Excel.App;
using MigrationTools_Excel.CrossplatformUI.Views;
using static MigrationTools_Excel.App.IDialogProvider;

namespace MigrationTools_Excel.CrossplatformUI.ViewModels;

/// <summary>
/// Stands behind MainView's bindings; it is also the progress bar that ImportProcess moves.
/// </summary>
public class MainViewModel(AppSettings settings, Window window) : INotifyPropertyChanged, IProgressBarWrapper
{
    private readonly DialogProvider _dialogProvider = new(window);

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsInputRequired { get; set { field = value; OnPropertyChanged(); } } = true;
    public string FilePath { get; set { field = value; OnPropertyChanged(); } }
    public string SheetName { get; set; } = settings.SheetName;
    public bool InitializeDatabase { get; set; }
    public bool RewriteDevices { get; set; }
    public int ProgressMax { get; set { field = value; OnPropertyChanged(); } } = 100;
    public int ProgressVal { get; set { field = value; OnPropertyChanged(); } }

    /// <summary>
    /// Maximum and Value forward to ProgressMax and ProgressVal, so writes made through the
    /// progress interface raise change notifications; Minimum raises none.
    /// </summary>
    public int Minimum { get; set; }
    public int Maximum { get => ProgressMax; set => ProgressMax = value; }
    public int Value { get => ProgressVal; set => ProgressVal = value; }

    public async Task SetFilePath()
    {
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open file",
            FileTypeFilter = [new FilePickerFileType("Excel workbooks") { Patterns = ["*.xlsx", "*.xls"] }],
        });
        // A cancelled picker returns no files and leaves FilePath unchanged.
        if (files.Count > 0)
            FilePath = files[0].TryGetLocalPath();
    }

    public async Task RunExport()
    {
        IsInputRequired = false;
        try
        {
            // The form values overwrite fields of the settings object that every run shares.
            settings.ExcelFilePath = FilePath;
            settings.SheetName = SheetName;
            settings.CreateDbIfNotExist = InitializeDatabase;
            settings.RewriteDevicesIfSystemAddressInUse = RewriteDevices;
            await using var file = File.OpenRead(settings.ExcelFilePath);
            await new ImportProcess(settings, this, _dialogProvider).Run(file);
        }
        catch (Exception e)
        {
            await _dialogProvider.Show(e.Message, "Error!", DialogResult.OK);
        }
        finally
        {
            IsInputRequired = true;
        }
    }

    private void OnPropertyChanged([CallerMemberName] string name = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
