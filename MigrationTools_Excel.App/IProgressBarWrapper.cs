/*
 * Abstracts a progress bar's range and position for the import to update.
 */
namespace MigrationTools_Excel.App;

public interface IProgressBarWrapper
{
    public int Minimum { get; set; }
    public int Maximum { get; set; }
    public int Value { get; set; }
}
