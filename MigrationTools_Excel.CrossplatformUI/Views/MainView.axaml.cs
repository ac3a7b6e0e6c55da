/*
 * Avalonia user control whose constructor builds its content from the paired markup.
 */
using Avalonia.Controls;

namespace MigrationTools_Excel.CrossplatformUI.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }
}
