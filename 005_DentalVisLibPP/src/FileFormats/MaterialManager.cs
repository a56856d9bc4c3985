using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Vortice.Mathematics;

namespace Dental.VisLibPP.FileFormats
{
	public class MaterialManager : AsyncGPUResourceManager<RegisterItem<PerMaterial>, PerMaterial>
	{
		private readonly TextureManager _textures;

		public MaterialManager(D3DApp target, DX_Device device, TextureManager textures) :
			base(target, device, 256)
		{
			_textures = textures;
		}

		public async Task LoadMTL(LTSFolder folder, string path, string tag = "")
		{
			try
			{
				// Leading "./" or ".\" are stripped so the path is relative to folder.
				path = path.Replace("./", string.Empty);
				path = path.Replace(".\\", string.Empty);
				if (!await DataStorage.IsFilePresent(folder, path))
					return;
				var file = await folder.GetFileAsync(path);
				var contents = await file.ReadTextFileAsync();
				await ParseContentAsync(folder.Path.ToLowerInvariant().MakeFolderPath(), contents, tag);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
		}

		private async Task<bool> ParseContentAsync(string folder, string contents, string tag)
		{
			// Textures go through Target's manager, not _textures; with no Target every texture id
			// is 0.
			var textureManager = Target?.TextureManager;

			// filter out all #-starting comments

			contents = Regex.Replace(contents, "#.*\\n", "\n");
			contents = Regex.Replace(contents, "#.*", "");

			// Lowercasing makes keywords case-insensitive but also lowercases material and texture
			// file names.
			var lines = contents.ToLowerInvariant().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			PerMaterial? material = null;
			var matName = string.Empty;
			var isAnythingLoaded = false;

			foreach (var line in lines)
			{
				var tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 0)
				{
					continue;
				}

				switch (tokens[0])
				{
					// http://paulbourke.net/dataformats/mtl/
					//
					// #            	-- comment
					// newmtl m0    	-- start a new material
					// Ka 0.329 0.9 0.9	-- color of the ambient reflectivity of the mate
					// Kd 0 0.144 0.296	-- color of the diffuse reflectivity of the material
					// Ks 0.500 0.500 0.500
					// tr 0             -- a complement of the dissolve factor for a material [ transparency=(1-dissolveFactor) ]
					// d 1              -- dissolve factor (opacity)
					// ns 250.000000    -- Specular exponent > ks
					// Sharpness 150?
					// illum 6          -- illumination model: color × (Ka + Kd × Max(N • L,0)) + Ks × Max(N • H,0)N
					//						0. Color on and Ambient off
					//						1. Color on and Ambient on
					//						2. Highlight on
					//						3. Reflection on and Ray trace on
					//						4. Transparency: Glass on
					//					    Reflection: Ray trace on
					//						5. Reflection: Fresnel on and Ray trace on
					//						6. Transparency: Refraction on
					//					    Reflection: Fresnel off and Ray trace on
					//						7. Transparency: Refraction on
					//						Reflection: Fresnel on and Ray trace on
					//						8. Reflection on and Ray trace off
					//						9. Transparency: Glass on
					//						Reflection: Ray trace off
					//						10. Casts shadows onto invisible surfaces
					// map_ka
					// map_kd
					// map_ks
					// map_ns
					// map_d
					// map_bump
					// bump
					// map_decal
					// disp
					// refl

					case "newmtl":
						// A material is registered only when the next "newmtl" or the end of input
						// is reached, because its values come from the lines in between.
						if (material != null)
						{
							// register the previous material before starting a new one
							var item = new RegisterItem<PerMaterial>{ Data = material.Value, FileName = matName };
							if (tag != string.Empty)
								item.Tags.Add(tag);
							RegisterNoLock(item);
							isAnythingLoaded = true;
						}

						material = new PerMaterial();
						// A "newmtl" line with no name throws IndexOutOfRangeException, which
						// reaches the caller through LoadMTL's handler.
						matName = tokens[1];

						break;

					case "ka":
						if (material != null)
						{
							// PerMaterial is a struct inside a nullable, so each field change
							// edits a copy and stores it back.
							var copy = material.Value;
							var r = FileFormatsUtils.ParseFailSafeF(tokens[1]);
							var g = FileFormatsUtils.ParseFailSafeF(tokens[2]);
							var b = FileFormatsUtils.ParseFailSafeF(tokens[3]);
							copy.Ambient = new Color3(r, g, b);
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "kd":
						if (material != null)
						{
							var copy = material.Value;
							var r = FileFormatsUtils.ParseFailSafeF(tokens[1]);
							var g = FileFormatsUtils.ParseFailSafeF(tokens[2]);
							var b = FileFormatsUtils.ParseFailSafeF(tokens[3]);
							copy.DiffuseFront = new Color3(r, g, b);
							// The back-face colour is always derived from the front colour, never
							// read from the file.
							copy.DiffuseBack = copy.DiffuseFront.Invert();
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "ks":
						if (material != null)
						{
							var copy = material.Value;
							var r = FileFormatsUtils.ParseFailSafeF(tokens[1]);
							var g = FileFormatsUtils.ParseFailSafeF(tokens[2]);
							var b = FileFormatsUtils.ParseFailSafeF(tokens[3]);
							copy.Specular = new Color3(r, g, b);
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "tr":
					// "tr" and "d" both write Opacity; "tr" is stored as 1 - value.
					case "d":
						if (material != null)
						{
							var copy = material.Value;
							var opacity = FileFormatsUtils.ParseFailSafeF(tokens[1]);
							copy.Opacity = tokens[0] == "tr" ? 1 - opacity : opacity;
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "ns":
					case "sharpness":
						if (material != null)
						{
							var copy = material.Value;
							var power = FileFormatsUtils.ParseFailSafeF(tokens[1]);
							copy.SpecularPower = power;
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "map_kd":
					case "decal":
						if (material != null)
						{
							// The last token is used so texture options placed before the file
							// name are skipped.
							var textureFileName = folder + tokens.Last();
							
							var copy = material.Value;
							var textureId = textureManager == null ? 0 : (await textureManager.LoadOnceAndGetAsync(textureFileName)).ToSingleId();
							// With no texture manager the id stays 0 and no tag is added.
							textureManager?.AddTag(textureId, tag);
							copy.TextureID = textureId;
							material = copy;
						}
						else
						{
							throw new NullReferenceException("MTLManager: no instance to set value of the parameter.");
						}
						break;

					case "ni":
					case "tf":
					case "ke":
					case "illum":
						RunningLog.Instance.WriteLine(string.Format("MTLManager: no support of '{0}' command", tokens[0]));
						break;

					default:
						// Any unknown keyword aborts the whole parse; materials registered before
						// it stay registered.
						throw new Exception(string.Format("MTLManager: command '{0}' is not recognized", tokens[0]));
				}
			}

			// no more lines
			if (material != null)
			{
				var item = new RegisterItem<PerMaterial>{ Data = material.Value, FileName = matName };
				if (tag != string.Empty)
					item.Tags.Add(tag);
				RegisterNoLock(item);
				isAnythingLoaded = true;
			}

			return isAnythingLoaded;
		}

		protected override async Task<bool> LoadAsyncNoLock(string fileName)
		{
			var folder = Path.GetDirectoryName(fileName).MakeFolderPath();
			var file = await (await LTSFolder.GetFolderFromPathAsync(fileName)).GetFileAsync(fileName);
			// The file name itself is the tag, so all materials from one file can be found
			// together.
			return await ParseContentAsync(folder, await file.ReadTextFileAsync(), fileName);
		}

		public bool TextureManagersMatch(TextureManager other)
		{
			return other == _textures;
		}
	}
}
