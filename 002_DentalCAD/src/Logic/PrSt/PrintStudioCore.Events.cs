/*
 * Rebuilds the connector-channel helper for the selected print item, stores snapshots of its
 * connector and axis points, reports platform hole warnings, and runs slicing for a platform.
 * UpdateGeometryAsync draws a temporary channel object, copies its mesh into the channel-axis
 * renderer and may re-aim the camera once. Its finally block destroys the temporary object and
 * restyles the renderer. ComputeSlicedVolumeAsync first builds the united output mesh, then loads
 * an optional per-material lookup image and replaces the current slicer with one configured from
 * the print settings.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using System.Numerics;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
	/// <summary>
	/// When induced is true the undo backup is skipped, but the point snapshots at the end are
	/// still stored.
	/// </summary>
	public async Task UpdateGeometryAsync(bool induced)
	{
		var printStudioItem = SelectedItem.Value;
		var meshRenderer = printStudioItem.MeshRenderer;
		var channelAxisRenderer = _channelAxisRenderer3;

		if (channelAxisRenderer is not null)
		{
			var connectorPoint = printStudioItem.ConnectorPoint.Value;
			var axisPoint = printStudioItem.AxisPoint.Value;
			if (connectorPoint.HasValue && axisPoint.HasValue)
			{
				// The channel points from the axis point toward the connector point, and
				// ConnectorB sits 8 units past the connector along it; with connector (0,0,10) and
				// axis (0,0,0), diff is (0,0,1) and ConnectorB is (0,0,18).
				var diff = (connectorPoint.Value - axisPoint.Value).NormalizeVector();
				printStudioItem.ConnectorA.Set(connectorPoint);
				printStudioItem.ConnectorB.Set(connectorPoint.Value + diff * 8);

				var isHelperVisible = false;
				eDentalObject channelObject = default;
				try
				{
					channelObject = (await printStudioItem.DrawConnectorChannelAsync(Matrix4x4.Identity)).GetValueOrDefault();

					// Returning here still runs the finally block, which hides the helper with
					// opacity 0, but it skips the undo backup and the point snapshots below.
					if (channelObject.IsNull())
						return;

					var mesh = await VisLib.Core.Tools.GetMesh(channelObject).WaitUntilFinishedAndGetResultEx();

					// The mesh stores positions and normals as flat float arrays, so they are
					// grouped in threes; normals becomes an array so vertex i can read normals[i].
					var vertices = mesh.Vertices.SplitByIntoArray(3, static vs => new Vector3(vs[0], vs[1], vs[2]));
					var triangles = mesh.Faces;
					var normals = mesh.Normals.SplitByIntoArray(3, static ns => new Vector3(ns[0], ns[1], ns[2])).ToArray();
					var c = new Color(Colors.White);
					var verticesArr = vertices.Select((position, i) => new Vertex(position, normals[i], c));
					channelAxisRenderer.ExtVertices = verticesArr.ToArray();
					channelAxisRenderer.ExtIndices = triangles.ToArray();

					channelAxisRenderer.MoveWith = meshRenderer;
					channelAxisRenderer.FillBuffers();

					isHelperVisible = true;

					// _alignView is cleared first, so only one successful update re-aims the view.
					if (_alignView)
					{
						_alignView = false;
						var insertionD = printStudioItem.GetInsertionDirection();
						// The channel direction is brought into world space and turned onto -Y.
						// The insertion direction gets the same rotation, is flattened onto the XZ
						// plane and is turned onto -X, and then a 45 degree turn about Z is added.
						var diff2 = Vector3.TransformNormal(diff, channelAxisRenderer.VisibleWorld);
						var rotation = RendererBase.RotateFromTo(diff2, -Vector3.UnitY);
						insertionD = Vector3.TransformNormal(insertionD, rotation);
						insertionD.Y = 0;
						var rotation2 = RendererBase.RotateFromTo(-insertionD, -Vector3.UnitX);
						App.Current.D3DMain.SetViewProjection(rotation * rotation2 * Matrix4x4.CreateRotationZ(-(float)(Math.PI * 0.25)));
						App.Current.D3DMain.GlobalView.Scale = 3f;
					}
				}
				finally
				{
					if (channelObject.IsNull() == false)
					{
						await VisLib.Core.Tools.Destroy([channelObject]).WaitUntilFinished();
					}
					// A visible helper takes MinSupportLength as its opacity, and a failed or
					// skipped draw takes 0.
					await channelAxisRenderer.RefreshToStyle(new() { CanGrab = false, CanGrabAsWhole = false, Opacity = isHelperVisible ? MinSupportLength : 0 }, true);
				}
			}
			else
			{
				await channelAxisRenderer.RefreshToStyle(VisLibPP.XMLUtils.Style.Invisible, true);
			}
		}

		if (!induced)
		{
			UndoRedo2.BackupData([printStudioItem], Dental.Utils.Resources.GetString("UndoRedo_Item_ModifyPoints", printStudioItem.SourceName));
		}
		printStudioItem.ConnectorPointBackup.Set(printStudioItem.ConnectorPoint.Value);
		printStudioItem.AxisPointBackup.Set(printStudioItem.AxisPoint.Value);
		printStudioItem.ConnectorPointsBackup.Set(printStudioItem.ConnectorPoints.Value);
		printStudioItem.AxisPointsBackup.Set(printStudioItem.AxisPoints.Value);
	}

	private async Task UpdatePlatformIssuesMessageAsync(UIPropertyC<string> dst)
	{
		// The message is set if any platform reports holes and is cleared otherwise.
		if (Platforms.Any(pla => pla.HadHoles.Value))
		{
			dst.Set(Dental.Utils.Resources.GetString("Message_PS_HadHoles"));
		}
		else
		{
			dst.Set(string.Empty);
		}
	}

	public async Task<bool> ComputeSlicedVolumeAsync(PrintStudioPlatform pla)
	{
		await GetAndCompensateOutputMeshAsync();

		if (_united == null) return false;

		var antiAliasingF = SettingsStoreCAD.Slicing_MSAA;
		// Outside expert mode the anti-aliasing factor is forced to 2, which also leaves the
		// flood-fill flag to NoFloodFill alone, since only factors above 2 turn it on.
		if (!SettingsStoreCAD.ExpertModeProperty.Value)
			antiAliasingF = 2;

		// A rectangular print clears the compression range before it is passed to the slicer.
		if (Rectangular.Value)
		{
			CompressionStart.Set(null);
			CompressionEnd.Set(null);
		}

		var materialID = GetMaterialID();
		var optionalPackage = await OptionalPackages.GetInstalledLocationAsync(Dependency);
		var libraryFolder = optionalPackage == null ? null : await optionalPackage.GetFolderAsync("library");
		var hornetSetupFolder = libraryFolder == null ? null : await libraryFolder.GetFolderAsync("HornetSetup");
		SoftwareImage1? lut = null;
		// Each step passes null on, so a missing package, folder or Lookup_<materialID>.png file
		// leaves lut null.
		var lookupTable = hornetSetupFolder == null ? null : await hornetSetupFolder.TryGetFileAsync(string.Format("Lookup_" + materialID + ".png"));
		var lookupData = lookupTable == null ? null : await DataStorage.ReadBinaryFileAsync(lookupTable);
		if (lookupData is not null)
		{
			var loadedImage = ImageFormats.Instance.GetBGRAImage(lookupData);
			lut = new SoftwareImage1(null, loadedImage.Width, loadedImage.Height);
			lut.ConvertFrom4R(loadedImage);
		}
		var printingVolumeDimZ = new Decimal3(PrintDimensionsX.Value, PrintDimensionsY.Value, PrintDimensionsZ.Value);
		// The previous slicer is disposed before it is replaced.
		Slicer?.Dispose();
		Slicer = new InhouseSlicingService(XMarginPX.Value,
			YMarginPX.Value, PrintStepZ.Value, Snap.Value, XResolutionUM, YResolutionUM,
			NoFloodFill.Value || antiAliasingF > 2, Rectangular.Value,
			CompressionStart.Value, CompressionEnd.Value,
			FastLayerStepZ, _united, _instances, _additionalRenderers,
			_negativeVolumes, pla, printingVolumeDimZ, true, new(antiAliasingF, antiAliasingF, 1), true,
			false, true, false, false, lut);
		await Slicer.SliceAsync();
		// The result depends on whether _volume is set after slicing.
		if (_volume is null) return false;
		return true;
	}
}
