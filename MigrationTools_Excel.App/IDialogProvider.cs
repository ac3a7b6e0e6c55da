/*
 * Abstracts a question dialog, which the import uses to ask whether to continue after a row fails.
 */
namespace MigrationTools_Excel.App;

public interface IDialogProvider
{
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        TryAgain=10,
        Continue
    }
    
    Task<DialogResult> CreateDialog(string message, string title);
}
