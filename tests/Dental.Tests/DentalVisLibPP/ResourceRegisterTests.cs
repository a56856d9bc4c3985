/*
 * Drives the asynchronous resource register through a small subclass whose load only counts calls
 * and registers a string item. It checks three things: loading by file name happens once and
 * ignores case, deleted ids are reused, and an item that reports itself invalid is reloaded.
 */
using System.Threading.Tasks;
using Dental.VisLibPP.FileFormats;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The register the geometry, material and texture managers keep their resources in.
/// </summary>
public class ResourceRegisterTests
{
    /// <summary>
    /// Loads counts calls to LoadAsyncNoLock. Setting Outdated makes every item invalid, which
    /// sends GetUpdatedAsync back to the loader.
    /// </summary>
    private sealed class TextRegister() : AsyncResourceRegister<RegisterItem<string>, string>(3)
    {
        public int Loads;
        public bool Outdated;

        protected override Task<bool> LoadAsyncNoLock(string fileName)
        {
            Loads++;
            RegisterNoLock(new RegisterItem<string> { Data = "contents of " + fileName, FileName = fileName });
            return Task.FromResult(true);
        }

        protected override bool IsValidNoLock(RegisterItem<string> resource) => !Outdated;
    }

    [Fact]
    public async Task FileIsLoadedOnceAndFoundByNameInAnyCase()
    {
        var register = new TextRegister();
        var ids = await register.LoadOnceAndGetAsync("Crown.STL");
        // This name differs only in case, so the register returns the same ids without loading
        // again.
        var again = await register.LoadOnceAndGetAsync("crown.stl");

        Assert.Equal(1, register.Loads);
        Assert.Equal(ids, again);
        Assert.Equal("contents of Crown.STL", await register.GetValueAsync(ids[0]));
    }

    [Fact]
    public async Task DeletedIdIsReusedAndResourcesAreIndexedById()
    {
        var register = new TextRegister();
        var a = await register.RegisterAsync("a");
        var b = await register.RegisterAsync("b");
        // Deleting a returns 0 here, and the freed id is handed to c.
        Assert.Equal(0u, await register.DeleteAsync(a));
        var c = await register.RegisterAsync("c");

        Assert.Equal(a, c);
        Assert.False(await register.HasAsync(3));
        // Slot 0 stays null, so a got id 1 and b got id 2, and c now holds id 1.
        Assert.Equal(new[] { null, "c", "b" }, await register.GetResourcesAsync());
    }

    [Fact]
    public async Task OutdatedFileIsReloadedUnderItsIdAndTheReloadIsReturned()
    {
        var register = new TextRegister();
        var ids = await register.LoadOnceAndGetAsync("Crown.STL");
        register.Outdated = true;

        var updated = await register.GetUpdatedAsync(ids[0]);

        Assert.Equal(2, register.Loads);
        Assert.Equal(ids[0], updated.Id);
        Assert.Same(await register.GetItemAsync(ids[0]), updated);
    }
}
