/*
 * Reads device rows from one worksheet of an Excel stream and inserts them as devices into
 * PostgreSQL through ApplicationDbContext, optionally applying migrations first. Run loads the
 * whole workbook into a DataSet and then walks each row after the header, saving each row through
 * its own SaveChanges calls. Device types it has not seen before are created as it goes. Progress
 * goes to the injected bar, and when a row fails the dialog provider decides whether to go on.
 */
using System.Text;
using CENC.Data;
using Oblatia.CENC.Domain;
using Oblatia.CENC.Domain.Entities;
using Oblatia.CENC.Infrastructure.Time;
using ExcelDataReader;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;


namespace MigrationTools_Excel.App;

public class ImportProcess
{
    private readonly AppSettings _settings;
    private readonly IProgressBarWrapper _progressBarWrapper;
    private readonly IDialogProvider _dialogProvider;
    
    public ImportProcess(AppSettings settings, IProgressBarWrapper progressBarWrapper, IDialogProvider dialogProvider)
    {
        // Registers code-page encodings, which ExcelDataReader needs for legacy .xls files on .NET
        // Core; this is done before any reader is created.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _settings = settings;
        _progressBarWrapper = progressBarWrapper;
        _dialogProvider = dialogProvider;
    }
    
    public async Task Run(Stream file)
    {
        using (var reader = ExcelReaderFactory.CreateReader(file))
        {
            try
            {
                var clock = new DefaultClock();
                var optionsBuilder = new DbContextOptionsBuilder<ApplicationDbContext>();
                optionsBuilder.UseNpgsql(_settings.ConnectionStringCENCn);
                await using ApplicationDbContext dbContext = new(optionsBuilder.Options, clock);
                
                // Applies pending EF Core migrations, which also creates the database if it is
                // missing, before any row is read.
                if (_settings.CreateDbIfNotExist)
                {
                    try
                    {
                        await dbContext.Database.MigrateAsync();
                    }
                    catch (Exception e)
                    {
                        throw (e);
                    }
                }
                
                var result = reader.AsDataSet();
                var rows = result.Tables[_settings.SheetName].Rows;
                _progressBarWrapper.Minimum = 0;
                // Row 0 is treated as a header, so the bar runs from 0 to Count-1 and ends at the
                // index of the last data row.
                _progressBarWrapper.Maximum = rows.Count-1;
                for (int i = 1; i < rows.Count; i++)
                {
                    try
                    {
                        var row = rows[i];
                        // Numeric cells come back as double and are turned into text; any other
                        // non-string value makes the cast throw, which fails the row.
                        string deviceType = row[0] is double ? row[0].ToString() : (string)(row[0]);
                        string serialNumber = row[1] is double ? row[1].ToString() : (string)(row[1]);
                        string[] addressItems = row[4].ToString().Split('.');
                        byte[] addrArr = addressItems
                            .Select(x => byte.Parse(x))
                            .Reverse()
                            .ToArray(); 
                        uint systemAddress  = BitConverter.ToUInt32(addrArr);
                        // Column 5 is the optional direct access port; an empty cell gives null,
                        // and any other value must parse as 0–65535.
                        ushort? daPort = row[5] == null || string.IsNullOrEmpty(row[5].ToString())
                            ? null
                            : ushort.Parse(row[5].ToString());
                        var deviceTypeDb = await dbContext.DeviceTypes.FirstOrDefaultAsync(x => x.TypeName == deviceType);
                        if(deviceTypeDb == null)
                        {
                            deviceTypeDb = new DeviceType();
                            deviceTypeDb.TypeName = deviceType;
                            deviceTypeDb.DriverName = string.Empty;
                            // A new type gets the next ATID after the current maximum, or 1 when
                            // the table is empty; it is saved at once so that it has an ID for the
                            // device below.
                            deviceTypeDb.ATID =
                                dbContext.DeviceTypes.Any() ? dbContext.DeviceTypes.Max(x => x.ATID) + 1 : 1;
                            await dbContext.DeviceTypes.AddAsync(deviceTypeDb);
                            await dbContext.SaveChangesAsync();
                        }

                        var defaultGroup = await dbContext.Groups.OrderBy(x => x.ID).FirstOrDefaultAsync();
                        // The device ATID follows the same max-plus-one rule, and the device is
                        // linked to the lowest-ID group when one exists.
                        var deviceInDb = new Device()
                        {
                            DeviceTypeID = deviceTypeDb.ID,
                            ATID = dbContext.Devices.Any() ? dbContext.Devices.Max(x => x.ATID) + 1 : 1,
                            SystemAddress = systemAddress,
                            DirectAccessPort = daPort,
                            SerialNumber = serialNumber,
                            RegistrationDateTime = clock.Now,
                        };
                        if (defaultGroup != null)
                        {
                            deviceInDb.DeviceGroups = new List<DevicesGroups> { new DevicesGroups() { GroupID = defaultGroup.ID } };
                        }

                        // When enabled, an existing device with the same system address is deleted
                        // and saved before the new one is added; otherwise no check is made here.
                        if (_settings.RewriteDevicesIfSystemAddressInUse)
                        {
                            var device = await dbContext.Devices
                                .FirstOrDefaultAsync(x => x.SystemAddress == deviceInDb.SystemAddress);
                            if (device != null)
                            {
                                dbContext.Devices.Remove(device);
                                await dbContext.SaveChangesAsync();
                            }
                        }

                        await dbContext.Devices.AddAsync(deviceInDb);
                        await dbContext.SaveChangesAsync();
                    }
                    catch (Exception e)
                    {
                        // A failed row leaves the bar where it was and its unsaved changes are
                        // dropped, so later rows don't retry them; any answer but Yes stops the
                        // loop, while rows already saved stay saved.
                        dbContext.ChangeTracker.Clear();
                        if (await _dialogProvider.CreateDialog($"Exception while adding device!\n: {e}\nContiniue?", "Error!") != IDialogProvider.DialogResult.Yes)
                        {
                            break;
                        }
                        continue;
                    }
                    // Only reached for rows that were saved, so the bar shows the last successful
                    // row.
                    _progressBarWrapper.Value = i;
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Reached whether the loop finishes or is stopped from the dialog, so the bar is shown
            // full in both cases; an exception outside the row handler skips this.
            _progressBarWrapper.Minimum = 0;
            _progressBarWrapper.Maximum = 100;
            _progressBarWrapper.Value = 100;
        }
    }
}
