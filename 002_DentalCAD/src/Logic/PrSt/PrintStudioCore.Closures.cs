/*
 * Small helper classes that each hold a few captured values and expose methods meant to be passed
 * as delegates. They cover matching fields and work types by short name, filtering materials and
 * presets by name, and transforming vertices and offsetting indices when meshes are combined. They
 * also apply support-point edits through the native API, move an item's files between folders, and
 * refresh the selected platform and plunger. Callers must fill the public fields before invoking a
 * method, and several methods write back into PrintStudioCore or into the closure itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.Storage.Streams;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using DuetHttpClient;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Color = Vortice.Mathematics.Color;

namespace Dental.CAD.Logic.PrSt
{
	public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
	{
		private sealed partial class ShortNameMatcher
		{
			public string shortName;

			/// <summary>
			/// The comparison ignores case, so "ABC" matches "abc"; a null shortName matches only a
			/// field whose ShortName is also null.
			/// </summary>
			internal bool IsMatch(IDentalField x)
			{
				return string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase);
			}
		}

		private sealed class FieldShortNameMatcher
		{
			public string shortName;

			public FieldShortNameMatcher()
			{
			}

			internal bool IsMatch(IDentalField x)
			{
				return string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase);
			}
		}

		private sealed class PlatformComponentClosure
		{
			public PlatformComponent c;

			public D3DApp target;

			public PlatformComponentClosure()
			{
			}

			/// <summary>
			/// The box is centred on the XY origin and rests on z = 0: for Height 10 its centre
			/// sits at z 5, so it spans z 0 to 10, with Width and Depth as its X and Y extents.
			/// </summary>
			internal Geometry CreateBoxGeometry()
			{
				Geometry geometry = new Geometry(string.Empty, true);
				geometry.AppendBox(new Vector3(0f, 0f, (float)c.Dimensions.Height / 2f), (Vector3)new Decimal3(c.Dimensions.Width, c.Dimensions.Depth, c.Dimensions.Height));
				return geometry;
			}

			internal CorelessMeshRenderer CreateRenderer()
			{
				// Each call returns a new renderer bound to the same target; CreateOtherRenderer
				// below does the same, giving two independent instances.
				return new CorelessMeshRenderer(target);
			}

			internal CorelessMeshRenderer CreateOtherRenderer()
			{
				return new CorelessMeshRenderer(target);
			}
		}

		private sealed class VertexShiftClosure
		{
			public Matrix4x4 mV;

			public Matrix4x4 mN;

			public int n;

			public VertexShiftClosure()
			{
			}

			internal Vertex TransformVertex(Vertex v)
			{
				return v.Transform(ref mV, ref mN);
			}

			/// <summary>
			/// With n = 100, index 3 becomes 103, so indices of appended triangles point past the
			/// vertices already present.
			/// </summary>
			internal int OffsetIndex(int i)
			{
				return i + n;
			}
		}

		private sealed class SupportPointUpdateClosure
		{
			public IList<uint> removed;

			public eDentalObject src;

			public IList<SupportPoint> added;

			public Dictionary<string, uint> presetLookup;

			public SupportPointUpdateClosure()
			{
			}

			/// <summary>
			/// All removals run before any additions. A removed index of uint.MaxValue is skipped
			/// rather than sent to the API. The first call that FailTaskIf reports as failed ends
			/// the method without a task result.
			/// </summary>
			internal void ApplySupportPoints(DispatchedParallelTaskC<uint[]> t)
			{
				foreach (uint removedIndex in removed)
				{
					if (removedIndex != uint.MaxValue && t.FailTaskIf(API.removeSupportPoint((ulong)src, removedIndex), "removeSupportPoint", src))
					{
						return;
					}
				}
				// Slot i receives the index the API returned for added[i], so the result keeps the
				// order of the added list.
				uint[] addedIndices = new uint[added.Count];
				for (int i = 0; i < added.Count; i++)
				{
					SupportPoint supportPoint = added[i];
					uint presetIndex;
					if (presetLookup.ContainsKey(supportPoint.Preset))
					{
						presetIndex = presetLookup[supportPoint.Preset];
					}
					else
					{
						RunningLog.Instance.WriteLine("Couldn't find index for a preset '{0}'", new object[]
						{
							supportPoint.Preset
						});
						// An unknown preset name is logged and falls back to preset index 0
						// instead of failing the task.
						presetIndex = 0u;
					}
					uint addedIndex = 0u;
					if (t.FailTaskIf(API.addSupportPoint((ulong)src, supportPoint.Position.ToArray(), presetIndex, out addedIndex), "addSupportPoint", src))
					{
						return;
					}
					addedIndices[i] = addedIndex;
				}
				// Reached only when every removal and addition passed FailTaskIf.
				t.SetTaskResult(addedIndices);
			}
		}

		private sealed class MeshMergeClosure
		{
			public Matrix4x4 mV;

			public Matrix4x4 mN;

			public int baseEs;

			public MeshMergeClosure()
			{
			}

			internal Vertex TransformVertex(Vertex v)
			{
				return v.Transform(ref mV, ref mN);
			}

			internal int OffsetIndex(int i)
			{
				return i + baseEs;
			}
		}

		private sealed class ClipAndAddClosure
		{
			public float z;

			public int regionID;

			public Func<CurveRenderer, Task> callbackAsync;

			public eDentalObject plaDO;

			public Func<SupportPoint, bool> supportPointAbove;

			public Func<Vector3, bool> positionAbove;

			public ClipAndAddClosure()
			{
			}

			/// <summary>
			/// The comparison is strict, so a point exactly at height z does not count as above;
			/// IsPositionAbove uses the same rule.
			/// </summary>
			internal bool IsSupportPointAbove(SupportPoint p)
			{
				return p.Position.Z > z;
			}

			internal bool IsPositionAbove(Vector3 p)
			{
				return p.Z > z;
			}

			internal Task InvokeCallbackAsync(CurveRenderer curve)
			{
				return this.callbackAsync(curve);
			}

			/// <summary>
			/// If AddCurveAsync returns null, the sampling rate and mesh link are left unset. A
			/// null platform object is passed to OnMeshAsync as null.
			/// </summary>
			internal async Task AddCurveToMeshAsync(EditableMeshRenderer r, CurveInfo ci)
			{
				CurveRenderer curve = await r.AddCurveAsync(ci.Points, ci.Closed, ci.Info);
				if (curve != null)
				{
					await curve.TickDistance.SetAsync(ci.SamplingRate, false, true, true);
					await curve.OnMeshAsync.SetAsync(plaDO.IsNull() ? null : plaDO, false, true, true);
				}
			}
		}

		private sealed class ClipAndAddTransformClosure
		{
			public Matrix4x4 mV;

			public Matrix4x4 mN;

			public int baseE;

			public PrintStudioCore.ClipAndAddClosure clip;

			public ClipAndAddTransformClosure()
			{
			}

			internal Vertex TransformVertex(Vertex v)
			{
				Vertex vertex = v.Transform(ref mV, ref mN);
				// Merged vertices are deselected whatever state they had in the source mesh.
				vertex.Selected = false;
				return vertex;
			}

			internal int OffsetIndex(int i)
			{
				return baseE + i;
			}

			internal SupportPoint TransformSupportPoint(SupportPoint p)
			{
				return p.Transform(ref mV);
			}

			internal SupportCurve TransformSupportCurve(SupportCurve c)
			{
				return c.Transform(ref mV);
			}

			internal Vector3 TransformPosition(Vector3 s)
			{
				return Vector3.Transform(s, mV);
			}

			/// <summary>
			/// Each call shifts the range by baseE and takes the next ID from the counter shared
			/// through clip, so IDs follow call order. With regionID 4, From 0, To 9 and baseE 50,
			/// this returns (50, 59, 4) and leaves the counter at 5.
			/// </summary>
			internal CorelessMeshRenderer.VertexAttribute OffsetAttribute(CorelessMeshRenderer.VertexAttribute r)
			{
				int from = r.From + baseE;
				int to = r.To + baseE;
				int regionID = this.clip.regionID;
				this.clip.regionID = regionID + 1;
				return new CorelessMeshRenderer.VertexAttribute(from, to, regionID);
			}
		}

		private sealed class PresetFilterClosure
		{
			public List<string> infos;

			public PresetFilterClosure()
			{
			}

			internal bool IsListed(SupportStructurePreset preset)
			{
				// Unlike the short-name matchers, this comparison is ordinal and case-sensitive.
				return infos.Any((string info) => string.Equals(info, preset.Name));
			}
		}

		private sealed class ReplaceFileClosure
		{
			public PrintStudioItem pi;

			public LTSFolder fromFolder;

			public PrintStudioCore owner;

			public LTSFolder ignoreFolder;

			public LTSFolder toFolder;

			public bool assign;

			public Func<PrintStudioItem, int, int, bool> isSameItem;

			public ReplaceFileClosure()
			{
			}

			/// <summary>
			/// Tries the main file and its three companions in a fixed order, skipping any that are
			/// missing. Each path under ignoreFolder is passed to IgnoreChange before its move.
			/// Slot 0 updates the item's main handle and source, and slot 3 also sets the bitmap
			/// path. Companions, the bitmap included, end up as extension files.
			/// </summary>
			internal async Task MoveFilesAsync()
			{
				string sourcePath = pi.SourcePath.Value;
				string[] names = new string[]
				{
					sourcePath,
					sourcePath + Constants.PRINTED_EXTENSION,
					sourcePath + Constants.PRECOMPUTED_EXTENSION,
					sourcePath + ".png"
				};
				List<LTSFile> extFiles = new List<LTSFile>();
				bool mainMoved = false;
				for (int i = 0; i < names.Length; i++)
				{
					string name = names[i];
					LTSFile file = await fromFolder.TryGetFileAsync(name);
					if (file == null)
					{
						continue;
					}
					owner.IgnoreChange(Legacy.CombinePaths(ignoreFolder.Path, name), EFileChange.All);
					LTSFile moved = await file.MoveAsync(toFolder);
					if (i == 0)
					{
						pi.MainHandle.Set(moved, false, true, true);
						pi.Source.Set(moved, false, true, true);
						mainMoved = true;
					}
					else
					{
						if (i == 3)
						{
							pi.BitmapFilePath.Set(moved.Path, false, true, true);
						}
						extFiles.Add(moved);
					}
				}
				// If the main file was not found, companions may still have moved, but the item
				// and the watcher list are left untouched.
				if (mainMoved)
				{
					pi.SetExtFiles(extFiles.ToArray());
					if (assign)
					{
						// Without a supplied predicate, items are removed by reference identity
						// with pi. When assign is false, pi is added instead, using reference
						// equality to detect duplicates.
						isSameItem ??= IsSameItem;
						await owner.WatcherItems.Source.UIRemoveAllAsync(isSameItem, false);
					}
					else
					{
						await owner.WatcherItems.Source.UIAddAsync(pi, object.ReferenceEquals);
					}
				}
			}

			internal bool IsSameItem(PrintStudioItem o, int a, int __)
			{
				return o == this.pi;
			}
		}

		private sealed class MaterialFilterClosure
		{
			public string mat;

			public MaterialFilterClosure()
			{
			}

			internal bool IsOtherMaterial(Material m)
			{
				// Returns true for every material whose display name differs from mat, compared
				// case-sensitively.
				return !string.Equals(m.DisplayName, this.mat);
			}
		}

		private sealed class WorkTypeFilterClosure
		{
			public string appMode;

			public WorkTypeFilterClosure()
			{
			}

			internal bool Matches(WorkType wt)
			{
				return string.Equals(wt.ShortName, this.appMode, StringComparison.OrdinalIgnoreCase);
			}
		}

		private sealed class VertexColorClosure
		{
			public Vector3[] normals;

			public Color c;

			public VertexColorClosure()
			{
			}

			internal Vertex CreateVertex(Vector3 v, int i)
			{
				// Index i selects the normal, so normals must hold at least as many entries as the
				// positions being mapped.
				return new Vertex(v, this.normals[i], this.c, 0u, -1f, false, false);
			}
		}

		private sealed class PlatformSelectionClosure
		{
			public PrintStudioPlatform platform;

			public PrintStudioCore owner;

			public int plaIdx;

			public PrintStudioPlunger plunger;

			public int pluIdx;

			public PrintStudioItem[] newPlungerItems;

			public PrintStudioItem[] newPlatformItems;

			public PrintStudioPlatform anyPlatform;

			public PlatformSelectionClosure()
			{
			}

			/// <summary>
			/// ElementAtOrDefault yields null for an out-of-range index, and a null platform makes
			/// the plunger null as well. Both item arrays then fall back to empty, and platform
			/// items exclude entries whose MeshHandle is 0. Every other platform has its plunger
			/// index reset to -1.
			/// </summary>
			internal void UpdateSelection()
			{
				this.platform = (this.owner._selectedPlatform = this.owner.Platforms.ElementAtOrDefault(this.plaIdx));
				this.plunger = (this.owner._selectedPlunger = this.platform?.Plungers.ElementAtOrDefault(this.pluIdx));
				this.newPlungerItems = (this.plunger?.Items.ToArray() ?? new PrintStudioItem[0]);
				this.newPlatformItems = (((this.platform != null) ? this.platform.EnumItems(false).Where((PrintStudioItem p) => p.MeshHandle.Value != 0UL).ToArray<PrintStudioItem>() : null) ?? new PrintStudioItem[0]);
				foreach (PrintStudioPlatform otherPlatform in this.owner.Platforms)
				{
					if (otherPlatform != this.owner._selectedPlatform)
					{
						otherPlatform.SelectedPlungerIndex.Set(-1, false, true, true);
					}
				}
			}

			/// <summary>
			/// Relies on the fields set by UpdateSelection, so that method must run first.
			/// </summary>
			internal void UpdateView()
			{
				this.anyPlatform = this.owner.Platforms.Source.FirstOrDefault<PrintStudioPlatform>();
				if (this.platform != null)
				{
					float scalingXY = this.owner.ScalingXY.Value;
					this.owner._platform2d.Radius = this.platform.Radius.Value;
					this.owner._platform2d.Height = this.platform.Height.Value;
					// Width and Depth are divided by ScalingXY, while radius and height are not; a
					// width of 100 with scaling 2 gives 50.
					this.owner._platform2d.Width = this.platform.Width.Value / scalingXY;
					this.owner._platform2d.Depth = this.platform.Depth.Value / scalingXY;
					this.owner._platform2d.Rectangular = this.platform.Rectangular.Value;
					PlatformWidget platform2d = this.owner._platform2d;
					Vector3? shift = this.platform.Shift.Value;
					// A null Shift gives an identity translation.
					platform2d.World = Matrix4x4.CreateTranslation((shift != null) ? shift.GetValueOrDefault() : Vector3.Zero);
				}
				// The 2D platform shows only when a platform is selected and no plunger is.
				this.owner._platform2d.IsVisible = (this.platform != null && this.plunger == null);
				this.owner._plungerItems.Clear();
				this.owner._plungerItems.AddRange(this.newPlungerItems);
				this.owner._platformItems.Clear();
				this.owner._platformItems.AddRange(this.newPlatformItems);
			}
		}
	}
}
