/*
 * Draws many spheres in one instanced pass; each instance is a Vector4 plus a material ID, with
 * XYZ as the centre and W as a uniform scale. The geometry comes from the application's shared
 * sphere mesh. Setting Tessellation to anything other than 10 builds a private sphere and hands it
 * to the base class as override buffers. Each instance's matrix comes from TransformInstance.
 * Instances round-trip through a fixed 20-byte binary record or a hex text form.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX.Utils;
using System.Numerics;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
    public class MaterialSpheresRenderer : MaterialInstancedRenderer<Vector4>
    {
        int _tessellation;
        public MaterialSpheresRenderer(D3DApp target) : base(target, target.SphereGeometry.Value)
        {
            _tessellation = 10;
        }

        public int Tessellation
        {
            get => _tessellation;
            set
            {
                if (_tessellation == value)
                    return;
                _tessellation = value;
                GenerateoverriddenBuffers();
            }
        }
        /// <summary>
        /// At 10 the override is cleared with nulls, so the mesh passed in the constructor is used.
        /// Any other value generates a white sphere of size 1 at that tessellation.
        /// </summary>
        void GenerateoverriddenBuffers()
        {
            if (_tessellation == 10)
                SetOverriddenBuffers(null, null);
            else
            {
                GeometricPrimitives.GenerateSphere(out var v, out var ii, Colors.White, 1.0f, _tessellation, true);
                SetOverriddenBuffers(v, ii);
            }
        }
        protected override void TransformInstance(ref MaterialT i, ref Matrix4x4 mV, ref Matrix4x4 mN)
        {
            var m = Matrix4x4.CreateRotationX(MathF.PI / 2);
            // Row-vector order: rotate a quarter turn about X, then scale by W, then move to XYZ.
            // For example, Data (1,2,3,0.5) gives a half-size sphere centred at (1,2,3).
            mV = m * Matrix4x4.CreateScale(i.Data.W) * Matrix4x4.CreateTranslation(i.Data.XYZ());
            // The normal matrix is derived from the finished mV, so it includes the scale and
            // rotation.
            DirectX.Vertex.GetNormalTransformation(ref mV, out mN);
        }
        /// <summary>
        /// Must match SerializeData: four floats and one int, 4 bytes each.
        /// </summary>
        public override int GetDataSize() => 20;
        public override void SerializeData(MaterialT data, List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(data.Data.X));
            bytes.AddRange(BitConverter.GetBytes(data.Data.Y));
            bytes.AddRange(BitConverter.GetBytes(data.Data.Z));
            bytes.AddRange(BitConverter.GetBytes(data.Data.W));
            bytes.AddRange(BitConverter.GetBytes(data.MaterialID));
        }
        public override MaterialT DeserializeData(byte[] bytes, int pos)
        {
            // Fields are read in the order SerializeData writes them, so 20 bytes must remain from
            // pos.
            float x = BitConverter.ToSingle(bytes, pos); pos += 4;
            float y = BitConverter.ToSingle(bytes, pos); pos += 4;
            float z = BitConverter.ToSingle(bytes, pos); pos += 4;
            float w = BitConverter.ToSingle(bytes, pos); pos += 4;
            int m = BitConverter.ToInt32(bytes, pos); pos += 4;
            return new MaterialT(new Vector4(x, y, z, w), m);
        }
        protected override IEnumerable<MaterialT> InternalDeserializeFromText(string s)
        {
            // Every 8 characters are read as one hex float, and a float that yields no value
            // becomes 0. Every 4 floats form one instance with material 0, so 32 characters make
            // one sphere.
            return s.SplitByIntoArray(8, i => new string(i).AsHexFloat().GetValueOrDefault()).SplitByIntoArray(4, p => new MaterialT(p.ToVector4(), 0));
        }

        protected override void TransformData(ref MaterialT input, ref Matrix4x4 mv, out Vector4 output)
        {
            input.Data.TransformCoordinate3(ref mv, out output);
        }
        public override string GetTypeString()
        {
            return "MaterialSpheresRenderer";
        }

    }
}
