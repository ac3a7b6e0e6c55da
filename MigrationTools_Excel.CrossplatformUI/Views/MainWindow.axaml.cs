/*
 * Avalonia top-level window whose constructor builds its content from the paired markup.
 */
using Avalonia.Controls;

namespace MigrationTools_Excel.CrossplatformUI.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
