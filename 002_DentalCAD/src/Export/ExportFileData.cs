using System;

using Dental.CAD.Logic.Baltic;
using Dental.Utils.Export;
using Dental.Utils.MVVM;
using Dental.VisLibPP.Core;

namespace Dental.CAD.Export
{
	/// <summary>
	/// Metadata kept for each exported production file.
	/// </summary>
	public class ExportFileData : ExportFileDataBase
	{
		public string FileName;
		
		public eDentalObject Handle;
		
		/// <summary>
		/// Both the SHA-1 and SHA-256 digests are stored as text.
		/// </summary>
		public string HashSha1;
		
		public string HashSha256;

		public float Height;

		public string MaterialPostfix;

		public bool ProstheticBaseIsUnderBridge;
		
		public bool IsOnAdaptedProstheticBase;

		public EBaseConfiguration BaseConfiguration;

        public string PartType;
		
		public string PartName;

		/// <summary>
		/// ID of the export target, to identify if file is necessary for the target
		/// </summary>
		public Guid ExportTargetID;
	}
}
