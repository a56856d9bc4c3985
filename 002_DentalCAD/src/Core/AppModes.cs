using Dental.Utils.Core;

namespace Dental.CAD.Core
{
	/// <summary>
	/// The app modes under the names the tools compare the running mode with.
	/// </summary>
	public static class AppModes
	{
		/// <summary>The general CAD mode, in which the tools work on the whole jaw data.</summary>
		public const EAppMode MODEGENERALCAD = EAppMode.CAD;
	}
}
