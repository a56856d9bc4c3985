/*
 * Shared base for the load and save tools, offering a file picker wrapper and a query that lists
 * the project folder's files the geometry manager can read.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;

namespace Dental.CAD.ViewModels;

public abstract class LoadSaveViewModel(ToolViewModelBase.CtorArgs args) : StaticallyActivatedToolViewModelBase<int>(args)
{
	public static Task<List<LTSFile>> PickMultipleFilesAsync(DialogID dialogID, string description, string[] exts)
		=> DataStorage.PickFilesAsync(dialogID, description, exts);

	protected async Task<List<LTSFile>> QueryGeometryFiles(FolderDepth folderDepth = FolderDepth.Shallow)
	{
		try
		{
			// Uses the current project folder, or asks storage for the projects folder when none
			// is set.
			var folder = DataStorage.ProjectFolder.Value ?? await DataStorage.GetProjectsFolder();
			var files = await folder.GetFilesAsync(folderDepth, GeometryManager.EnumSupportedExtensions().ToArray());
			return files.ToList();
		}
		catch (Exception e)
		{
		  // Any failure is logged and the method returns null rather than an empty list, so
		  // callers must check for null.
		  RunningLog.Instance.LogException(e);
		}
		return null;
	}
}
