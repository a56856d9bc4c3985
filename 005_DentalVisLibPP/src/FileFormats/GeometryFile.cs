using System.Text;
using System.Threading.Tasks;
using Dental.Utils.Core;
using System.Collections.Generic;

namespace Dental.VisLibPP.FileFormats
{
	/// <summary>
	/// Basically it is an adapter class for converting geometry data between file formats and internal "Geometry" w\ "VertexBufferGPU" formats.
	/// </summary>
	public abstract class GeometryFile
	{
		/// <summary>
		/// Shared by every adapter instance; the lock on the set is needed because loads run
		/// concurrently on different tasks.
		/// </summary>
		private static readonly HashSet<string> Files = new HashSet<string>();
		public static void AddToListing(string file)
		{
			lock (Files)
			{
				Files.Add(file);
			}
		}
		
		public static void ListLoadedFiles()
		{
			lock (Files)
			{
				var sb = new StringBuilder();
				foreach (string file in Files)
					sb.AppendLine(file);
				// The lock is held while the log is written, so no file added meanwhile can change
				// the set during enumeration.
				RunningLog.Instance.WriteLine("{0}", sb);
			}
		}
		
		/// <summary>
		/// Vertices with no material from the file get defaultMaterialID; the manager passes
		/// uint.MaxValue.
		/// </summary>
		public abstract Task<Geometry> Read(string path, uint defaultMaterialID = 0);

		public abstract Task<bool> Write(string path, Geometry g);

		public MaterialManager MaterialManager { get; set; }

		public TextureManager TextureManager { get; set; }

		protected GeometryFile()
		{
		}
	}
}
