/*
 * Slices a model on the GPU one slab at a time and brings the requested results back to the CPU.
 * For each slab, ExtractData rasterizes into the shared p.ReducedRasterBuffer and then runs
 * FloodFillShader stages on that buffer in a fixed order: a pass over the clusters, morphology, a
 * negative-volume pass and voxel counting. After those come the optional outputs: per-plane
 * images, a bit volume, top and bottom height maps, and triangles. Each stage reads its constants
 * from p.FloodFillArgs, which is rewritten before that stage binds it. Results build up in
 * p.SlicingRequest across slabs.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Nito.AsyncEx;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Direct2D1;
using Vortice.D3DCompiler;
using Vortice.DCommon;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Graphics.DirectX;
using Windows.Perception;
using Windows.Perception.Spatial;
using WinRT;
using DirectXPixelFormat = Vortice.DXGI.Format;
using FeatureLevel = Vortice.Direct3D.FeatureLevel;
using FontWeight = Vortice.DirectWrite.FontWeight;
using MapFlags = Vortice.Direct3D11.MapFlags;
using MapMode = Vortice.Direct3D11.MapMode;
using MemoryUtils = Dental.VisLibPP.DirectX.MemoryUtils;
using System.Runtime.InteropServices;
using Windows.Storage;
using System.Reflection.PortableExecutable;

namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
	{
		/// <summary>
		/// Writes every result into p.SlicingRequest rather than returning it. clusterBuffer,
		/// dstBuffer and selectBuffer are used only by the cluster stage, and m is passed only to
		/// StorePlane. When planes are being stored, the method can return before it reaches later
		/// slabs.
		/// </summary>
		private unsafe void ExtractData(InternalSlicingParameters p, DX_Buffer_Raw_GPU<Int3> clusterBuffer, DX_Buffer_Structured_GPU<int> dstBuffer, DX_Buffer_Structured_GPU<int> selectBuffer, Matrix4x4 m)
		{
			DX_Context context = ImmediateContext;
			DX_Shader_Compute shader = FloodFillShader;
			int xSize = p.RawSizes.X;
			int ySize = p.RawSizes.Y;
			bool encounteredNonZero = false;
			// Each iteration rasterizes its own slab first, so every stage after it in the
			// iteration sees only that slab's data in ReducedRasterBuffer.
			for (int actualIndex = 0; actualIndex < p.GetActualSlabs(); actualIndex++)
			{
				Int4 range = ComputeSlabRange(actualIndex, p);

				Rasterize(actualIndex, p.SlicingRequest.Unslab, true, p);

				// These are the default arguments for the slab, with no plane selected. The stages
				// below that need other values overwrite them, and those values must be in place
				// before the matching CBVBinding is generated.
				p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), range, p.StrideM4);
				// This pass is skipped when flood filling is turned off or when there are no
				// clusters. A dispatch over zero threads would do nothing anyway.
				if (!p.SlicingRequest.NoFloodFill && p.Clusters > 0)
				{
					using CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals");
					using UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW");
					using SRVBinding srv_selectR = SRVBinding.Generate(selectBuffer, shader, "selectBufferR");
					using SRVBinding srv_dstR = SRVBinding.Generate(dstBuffer, shader, "dstBufferR");
					using SRVBinding srv_clusterR = SRVBinding.Generate(clusterBuffer, shader, "clusterBufferR");
					// Runs one thread per cluster, in groups of 1024.
					shader.Invoke1D("FF_Stage3_G", p.Clusters, 1024);
				}

				foreach (MorphologyKernel filterKernel in p.SlicingRequest.MorphologyKernelsAfterFilling)
				{
					ApplyMorphologyKernel(p, filterKernel, range);
				}

				if (p.SlicingRequest.NegativeVolumes.Any())
				{
					Int4 rangeStenciled = new Int4(xSize, ySize, p.ReducedS, 0);
					p.FloodFillArgs.Item = new GPUFloodFillingArgs(rangeStenciled, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), range, p.StrideM4);
					using (var negativeTexture = new DX_Texture2D<byte>(context, DirectXPixelFormat.R8_UInt, xSize, ySize))
					{
						using UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW");
						using SRVBinding srv_negativeTopR = SRVBinding.Generate(negativeTexture, shader, "negativeTopR");
						using CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals");
						// The imprint is uploaded after the bindings exist but before the
						// dispatch, so the kernel reads this slab's data.
						negativeTexture.Upload(p.SlicingRequest.NegativeImprint.Data);
						shader.Invoke2D("FF_Stage4_B", xSize, ySize, 32, 32);
					}
				}

				p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), range, p.StrideM4);
				if (p.SlicingRequest.ComputeVolume)
				{
					// Holds a single counter, which is cleared before each dispatch so that only
					// the voxels of this slab are counted.
					using var countBuffer = new DX_Buffer_Structured<int>(context, 1);
					{
						using UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW");
						using UAVBinding uav_countW = UAVBinding.Generate(countBuffer, shader, "countBufferCPU");
						using CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals");
						countBuffer.ClearUAV();
						shader.Invoke2D("FF_Stage5_A", xSize, ySize, 32, 32);
						var countArray = new int[1];
						countBuffer.Download(countArray);
						// A null Voxels counts as zero, so the total adds up across all slabs.
						p.SlicingRequest.Voxels = (p.SlicingRequest.Voxels ?? 0) + countArray[0];
					}
				}

				{
					if (p.SlicingRequest.StorePlanes)
					{
						// The reporter is created once, sized to GetActualMaxSlice, and then
						// shared by every slab.
						if (p.ProgressReporter == null)
							p.ProgressReporter = new ProgressRegion(p.GetActualMaxSlice());
						p.SlicingRequest.PrepareForStoringPlanes();

						Int3 multiAA = p.SlicingRequest.AA;
						Int3 resolvedAA = Int3.One;
						// With DoNotResolve, the AA factors enlarge the output image instead of
						// being averaged. For example, with AA (2,2,2), cols doubles, AA3 becomes
						// 1 and powAA becomes 0. Without it, AA3 is 8 and powAA is 3.
						if (p.SlicingRequest.DoNotResolve)
						{
							resolvedAA = multiAA;
							multiAA = Int3.One;
						}

						int cols = p.DataSizes.X * resolvedAA.X;
						int rows = p.DataSizes.Y * resolvedAA.Y;
						bool isFullZ = p.SlicingRequest.AA.Z > 1;
						// With AA in Z, a dispatch produces one plane. Otherwise a dispatch covers
						// up to eight planes, one counter each.
						int planesPerDispatch = isFullZ ? 1 : 8;
						int AA3 = multiAA.X * multiAA.Y * multiAA.Z;
						int powAA = BitOperations.Log2((uint)AA3);

						using var dstBuffer1 = new DX_Buffer_Structured<uint>(context, cols * rows);
						using var countBuffer = new DX_Buffer_Structured<int>(context, planesPerDispatch);
						int slab = p.SlabSize;
						Int3 volumeSizes = p.VolumeSizes;
						// This is the slab's plane range in output planes. For example, with slab
						// 64, volume Z 100, actualIndex 1 and multiAA.Z 2, i1 = 64/2 = 32 and i2 =
						// 100/2 = 50.
						int i1 = (Math.Min(actualIndex * slab, volumeSizes.Z)) / multiAA.Z;
						int i2 = (Math.Min((actualIndex + 1) * slab, volumeSizes.Z)) / multiAA.Z;
						// plane is advanced inside the body, only for planes that were actually
						// stored, so a batch that stops early makes the next dispatch start at the
						// first plane it skipped.
						for (int plane = i1; plane < i2;)
						{
							countBuffer.ClearUAV();
							p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(plane, 2, cols, rows), new Int4(multiAA.X, multiAA.Y, multiAA.Z, p.ReducedS), range, p.StrideM4);
							// The name picks the shader variant. For example, AA.X 2, no Z AA and
							// mirroring give "FF_Stage5_2_NZ_M_B".
							string kernelsConfiguration = $"{p.SlicingRequest.AA.X}_{(isFullZ ? "AZ" : "NZ")}{(p.SlicingRequest.MirrorAlongShortestAxis ? "_M" : string.Empty)}";
							using (UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW"))
							using (UAVBinding uav_countW = UAVBinding.Generate(countBuffer, shader, "countBufferCPU"))
							using (UAVBinding uav_dstW1 = UAVBinding.Generate(dstBuffer1, shader, "dstBufferW0"))
							using (CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals"))
							{
								int X = cols;
								// Without AA in Z the grid is cols × 1 with groups of 1024 × 1.
								// With AA in Z it is cols × rows with groups of 32 × 32.
								int Y = isFullZ ? rows : 1;
								int threadX = isFullZ ? 32 : 1024;
								int threadY = isFullZ ? 32 : 1;
								shader.Invoke2D($"FF_Stage5_{kernelsConfiguration}_B", X, Y, threadX, threadY);
							}
							var countArray = new int[planesPerDispatch];
							countBuffer.Download(countArray);

							int firstPlaneIndex = plane;
							bool nonzeroInThisBatch = countArray[0] != 0;
							if (planesPerDispatch > 1)
							{
								for (int i = 1; i < planesPerDispatch; i++)
								{
									// A plane joins the batch only if it is below i2 and falls in
									// the same block of 32 as the first plane, counted from
									// range.X minus 2. For example, with range.X 0 and first plane
									// 28, (28+2)/32 = 0 but (30+2)/32 = 1, so planes 30 and later
									// are left for the next dispatch.
									if (plane + i < i2 && (plane + i + 2 - range.X) / 32 == (firstPlaneIndex + 2 - range.X) / 32)
										nonzeroInThisBatch |= countArray[i] != 0;
								}
							}

							// The image is downloaded only when a counted plane is non-empty. The
							// copy is clamped to whichever of the buffer and GPUOutput.Data is
							// smaller.
							if (nonzeroInThisBatch)
							{
								// The buffer holds one packed uint per pixel; the image takes them as its RGBA bytes.
								var packed = new uint[cols * rows];
								dstBuffer1.Download(packed);
								System.Buffer.BlockCopy(packed, 0, p.SlicingRequest.GPUOutput.Data, 0, Math.Min(packed.Length * sizeof(uint), p.SlicingRequest.GPUOutput.Data.Length));
							}

							if (planesPerDispatch == 1)
							{
								// An empty plane is stored as null, and no conversion is done for
								// it.
								if (countArray[0] == 0)
									p.SlicingRequest.StorePlane(null, m);
								else
								{
									p.SlicingRequest.CPUInput1.ConvertFrom8_1(p.SlicingRequest.GPUOutput, powAA);
									p.SlicingRequest.StorePlane(p.SlicingRequest.CPUInput1, m);
								}
								p.ProgressReporter?.Increment();
								plane++;
							}
							else
							{
								// The eight CPU images are filled in parallel from the same
								// GPUOutput, each by its own converter. Slots whose count is zero
								// are skipped.
								Parallel.For(0, 8, (i) =>
								{
									if (countArray[i] == 0)
										return;

									switch (i)
									{
										case 0: p.SlicingRequest.CPUInput1.ConvertFrom8_1(p.SlicingRequest.GPUOutput, powAA); break;
										case 1: p.SlicingRequest.CPUInput2.ConvertFrom8_2(p.SlicingRequest.GPUOutput, powAA); break;
										case 2: p.SlicingRequest.CPUInput3.ConvertFrom8_3(p.SlicingRequest.GPUOutput, powAA); break;
										case 3: p.SlicingRequest.CPUInput4.ConvertFrom8_4(p.SlicingRequest.GPUOutput, powAA); break;
										case 4: p.SlicingRequest.CPUInput5.ConvertFrom8_5(p.SlicingRequest.GPUOutput, powAA); break;
										case 5: p.SlicingRequest.CPUInput6.ConvertFrom8_6(p.SlicingRequest.GPUOutput, powAA); break;
										case 6: p.SlicingRequest.CPUInput7.ConvertFrom8_7(p.SlicingRequest.GPUOutput, powAA); break;
										case 7: p.SlicingRequest.CPUInput8.ConvertFrom8_8(p.SlicingRequest.GPUOutput, powAA); break;
									}
								});

								for (int i = 0; i < planesPerDispatch; i++)
								{
									// The same block-of-32 test as above decides which slots are
									// stored. Slot i is stored as plane firstPlaneIndex + i, and
									// plane moves forward only when a slot is stored.
									if (plane < i2 && (plane + 2 - range.X) / 32 == (firstPlaneIndex + 2 - range.X) / 32)
									{
										if (countArray[i] == 0)
											p.SlicingRequest.StorePlane(null, m);
										else
										{
											SoftwareImage1 outer;
											switch (i)
											{
												case 0: outer = p.SlicingRequest.CPUInput1; break;
												case 1: outer = p.SlicingRequest.CPUInput2; break;
												case 2: outer = p.SlicingRequest.CPUInput3; break;
												case 3: outer = p.SlicingRequest.CPUInput4; break;
												case 4: outer = p.SlicingRequest.CPUInput5; break;
												case 5: outer = p.SlicingRequest.CPUInput6; break;
												case 6: outer = p.SlicingRequest.CPUInput7; break;
												case 7: outer = p.SlicingRequest.CPUInput8; break;
												default: continue;
											}
											p.SlicingRequest.StorePlane(outer, m);
										}
										p.ProgressReporter?.Increment();
										plane++;
									}
								}
							}
							encounteredNonZero |= nonzeroInThisBatch;
							// After a non-empty batch has been seen, the first empty batch ends
							// the whole method if OutputNumber is positive. The remaining planes,
							// the other outputs and any later slabs are all skipped.
							if (encounteredNonZero && !nonzeroInThisBatch && p.SlicingRequest.OutputNumber > 0)
								return;
						}
					}
				}

				if (p.SlicingRequest.StoreVolume)
				{
					uint[] volume = p.SlicingRequest.Volume;
					// With Unslab, the volume covers the full original depth, plus 4, packed 32
					// planes per uint. Otherwise it has this slab's ReducedS words.
					int targetSize = p.SlicingRequest.Unslab ? MemoryUtils.DivideUp(p.SlicingRequest.OriginalS + 4, 32) : p.ReducedS;
					if (p.SlicingRequest.Unslab)
					{
						// The unslabbed volume is created once and written back to the request, so
						// later slabs OR their bits into the same array.
						if (volume == null)
							volume = new uint[xSize * ySize * targetSize];
						uint[] volumeTemp = new uint[xSize * ySize * p.ReducedS];
						p.ReducedRasterBuffer.Download(volumeTemp);
						fixed (uint* pa = volumeTemp)
						fixed (uint* pb = volume)
						{
							// For each global plane i in [range.Z, range.Y), the bit is read at
							// the slab-local plane i - range.X and set at global plane i. ComputeZ
							// gives the word index and ComputeMask gives the bit.
							for (int i = range.Z; i < range.Y; i++)
							{
								int r1 = i - range.X;
								uint m1 = ComputeMask(r1);
								r1 = ComputeZ(r1);

								int r2 = ComputeZ(i);
								uint m2 = ComputeMask(i);
								for (int j = 0; j < ySize; j++)
								{
									for (int k = 0; k < xSize; k++)
									{
										// Both arrays are laid out x-fastest: k + xSize * (j +
										// ySize * word).
										if ((pa[k + xSize * (j + ySize * r1)] & m1) != 0)
											pb[k + xSize * (j + ySize * r2)] |= m2;
									}
								}
							}
						}
					}
					else
					{
						// Without Unslab, the array is replaced by this slab's buffer, so after
						// the loop the request holds the last slab's volume.
						volume = new uint[xSize * ySize * p.ReducedS];
						p.ReducedRasterBuffer.Download(volume);
					}
					p.SlicingRequest.Volume = volume;
				}

				if (p.SlicingRequest.StoreHeightMap)
				{
					int xSize1 = p.RawSizes.X;
					int ySize1 = p.RawSizes.Y;
					int xySize1 = xSize1 * ySize1;
					using var planePBuffer = new DX_Buffer_Structured<uint>(context, xySize1);
					using var planeMBuffer = new DX_Buffer_Structured<uint>(context, xySize1);

					p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, xSize1, ySize1), new Int4(0, 0, 0, p.ReducedS), range, p.StrideM4);
					using (UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW"))
					using (UAVBinding uav_planeP = UAVBinding.Generate(planePBuffer, shader, "planeP"))
					using (UAVBinding uav_planeM = UAVBinding.Generate(planeMBuffer, shader, "planeM"))
					using (CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals"))
					{
						shader.Invoke2D("FF_Stage5_C", xSize1, ySize1, 32, 32);
					}

					var planeP = new uint[xySize1];
					planePBuffer.Download(planeP);
					var planeM = new uint[xySize1];
					planeMBuffer.Download(planeM);

					// ZP starts at zero and takes the maximum. ZM starts at uint.MaxValue and
					// takes the minimum, so each map keeps the extreme value across all slabs.
					p.SlicingRequest.ZP ??= new HeightMap(new uint[xySize1], p.SlicingRequest.Results);
					if (p.SlicingRequest.ZM == null)
					{
						p.SlicingRequest.ZM = new HeightMap(new uint[xySize1], p.SlicingRequest.Results);
						fixed (uint* planeM1 = p.SlicingRequest.ZM.Data)
						{
							for (int i = 0; i < xySize1; i++)
								planeM1[i] = uint.MaxValue;
						}
					}

					fixed (uint* pp = planeP)
					fixed (uint* pp1 = p.SlicingRequest.ZP.Data)
					{
						for (int i = 0; i < xySize1; i++)
						{
							// A value of uint.MaxValue from the GPU is skipped, so it leaves the
							// accumulated value at that pixel unchanged.
							if (pp[i] != uint.MaxValue)
								pp1[i] = Math.Max(pp1[i], pp[i]);
						}
					}

					fixed (uint* pm = planeM)
					fixed (uint* pm1 = p.SlicingRequest.ZM.Data)
					{
						for (int i = 0; i < xySize1; i++)
						{
							if (pm[i] != uint.MaxValue)
								pm1[i] = Math.Min(pm1[i], pm[i]);
						}
					}
				}

				if (p.SlicingRequest.StoreTriangles)
				{
					// The inclusive slab range is used here, with W replaced by the slab index.
					Int4 range1 = ComputeInclusiveSlabRange(actualIndex, p);
					range1 = new Int4(range1.X, range1.Y, range1.Z, actualIndex);

					p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), range1, p.StrideM4);

					// The triangle table holds 16 ints per entry and is uploaded as-is for the
					// kernels.
					using (var trianglesBufferOffset = new DX_Buffer_Structured<int>(context, Triangles.Length * 16))
					using (var countOffsetBuffer = new DX_Buffer_Structured<int>(context, 1))
					{
						trianglesBufferOffset.Upload(Triangles.CombineUniformIntoArray(t => t));
						countOffsetBuffer.ClearUAV();

						using (UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW"))
						using (UAVBinding uav_countW = UAVBinding.Generate(countOffsetBuffer, shader, "countBufferCPU"))
						using (SRVBinding srv_trianglesR = SRVBinding.Generate(trianglesBufferOffset, shader, "trianglesBuffer"))
						using (CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals"))
						{
							// This first pass only counts triangles, so the vertex buffer can be
							// sized before anything is emitted.
							shader.Invoke2D("FF_Stage7_A", p.RawSizes.X, p.RawSizes.Y, 1024, 1);
						}

						var check = new int[1];
						countOffsetBuffer.Download(check);
						int triangleCount = check[0];
						// The counter is cleared again because FF_Stage7_B counts into it while it
						// writes vertices.
						countOffsetBuffer.ClearUAV();

						if (triangleCount > 0)
						{
							using (UAVBinding uav_rasterW = UAVBinding.Generate(p.ReducedRasterBuffer, shader, "rasterBufferW"))
							using (UAVBinding uav_countW = UAVBinding.Generate(countOffsetBuffer, shader, "countBufferCPU"))
							using (SRVBinding srv_trianglesR = SRVBinding.Generate(trianglesBufferOffset, shader, "trianglesBuffer"))
							using (CBVBinding<GPUFloodFillingArgs> cbv_globals = CBVBinding.Generate(p.FloodFillArgs, shader, "globals"))
							using (var verticesBufferOffset = new DX_Buffer_Raw<float>(context, triangleCount * 9))
							using (UAVBinding uav_verticesW = UAVBinding.Generate(verticesBufferOffset, shader, "verticesBuffer"))
							{
								shader.Invoke2D("FF_Stage7_B", p.RawSizes.X, p.RawSizes.Y, 1024, 1);

								var vertices = new float[9 * triangleCount];
								verticesBufferOffset.Download(vertices);

								p.SlicingRequest.Triangles.AddRange(vertices.SplitByIntoArray(3, v => v.ToVector3()));
							}
							// The second count is logged next to the first one for comparison.
							countOffsetBuffer.Download(check);
							RunningLog.Instance.WriteLine("Check {0}=={1}", triangleCount, check[0]);
						}
					}
					// Puts back the default arguments that use the exclusive slab range.
					p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), range, p.StrideM4);
				}
			}
		}
	}
}
