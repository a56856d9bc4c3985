namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
	/// <summary>
	/// After the presets are reloaded, supports whose preset no longer exists are pointed back at
	/// the preset they were remapped from.
	/// </summary>
	public Task FixMissingPresetsAsync() => RemapPresetsAsync();
}
