/*
 * Builds a modal dialog in code over the owner window: a wrapped, scrollable message with a row of
 * buttons below it, one per answer passed in. The returned task completes with the answer of the
 * clicked button. CreateDialog asks a Yes/No question through the same path.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MigrationTools_Excel.App;
using static MigrationTools_Excel.App.IDialogProvider;

namespace MigrationTools_Excel.CrossplatformUI.Views;

/// <summary>
/// A modal window over the main window with the message, the title and a button for each answer.
/// </summary>
public class DialogProvider(Window owner) : IDialogProvider
{
    public Task<DialogResult> CreateDialog(string message, string title) =>
        Show(message, title, DialogResult.Yes, DialogResult.No);

    public Task<DialogResult> Show(string message, string title, params DialogResult[] answers)
    {
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new(0, 16, 0, 0) };
        // Added as the first child and docked to the bottom, the buttons keep their row while the
        // last child, the scroll viewer, fills the remaining space.
        DockPanel.SetDock(buttons, Dock.Bottom);
        var dialog = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxWidth = 700,
            MaxHeight = 500,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new DockPanel
            {
                Margin = new(16),
                Children = { buttons, new ScrollViewer { Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap } } },
            },
        };
        foreach (var answer in answers)
        {
            var button = new Button { Content = answer.ToString() };
            // Each lambda captures its own iteration's answer, so every button closes the dialog
            // with its own value.
            button.Click += (_, _) => dialog.Close(answer);
            buttons.Children.Add(button);
        }
        // Closing the window any other way completes the task with the default DialogResult.
        return dialog.ShowDialog<DialogResult>(owner);
    }
}
