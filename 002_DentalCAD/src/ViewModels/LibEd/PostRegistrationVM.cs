/*
 * Bakes registration results into the project folder's mesh files. A first pass writes each jaw
 * scan's total transform into a same-named .tfm file, overwrites the scan file with the mesh and
 * destroys the object, keeping the last transform per jaw. A second pass applies those transforms
 * to the blank backup meshes and writes them over the '-blank' files.
 */
using Core3D_WinRT;
using Dental.CAD.Manager;
using Dental.Utils.Core.IO;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using System;
using System.Linq;

using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.LibEd
{
	public class PostRegistrationVM : GenericToolViewModel
	{
		public PostRegistrationVM(CtorArgs args) : base(args)
		{
		}
		protected override async Task<bool> ExecuteCoreAsync()
		{
			var folder = DataStorage.ProjectFolder.Value;
			if (folder == null)
				return false;
			var target = App.Current.D3DMain;
			var types = GeometryManager.EnumSupportedExtensions().ToArray();
			// These stay identity when no scan for that jaw was baked, so that jaw's blank is then
			// written with no transform.
			Matrix4x4 mU = Matrix4x4.Identity;
			Matrix4x4 mL = Matrix4x4.Identity;
			var files = await folder.GetFilesAsync(FolderDepth.Shallow, types);

			// Returns null and changes nothing if the object has no mesh or no total transform;
			// otherwise it updates the .tfm, destroys the object and writes the mesh over the
			// source file.
			async Task<Matrix4x4?> BakeTransformAsync(eDentalObject edo, LTSFile file)
			{
				var gc = await VisLib.Core.Tools.GetMesh(edo).WaitUntilFinishedAndGetResultEx();
				if (gc == null)
					return null;
				var m = await VisLib.Core.Tools.GetTotalTransform(edo).WaitUntilFinishedAndGetResultEx();
				if (m == null)
					return null;

				var tfmFile = await LTSFile.TryGetFileFromPathAsync(file.Path.GetFilePathWithoutExtension() + ".tfm");
				Matrix4x4 existingM = (await TFM.ReadAsync(tfmFile)) ?? Matrix4x4.Identity;

				// System.Numerics uses row vectors, so the stored transform applies first and m
				// after it; a stored +1 x translation and an m of +2 x give +3 x.
				existingM = existingM * m.Value;
				await TFM.WriteAsync(tfmFile, existingM);
				await VisLib.Core.Tools.Destroy(new[] { edo }).WaitUntilFinished();

				var g = new Geometry(string.Empty);
				g.AppendMeshEx(gc, null);

				await target.GeometryManager.Write(file.Path, g);
				return m.Value;
			}

			foreach (var file in files)
			{
				// Tested before the jaw checks because this name also contains 'JawScan'.
				if (file.Name.Contains("CombinedJawScan", StringComparison.OrdinalIgnoreCase))
				{
					Matrix4x4? allM = await BakeTransformAsync(eDentalObject.aResetterAligned, file);
					if (allM == null)
						continue;

					// Whichever matching file comes last in the list sets a jaw's matrix.
					mL = mU = allM.Value;
					continue;
				}

				bool upper = file.Name.Contains("Upper", StringComparison.OrdinalIgnoreCase);
				bool lower = file.Name.Contains("Lower", StringComparison.OrdinalIgnoreCase);
				// Names containing both or neither of Upper and Lower are skipped.
				if (upper == lower)
					continue; // irrelavant file
				if (!file.Name.Contains("JawScan", StringComparison.OrdinalIgnoreCase))
					continue;

				Matrix4x4? m = await BakeTransformAsync(upper ? eDentalObject.aScanUpperAligned : eDentalObject.aScanLowerAligned, file);
				if (m == null)
					continue;

				if (upper)
					mU = m.Value;
				if (lower)
					mL = m.Value;
			}

			// Runs only after the first loop ends, so mU and mL already hold their final values.
			foreach (var file in files)
			{
				bool upper = file.Name.Contains("Upper", StringComparison.OrdinalIgnoreCase);
				bool lower = file.Name.Contains("Lower", StringComparison.OrdinalIgnoreCase);
				if (upper == lower)
					continue; // irrelavant file
				if (!file.Name.Contains("-blank", StringComparison.OrdinalIgnoreCase))
					continue;

				eDentalObject edo = upper ? eDentalObject.blankUpperBackup : eDentalObject.blankLowerBackup;
				MeshData gc = await VisLib.Core.Tools.GetMesh(edo).WaitUntilFinishedAndGetResultEx();
				if (gc == null)
					continue;

				await VisLib.Core.Tools.Destroy(new[] { edo }).WaitUntilFinished();

				var g = new Geometry(string.Empty);
				g.AppendMeshEx(gc, null);
				g.Transform(upper ? mU : mL);

				await target.GeometryManager.Write(file.Path, g);
			}
			return true;
		}
	}
}
