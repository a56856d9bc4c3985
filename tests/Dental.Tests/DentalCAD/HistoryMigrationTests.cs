using System;
using System.IO;
using System.Threading.Tasks;
using Dental.CAD.History.Migration;
using Dental.CAD.Messages;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Newtonsoft.Json;
using Xunit;

namespace Dental.Tests.DentalCAD;

/// <summary>
/// Whether a saved history can be migrated: a history in the first format, a bare list of history
/// entries, is taken up. (Migrate itself names its files through the app's string resources, and a
/// file in another format is logged; both need WinUI, so they do not run here.)
/// </summary>
public class HistoryMigrationTests
{
    [Fact]
    public async Task ABareFirstFormatListCanBeMigrated()
    {
        var dir = Directory.CreateDirectory("hist-" + Guid.NewGuid().ToString("N")).Name;
        var folder = await LTSFolder.GetFolderFromPathAsync(dir);
        HistoryObject[] items = [new() { Title = "step", isStep = true }, new() { Title = "cut", FileIndex = 2 }];
        File.WriteAllText(Path.Combine(dir, "v0.undo"), JsonConvert.SerializeObject(items));

        Assert.True(await HistoryMigrator.CanMigrateHistory(folder, "v0.undo"));
        // A missing file has nothing to migrate.
        Assert.False(await HistoryMigrator.CanMigrateHistory(folder, "missing.undo"));
        Directory.Delete(dir, true);
    }

    /// <summary>A tool state in the old JSON format with a null value: the other keys are still converted.</summary>
    [Fact]
    public void AnOldFormatToolStateWithANullValueIsConverted()
    {
        var msg = new RestoreToolStateMessage(Dental.Utils.Core.ETools.Null, "{\"thickness\":null,\"backupindex\":\"3\"}", null, false, null, false);

        Assert.True(msg.OldHistoryFormat);
        Assert.Equal("3", msg.OptionalData["backupindex"]);
    }
}
