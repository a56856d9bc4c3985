/*
 * Every property passes nameof of itself to GetString, so the key it looks up is exactly its own
 * identifier, and renaming a property changes its key. Nothing is cached here: each read of a
 * property calls GetString again.
 */
namespace Dental.Utils
{
	/// <summary>
	/// Ids of texts that the code looks up by name; each returns its text.
	/// </summary>
	public static partial class Resources
	{
		/// <summary>
		/// nameof(Message_BridgeFailure_Interior) is the string "Message_BridgeFailure_Interior",
		/// so a text must exist under that exact key for this property to find it.
		/// </summary>
		public static string Message_BridgeFailure_Interior => GetString(nameof(Message_BridgeFailure_Interior));
		public static string Message_BridgeFailure_OppositeSides => GetString(nameof(Message_BridgeFailure_OppositeSides));
		public static string Message_BridgeFailure_TooSharp => GetString(nameof(Message_BridgeFailure_TooSharp));
		public static string Message_BridgeFailure_TwoBoundaries => GetString(nameof(Message_BridgeFailure_TwoBoundaries));
		public static string HistoryItem_ApplyGingivaTemplate => GetString(nameof(HistoryItem_ApplyGingivaTemplate));
		public static string HistoryItem_Morph_Add => GetString(nameof(HistoryItem_Morph_Add));
		public static string HistoryItem_Morph_Flatten => GetString(nameof(HistoryItem_Morph_Flatten));
		public static string HistoryItem_Morph_Remove => GetString(nameof(HistoryItem_Morph_Remove));
		public static string HistoryItem_Morph_Smooth => GetString(nameof(HistoryItem_Morph_Smooth));
		/// <summary>
		/// LowerJawShort and UpperJawShort are two separate keys; each property looks up only its
		/// own name.
		/// </summary>
		public static string LowerJawShort => GetString(nameof(LowerJawShort));
		public static string MessagePocketCreation => GetString(nameof(MessagePocketCreation));
		public static string MessageRemesh => GetString(nameof(MessageRemesh));
		public static string MessageRemeshShort => GetString(nameof(MessageRemeshShort));
		public static string MessageViewerComputation => GetString(nameof(MessageViewerComputation));
		public static string Message_GingivaTemplates_Apply => GetString(nameof(Message_GingivaTemplates_Apply));
		public static string Message_GingivaTemplates_Export => GetString(nameof(Message_GingivaTemplates_Export));
		public static string Message_GingivaTemplates_Load => GetString(nameof(Message_GingivaTemplates_Load));
		/// <summary>
		/// Package_FF is looked up as it stands, under the key "Package_FF".
		/// </summary>
		public static string Package_FF => GetString(nameof(Package_FF));
		public static string UpperJawShort => GetString(nameof(UpperJawShort));
		/// <summary>
		/// To add a text, add a property here whose name equals the key. Since the key string is
		/// never typed by hand, the compiler catches a misspelled property name at every use.
		/// </summary>
		public static string Viewer_Curvature => GetString(nameof(Viewer_Curvature));
		public static string Viewer_Density => GetString(nameof(Viewer_Density));
		public static string Viewer_EdgeLength => GetString(nameof(Viewer_EdgeLength));
		public static string Viewer_Holes => GetString(nameof(Viewer_Holes));
		public static string Viewer_Irregularity => GetString(nameof(Viewer_Irregularity));
		public static string Viewer_NonManifoldEdges => GetString(nameof(Viewer_NonManifoldEdges));
		public static string Viewer_SelfIntersections => GetString(nameof(Viewer_SelfIntersections));
		public static string Viewer_SharpEdges => GetString(nameof(Viewer_SharpEdges));
		public static string Viewer_SmallCCs => GetString(nameof(Viewer_SmallCCs));
		public static string Viewer_Spikes => GetString(nameof(Viewer_Spikes));
		public static string Viewer_TriangleArea => GetString(nameof(Viewer_TriangleArea));
		public static string Viewer_Valency => GetString(nameof(Viewer_Valency));
		public static string Warning_LowerToothIntersectsJaw_Message => GetString(nameof(Warning_LowerToothIntersectsJaw_Message));
		public static string Warning_PocketGenerationFailed_Message => GetString(nameof(Warning_PocketGenerationFailed_Message));
		public static string Warning_PocketRemoval_Title => GetString(nameof(Warning_PocketRemoval_Title));
		/// <summary>
		/// Only the key is fixed here; what the text holds, including any placeholders, is whatever
		/// GetString returns for that key.
		/// </summary>
		public static string Warning_UpperToothIntersectsJaw_Message => GetString(nameof(Warning_UpperToothIntersectsJaw_Message));
	}
}
