/*
 * Brings stored print studio settings up to date when the object is initialised asynchronously,
 * and moves plungers whose meshes were dragged in the viewport. InitializeAsync compares the
 * library version with the saved history version. It then runs each milestone step the history
 * predates, in order, and records that milestone. CollideAsync matches the given renderers against
 * plunger meshes on platforms with no selected plunger. It shifts each matched plunger, its own
 * items and the connection points of platform items linked to it, then refreshes the connectors.
 */
using Dental.Utils;
using Dental.VisLibPP;
using System.Numerics;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
{
	async Task IAsyncInitializable.InitializeAsync()
	{
		Version current = await GetLibraryVersionAsync();
		Version history = GetHistoryVersion();
		// History is read once, so an old history runs every later milestone block in sequence,
		// not just the first.
		if (current > history)
		{
			if (history < Milestone1)
			{
				PrintStudioPlatform[] platforms = Platforms.ToArray();
				if (platforms.Length==2)
				{
					// The first platform moves by -10 in Y and the second by
					// MultiTeethTrunkLength, only when exactly two platforms exist.
					await platforms[0].CompensateAsync(new(0, -10, 0));
					await platforms[1].CompensateAsync(new(0, MultiTeethTrunkLength, 0));
				}
				HistoryVersion.Set(Milestone1.ToString(), enforce: true);
			}
			if (history < Milestone2)
			{
				HistoryVersion.Set(Milestone2.ToString(), enforce: true);
			}
			if (history < Milestone3)
			{
				HistoryVersion.Set(Milestone3.ToString(), enforce: true);
			}
			if (history < Milestone4)
			{
				HistoryVersion.Set(Milestone4.ToString(), enforce: true);
			}
			if (history < Milestone5)
			{
				if (PrintingMaterialID.Value==0 && !Rectangular.Value && PrintingWTDLPL.Instance.Item?.GetWorkTypes().FirstOrDefault() is { } printingWT && printingWT.GetMaterialsAssociated(null) is { } materials)
				{
					// Every material whose display name contains "cast" overwrites the previous
					// one, so the last match in the list wins.
					foreach (Material material in materials)
					{
						if (material.DisplayName.Contains("cast", StringComparison.OrdinalIgnoreCase))
						{
							PrintingMaterialShortName.Set(material.ShortName, enforce: true);
							PrintingMaterialID.Set(material.ShortName.AsInt() ?? 0, enforce: true);
						}
					}
				}
				HistoryVersion.Set(Milestone5.ToString(), enforce: true);
			}
			if (history < Milestone6)
			{
				if (GetExportFormat().Format == EPrintExportFormat.Undefined)
				{
					Parameters.Add(new DentalTextField { ShortName = "SupportedFormat", TextValue  = "DPF" });
				}
				HistoryVersion.Set(Milestone6.ToString(), enforce: true);
			}
			if (history < Milestone7)
			{
				SelectedProfileID.Set(0, enforce: true);
			}
		}
	}
	public async Task CollideAsync(params RendererBase[] sources)
	{
		bool anyPlatformChanged = false;
		foreach (PrintStudioPlatform platform in Platforms)
		{
			// Plungers are only moved on platforms where SelectedPlungerIndex is -1.
			if (platform.SelectedPlungerIndex.Value==-1)
			{
				bool anyPlungerChanged = false;
				foreach (PrintStudioPlunger plunger in platform.Plungers)
				{
					foreach (var source in sources)
					{
						if (source==plunger.PlungerMesh)
						{
							anyPlatformChanged = true;
							anyPlungerChanged = true;
							Matrix4x4 targetWorld = plunger.ComputeWorldTransformation();
							Matrix4x4 sourceWorld = source.World;
							// Example: a renderer at x=5 whose computed plunger position is x=3
							// gives shift (2,0,0), added to the stored Shift.
							Vector3 shift = sourceWorld.Translation-targetWorld.Translation;
							Vector3 plungerShift = plunger.Shift.Value;
							plunger.Shift.Set(plungerShift+shift, false, false);
							foreach(PrintStudioItem target in plunger.Items)
							{
								if (target.MeshRenderer is not { } targetRenderer)
									continue;
								Matrix4x4 meshWorldTransformation = target.MeshRendererPostWorld.Value.Cvt();
								// With System.Numerics row vectors, the translation is applied
								// after the existing post-world transform.
								meshWorldTransformation = meshWorldTransformation*Matrix4x4.CreateTranslation(shift);
								targetRenderer.CurrentMoveWorld = meshWorldTransformation;
								target.MeshRendererPostWorld.Set(meshWorldTransformation.Cvt(), enforce: true);
								targetRenderer.GlobalPivotPoint = plunger.WorldShift;
								if (target.PlungerPoint.Value is Vector3 plungerPoint)
									target.PlungerPoint.Set(plungerPoint+shift, enforce: true);
								await target.UpdateConnectorAsync();
							}
							// The set collapses several connectors to the same plunger into one
							// UpdateConnectorAsync per item.
							HashSet<PrintStudioItem> updated = new();
							foreach (PrintStudioItem target in platform.Items)
							{
								if (target.MeshRenderer is not { } targetRenderer)
									continue;
								int numPlungers = target.NumConnectors;
								for (int plungerIndex = 0; plungerIndex < numPlungers; plungerIndex++)
								{
									PrintStudioPlunger connectedPlunger = target.GetConnector2Plunger(plungerIndex);
									if (plunger!=connectedPlunger)
										continue;
									Vector3?[] plungerPoints = target.PlungersPoints.Value ?? null!;
									if (plungerPoints is not null)
									{
										// The array is resized to cover numPlungers before it is
										// indexed by plungerIndex.
										Dental.Utils.Extensions.EnsureArrayCount(ref plungerPoints, numPlungers);
										if (plungerPoints[plungerIndex] is not null)
											plungerPoints[plungerIndex] = plungerPoints[plungerIndex]!.Value+shift;
										target.PlungersPoints.Set(plungerPoints, enforce: true);
									}
									updated.Add(target);
								}
							}
							foreach (PrintStudioItem target in updated)
							{
								await target.UpdateConnectorAsync();
							}
						}
					}
				}
				// Platform connectors are refreshed once, after all of the platform's plungers are
				// processed.
				if (anyPlungerChanged)
					await platform.UpdateConnectorsAsync();
			}
		}
		// The repeat call passes no sources, so it matches nothing and returns without recursing
		// further.
		if (anyPlatformChanged)
			await CollideAsync();
	}
}
