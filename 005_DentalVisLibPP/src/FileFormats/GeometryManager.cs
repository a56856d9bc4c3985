using System;
using Dental.Utils.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.FileFormats
{
	public class GeometryManager : AsyncGPUResourceManager<GeometryRegisterItem, Geometry>
	{
		private readonly Dictionary<string, GeometryFile> _readers = new Dictionary<string, GeometryFile>();
		private readonly MaterialManager _materials;
		private readonly TextureManager _textures;

		/// <summary>
		/// Starts the cache with a capacity argument of 32000 geometries.
		/// </summary>
		public GeometryManager(D3DApp target, DX_Device device, MaterialManager materials, TextureManager textures) : base(target, device, 32000)
		{
			InitFormats();

			// A mismatch is only logged; construction still goes on with both managers as given.
			if (!materials.TextureManagersMatch(textures))
				RunningLog.Instance.WriteLine("The texture managers are different.");

			_materials = materials;
			_textures = textures;
		}

		/// <summary>
		/// Target is null at this point when built by the base call with null, so both managers
		/// usually end up null and are resolved later from Target at load time.
		/// </summary>
		public GeometryManager() : base(null, null, 32000)
		{
			InitFormats();

			_materials = Target?.MaterialManager;
			_textures = Target?.TextureManager;
		}
		
		/// <summary>
		/// Keys are lower-case extensions without the dot, because GetFileAdapter lowercases and
		/// strips everything up to the last dot. Several extensions share one adapter instance.
		/// </summary>
		private void InitFormats()
		{
			var off = new OFF();
			_readers.Add("eoff", off);
			_readers.Add("off", off);

			var stl = new STL();
			_readers.Add("stl", stl);
			_readers.Add("stc", stl);
			_readers.Add("stp", stl);

			var obj = new OBJ();
			_readers.Add("obj", obj);

			var ply = new PLY();
			_readers.Add("ply", ply);
		}

		public const uint DefaultMaterialID = uint.MaxValue;

		public delegate T Constructor<out T>() where T : RendererBase;

		public static IEnumerable<string> EnumSupportedExtensions()
		{
			// Must stay in step with the keys registered in InitFormats.
			return new [] { ".eoff", ".off", ".stl", ".stc", ".stp", ".obj", ".ply" };
		}

		protected override async Task<bool> LoadAsyncNoLock(string fileName)
		{
			var file = GetFileAdapter(fileName);
			if (file == null)
				return false;

			// Adapters are shared, so these assignments also affect any other read using the same
			// adapter.
			file.MaterialManager = _materials ?? Target.MaterialManager;
			file.TextureManager = _textures ?? Target.TextureManager;

			try
			{
				var item = await file.Read(fileName, DefaultMaterialID);
				// indices must be recreated when (directly or after read) e.g.:
				// - the number of indices equals 0
				// - the vertices number differs from zero
				item?.RecreateIndices();
				// The registered item may hold null Data when the adapter returned null; this
				// still counts as success.
				var newItem = new GeometryRegisterItem { Data = item, FileName = fileName };
				RegisterNoLock(newItem);
				return true;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return false;
			}
		}
		
		public async Task<bool> Write(string source, Geometry g)
		{
			// create a new file using the extension of the source
			var file = GetFileAdapter(source);
			if (file == null)
				return false;

			try
			{
				var success = await file.Write(source, g);
				if (!success)
					return false;

				// An id of 0 means the file is not cached, so only the write is done.
				var id = GetIdsFromFile(source).ToSingleId();
				if (id != 0)
				{
					var item = await GetItemAsync(id);
					// update cached geometry
					var newGeometry = await UpdateFromFileAsync(item.Id, item.FileName);
					// update state of the cached geometry
					if (g.Centered)
						newGeometry.Center();
					else
						newGeometry.Uncenter();
				}
				return true;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
			return false;
		}

		public Task<bool> Write<T>(string source, T instance) where T : RendererBase
		{
			// Only vertices and optional indices are copied; materials and other renderer state
			// are not written.
			var g = new Geometry(source, false);
			g.Vertices.AddRange(instance.ExtVertices);
			if (instance.ExtIndices != null)
				g.Indices.AddRange(instance.ExtIndices);

			return Write(source, g);
		}

		private GeometryFile GetFileAdapter(string source)
		{
			// With no dot LastIndexOf gives -1, so the whole name is taken as the extension;
			// "model.STL" gives "stl".
			var extension = source.Substring(source.LastIndexOf('.') + 1).ToLowerInvariant();
			if (!_readers.ContainsKey(extension))
				return null;
			return _readers[extension];
		}

		public async Task<T> ReadAsync<T>(string source,
			D3DApp target,
			Constructor<T> ctor,
			bool center = false,
			bool cleanUp = false) where T : RendererBase
		{
			try
			{
				var geometry = await GetGeometryAsync(source, target, center, cleanUp);
				if (geometry == null)
					return null;
				return await geometry.ReadAsync(target, ctor);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		public async Task<T> ReadAsync<T>(
			Func<Geometry> source,
			D3DApp target,
			Constructor<T> ctor,
			bool center = false,
			bool cleanUp = false) where T : RendererBase
		{
			try
			{
				var geometry = GetGeometry(source, target, center, cleanUp);
				if (geometry == null)
					return null;
				return await geometry.ReadAsync(target, ctor);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Gets the geometry asynchronously.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="target">The target.</param>
		/// <param name="center">if set to <c>true</c> [center].</param>
		/// <param name="cleanUp">if set to <c>true</c> [remove geometry from list after load].</param>
		/// <param name="fakeIndices">if set to <c>true</c> [create fake indices].</param>
		/// <returns></returns>
		public async Task<Geometry> GetGeometryAsync(
			string source,
			D3DApp target = null,
			bool center = false,
			bool cleanUp = false,
			bool fakeIndices = false)
		{
			// The key is built by GeometryRegisterItem, so path case and rooting do not create
			// duplicates.
			var item = new GeometryRegisterItem { FileName = source };
			var file = GetFileAdapter(source);
			if (file == null)
				return null;

			// set material manager to get model materials
			file.MaterialManager = target?.MaterialManager;

			try
			{
				var id = GetIdsFromFile(source).ToSingleId();
				// Centering and index handling apply only to a fresh read; an already cached
				// geometry is returned in its cached state.
				if (id == 0)
				{
					var geometry = await file.Read(source, DefaultMaterialID);
					if (geometry != null)
					{
						// Fake indices are used only together with cleanUp, since such geometry is
						// not kept in the cache.
						if (fakeIndices & cleanUp)
							geometry.FakeIndices();
						else
							geometry.RecreateIndices();
					}

					if (center)
						geometry?.Center();
					else
						geometry?.Uncenter();

					item.Data = geometry;
					id = await RegisterAsync(item); // updates the id
				}
				var result = await GetUpdatedAsync(id);
				// Deleting resets id, but result was already taken, so the caller still gets the
				// geometry.
				if (cleanUp)
					// Delete the geometry copy that has been cached in Manager
					Delete(ref id);

				return result.Data;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Gets the geometry (synchronously).
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="target">The target.</param>
		/// <param name="center">if set to <c>true</c> [center].</param>
		/// <param name="cleanUp">if set to <c>true</c> [clean up].</param>
		/// <param name="fakeIndices">if set to <c>true</c> [create fake indices].</param>
		/// <returns></returns>
		public Geometry GetGeometry(Func<Geometry> source,
			D3DApp target = null,
			bool center = false,
			bool cleanUp = false,
			bool fakeIndices = false)
		{
			if (source == null)
				return null;

			try
			{
				// The geometry comes from the delegate and is never registered, so cleanUp only
				// selects the index mode here.
				var geometry = source.Invoke();
				if (geometry != null)
				{
					if (fakeIndices & cleanUp)
						geometry.FakeIndices();
					else
						geometry.RecreateIndices();
				}

				if (center)
					geometry?.Center();
				else
					geometry?.Uncenter();

				return geometry;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}
	}
}
