/*
 * Holds the single shared InputSlotsManager that callers reach through Instance.
 */
namespace Dental.VisLib.Managing;

public partial class InputSlotsManager
{
  /// <summary>
  /// Created once with the type and never replaced, since the property is get-only.
  /// </summary>
  public static InputSlotsManager Instance { get; } = new();
}
