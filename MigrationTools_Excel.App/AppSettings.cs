/*
 * Holds the import's settings: a workbook path, the PostgreSQL connection string, whether to apply
 * migrations first, and whether to replace devices that share a system address.
 */
namespace MigrationTools_Excel.App;

public class AppSettings
{
    public string ExcelFilePath { get; set; }
    public string ConnectionStringCENCn { get; set; }
    public bool CreateDbIfNotExist { get; set; }
    public bool RewriteDevicesIfSystemAddressInUse { get; set; }
    /// <summary>
    /// The worksheet that is read.
    /// </summary>
    public string SheetName { get; set; } = "Devices";
}
