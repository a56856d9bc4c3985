namespace Dental.VisLib.Managing;

public partial class InputSlotsManager
{
  /// <summary>
  /// The one instance; the input slots XML is loaded into it once at start.
  /// </summary>
  public static InputSlotsManager Instance { get; } = new();
}
