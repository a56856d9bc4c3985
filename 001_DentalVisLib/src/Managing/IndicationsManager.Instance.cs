namespace Dental.VisLib.Managing;

public partial class IndicationsManager
{
  /// <summary>
  /// The one instance; the indications XML is loaded into it once at start.
  /// </summary>
  public static IndicationsManager Instance { get; } = new();
}
