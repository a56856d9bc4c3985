namespace Dental.VisLib.Managing;

public partial class InputSlotsManager
{
  public static InputSlotsManager Instance => Nested.SingletonInstance;

  /// <summary>
  /// The static constructor keeps the instance from being made before its first use.
  /// </summary>
  private class Nested
  {
    static Nested() { }

    internal static readonly InputSlotsManager SingletonInstance = new();
  }
}
