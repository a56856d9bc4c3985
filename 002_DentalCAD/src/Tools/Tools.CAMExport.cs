/*
 * Builds the WorkNC dental CAM description for one jaw and writes it as XML into the given folder.
 * It needs the project name from DataManager, takes blank dimensions from that jaw's teeth-master
 * information where present, and adds one model entry per exported file.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.XMLUtils;
using Dental.Utils.XMLUtils.CAMExport;
using Dental.Utils.Core.IO;
using Dental.CAD.Export;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLib.LibraryReaders.Items;

// ReSharper disable IdentifierTypo

namespace Dental.CAD.Tools
{
	public static partial class Tools
	{
		public delegate string NamingFunction(eDentalObject o, ExportContext ctx, bool overwrite);

		public struct TeethPocketsResult
		{
			public bool					success;
			public PocketInformation	info;
		}

		async
		public static Task SaveCAMExportXMLFile(ExportContext ctx, LTSFolder outputFolder, bool isUpper,
													string dentureSystem, List<ExportFileData> exportFileData)
		{
			var info = new WorkNCDentalXmlInfo();
			var projectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
			// Without a project name nothing is built or written; the method only logs and
			// returns.
			if (string.IsNullOrWhiteSpace(projectName))
			{
				RunningLog.Instance.WriteLine("Project name is not defined, the workncdental export can not be performed!");
				return;
			}
			var dataManagerData = isUpper ? ctx.U : ctx.L;
			var teethmaster = dataManagerData.TM;
			var fileName = GetFileNameForExportXML(isUpper, projectName, "WORKNCDENTAL", ctx);

			info.Name = projectName;
			info.BatchNumber = isUpper ? "BN1" : "BN2";
			var blankInfo = isUpper ? teethmaster?.InformationUpperJaw : teethmaster?.InformationLowerJaw;
			// Takes the largest height among the exported files, starting from zero, so an empty
			// list gives 0. It is only used when the jaw has no blank information.
			var minBlankHeight = 0.0f;
			foreach (var t in exportFileData)
			{
				minBlankHeight = Math.Max(minBlankHeight, t.Height);
			}
			info.Blank.BlankType.Name	= GetBlankType(dentureSystem);
			// blankInfo is null when the teeth master or its jaw information is missing. In that
			// case height falls back to minBlankHeight and the other dimensions to "0".
			info.Blank.BlankType.Height = blankInfo?.BlankHeight.ToFileString()
											?? minBlankHeight.ToFileString();
			info.Blank.BlankType.Length = blankInfo?.BlankLength.ToFileString() ?? "0";
			info.Blank.BlankType.Width = blankInfo?.BlankWidth.ToFileString() ?? "0";
			info.Blank.BlankType.Diameter = blankInfo?.BlankDiameter.ToFileString() ?? "0";
			info.Blank.BlankType.Type = "1";
			info.Blank.BlankType.Material = "3";
			info.Machine.Name = "Baltic Denture System";
			info.Machine.ClampingSystem.Name = "BalticDenture";
			info.Machine.ClampingSystem.BlankPosition = "Stock Pos 1";
			var list = new List<XMLModel>();
			foreach (var fData in exportFileData)
			{
				// The open-cap flag follows each file's own handle jaw, not the isUpper argument.
				var isCoverCut		= IsCoverCut(fData.Handle.IsUpper() ? eDentalObject.UpperDenture : eDentalObject.LowerDenture);
				list.Add(new XMLModel
				{
					CADFileName	= fData.FileName,
					Type		= "Temporary denture",
					CustomTag	= "Auto Import Test",
					Brivaza_OpenCap = isCoverCut ? "true" : "false"
				});
			}
			info.Models = new XMLModels("true", list);

			// With a null folder the XML is still assembled, but nothing is saved.
			if(outputFolder != null)
			{
				// ReplaceExisting overwrites an earlier export that has the same file name.
				var file = await outputFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
				await DataStorage.SerializeXMLData(file, info);
			}
		}
	}
}
