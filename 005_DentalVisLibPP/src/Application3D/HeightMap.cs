using System;
using System.Numerics;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// Height field from slicing: for every (i, j) cell of the slicing raster the k index of the
    /// surface, uint.MaxValue where the cell holds no surface. Sample turns a world (x, y) into the
    /// world height there.
    /// </summary>
    public class HeightMap
    {
        [JsonProperty] public uint[] Data;
        [JsonProperty] public int Width;
        [JsonProperty] public Matrix4x4 XYZ2IJK;
        [JsonProperty] public Matrix4x4 IJK2XYZ;

        [JsonConstructor]
        private HeightMap()
        {
        }

        public HeightMap(uint[] data, SlicingRequest.Result results)
        {
            Data = data;
            Width = results.EntireD.X;
            XYZ2IJK = results.XYZ2IJK_Mirrored;
            IJK2XYZ = results.IJK2XYZ_Mirrored;
        }

        public int Height => Width == 0 ? 0 : Data.Length / Width;

        /// <summary>
        /// World height at world (x, y), from the nearest cell; null outside the raster or where the
        /// cell holds no surface.
        /// </summary>
        public float? Sample(Vector2 xy)
        {
            var ijk = Vector3.Transform(new Vector3(xy, 0), XYZ2IJK);
            int i = (int)MathF.Round(ijk.X);
            int j = (int)MathF.Round(ijk.Y);
            if (i < 0 || j < 0 || i >= Width || j >= Height)
                return null;
            uint k = Data[j * Width + i];
            if (k == uint.MaxValue)
                return null;
            return Vector3.Transform(new Vector3(i, j, k), IJK2XYZ).Z;
        }

        /// <summary>
        /// Stores the height map as JSON, to be read again by ReadAsync.
        /// </summary>
        public Task<bool> WriteAsync(LTSFile file) => file.WriteFileAsync(JsonConvert.SerializeObject(this));

        /// <summary>
        /// Reads a height map stored as JSON; null when the file holds none.
        /// </summary>
        public static async Task<HeightMap> ReadAsync(LTSFile file)
        {
            var json = await file.ReadTextFileAsync(noThrow: true);
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject<HeightMap>(json);
        }
    }
}
