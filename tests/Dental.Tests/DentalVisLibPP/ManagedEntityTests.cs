using Dental.VisLibPP.Managing;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// How a managed entity's data source is matched against a path.
/// </summary>
public class ManagedEntityTests
{
    [Fact]
    public void PathOutsideTheLibraryFoldersIsMatchedWhole()
    {
        Assert.True(ManagedEntity.IsEntityOf(@"C:\Data\Articulators\Standard\config.xml", @"Standard\config.xml"));
    }
}
