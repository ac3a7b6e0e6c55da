/*
 * Integration tests that run ImportProcess on devices.xlsx against a real PostgreSQL database and
 * read back the stored devices. Progress records each write to Value, and Dialog counts the
 * questions it gets and gives a fixed answer, No by default. NewDatabase drops any database left
 * under the same name and sets CreateDbIfNotExist, so the first Run must create the database.
 * Devices renders each device as its serial number, ATID, type, hexadecimal system address, port
 * and lowest group ID.
 */
using CENC.Data;
using Microsoft.EntityFrameworkCore;
using MigrationTools_Excel.App;
using Oblatia.CENC.Domain.Entities;
using Oblatia.CENC.Infrastructure.Time;
using Xunit;
using static MigrationTools_Excel.App.IDialogProvider;

namespace MigrationTools_Excel.Tests;

public class ImportProcessTests
{
    class Progress : IProgressBarWrapper
    {
        public readonly List<string> Steps = new();
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        /// <summary>
        /// Reads always return 0. Each write is recorded together with the Maximum in effect at
        /// that moment.
        /// </summary>
        public int Value { get => 0; set => Steps.Add($"{value}/{Maximum}"); }
    }

    class Dialog(DialogResult answer) : IDialogProvider
    {
        public int Calls;

        public Task<DialogResult> CreateDialog(string message, string title)
        {
            Calls++;
            return Task.FromResult(answer);
        }
    }

    // Each test gets its own new database on the PostgreSQL that README.md starts.
    static async Task<AppSettings> NewDatabase(string name)
    {
        // When CENC_TEST_CONNECTION is set, it replaces the local default server.
        var server = Environment.GetEnvironmentVariable("CENC_TEST_CONNECTION") ?? "Host=localhost;Username=postgres;Password=postgres";
        var settings = new AppSettings { ConnectionStringCENCn = $"{server};Database=migration_tools_{name}", CreateDbIfNotExist = true };
        await using var db = Open(settings);
        await db.Database.EnsureDeletedAsync();
        return settings;
    }

    static ApplicationDbContext Open(AppSettings settings) =>
        new(new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(settings.ConnectionStringCENCn).Options, new DefaultClock());

    static async Task Run(AppSettings settings, IProgressBarWrapper progress = null, IDialogProvider dialog = null)
    {
        await using var file = File.OpenRead("devices.xlsx");
        await new ImportProcess(settings, progress ?? new Progress(), dialog ?? new Dialog(DialogResult.No)).Run(file);
    }

    static async Task<string[]> Devices(AppSettings settings)
    {
        await using var db = Open(settings);
        return await db.Devices.OrderBy(x => x.ATID).Select(d =>
            $"{d.SerialNumber} {d.ATID} {d.DeviceTypeID} {d.SystemAddress:X8} {d.DirectAccessPort} {d.DeviceGroups.Min(g => g.GroupID)}").ToArrayAsync();
    }

    [Fact]
    public async Task ImportsEachRowIntoNewDatabase()
    {
        var settings = await NewDatabase("import");
        var progress = new Progress();
        var start = DateTime.UtcNow;
        await Run(settings, progress);

        // Empty fields leave double or trailing spaces: SN1 has no port, and no device is in a
        // group yet.
        Assert.Equal(["SN1 1 1 0A000001  ", "SN2 2 1 0A000002 502 ", "SN3 3 2 0A000003 503 "], await Devices(settings));
        await using var db = Open(settings);
        Assert.Equal(["1 TypeA", "2 TypeB"], db.DeviceTypes.OrderBy(x => x.ID).Select(x => $"{x.ATID} {x.TypeName}"));
        Assert.All(db.Devices, d => Assert.InRange(d.RegistrationDateTime, start, DateTime.UtcNow));
        // One step for each of the three rows, then a final 100/100.
        Assert.Equal(["1/3", "2/3", "3/3", "100/100"], progress.Steps);
    }

    [Fact]
    public async Task RewriteReplacesDeviceWithSameAddressInLowestGroup()
    {
        var settings = await NewDatabase("rewrite");
        await Run(settings);
        await using (var db = Open(settings))
        {
            // Group 3 is inserted after group 7, so the expected group 3 in the devices below is
            // the lowest ID, not the first inserted.
            db.Groups.AddRange(new Group { ID = 7 }, new Group { ID = 3 });
            await db.SaveChangesAsync();
        }

        settings.RewriteDevicesIfSystemAddressInUse = true;
        await Run(settings);
        // With rewrite on, every device whose address is already in use is replaced under new
        // ATIDs 4 to 6 in group 3. With rewrite off, a third run adds three more devices instead
        // of replacing them.
        Assert.Equal(["SN1 4 1 0A000001  3", "SN2 5 1 0A000002 502 3", "SN3 6 2 0A000003 503 3"], await Devices(settings));

        settings.RewriteDevicesIfSystemAddressInUse = false;
        await Run(settings);
        Assert.Equal(6, (await Devices(settings)).Length);
    }

    [Theory]
    [InlineData(DialogResult.Yes, new[] { "SN4", "6" })]
    [InlineData(DialogResult.No, new[] { "SN4" })]
    public async Task BadRowAsksWhetherToGoOn(DialogResult answer, string[] saved)
    {
        // The answer is part of the database name, so the two cases never share a database.
        var settings = await NewDatabase("bad_row_" + answer);
        settings.SheetName = "BadRows";
        var dialog = new Dialog(answer);
        await Run(settings, dialog: dialog);

        Assert.Equal(1, dialog.Calls);
        Assert.Equal(saved, (await Devices(settings)).Select(x => x.Split(' ')[0]));
    }

    [Fact]
    public async Task FailedSaveLeavesLaterRowsToSave()
    {
        var settings = await NewDatabase("failed_save");
        settings.SheetName = "BadRows";
        await Run(settings);
        // The first run answered No and saved only SN4. The unique serial index makes saving SN4
        // again fail, and the two expected questions and the newly saved 6 show the import going
        // on after a failed save.
        await using (var db = Open(settings))
            await db.Database.ExecuteSqlRawAsync("""CREATE UNIQUE INDEX ON "Devices" ("SerialNumber")""");
        var dialog = new Dialog(DialogResult.Yes);
        await Run(settings, dialog: dialog);

        Assert.Equal(2, dialog.Calls);
        Assert.Equal(["SN4", "6"], (await Devices(settings)).Select(x => x.Split(' ')[0]));
    }
}
