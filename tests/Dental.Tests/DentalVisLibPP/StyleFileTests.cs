using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The shipped style file (007_Dental's VisualInteractiveStyles.xml), read as
/// StyleManager.LoadStyleAsync reads it and looked up as StyleManager picks an entry: by name,
/// ignoring case, red when there is none.
/// </summary>
public class StyleFileTests
{
    [Fact]
    public async Task ShippedFileGivesTheNamesTheCodeAsksFor()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "007_Dental")))
            dir = Path.GetDirectoryName(dir)!;
        // Relative: the storage layer turns rooted paths the Windows way.
        var path = Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.Combine(dir, "007_Dental", "src", "AppResources", "VisualInteractiveStyles.xml"));
        var file = await LTSFile.GetFileFromPathAsync(path);
        var styles = await file.DeserializeXMLData<XMLStyles>();

        var red = Colors.Red.ToColor();
        var selection = styles.ListOfColors?.FirstOrDefault(c => c.Name.Equals("System:Selection", StringComparison.OrdinalIgnoreCase))?.Color ?? red;
        Assert.NotEqual(red, selection);

        var tooth = styles.ListOfStyles?.FirstOrDefault(s => s.ID.Equals("Tooth:Default", StringComparison.OrdinalIgnoreCase));
        Assert.NotEqual(red, tooth?.Diffuse?.Color ?? red);
    }
}
