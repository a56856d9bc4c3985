namespace Dental.Utils
{
	/// <summary>
	/// Ids of texts that the code looks up by name; each returns its text.
	/// </summary>
	public static partial class Resources
	{
		public static string Message_BridgeFailure_Interior => GetString(nameof(Message_BridgeFailure_Interior));
		public static string Message_BridgeFailure_OppositeSides => GetString(nameof(Message_BridgeFailure_OppositeSides));
		public static string Message_BridgeFailure_TooSharp => GetString(nameof(Message_BridgeFailure_TooSharp));
		public static string Message_BridgeFailure_TwoBoundaries => GetString(nameof(Message_BridgeFailure_TwoBoundaries));
	}
}
