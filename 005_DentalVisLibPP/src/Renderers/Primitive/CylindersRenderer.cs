/*
 * Draws many cylinders in one instanced batch, each instance a pair of Vector4s: center.XYZ is one
 * end, size.XYZ the other end and center.W the radius. TransformInstance turns a pair into the
 * matrix that stretches the cylinder geometry between the two ends. The serialize methods pack the
 * same eight floats as 32 bytes, or parse them from hex text. The Tessellation setter switches
 * between the target's shared cylinder geometry and a private one.
 */
using Dental.Utils;
using System.Collections.Generic;
using Vortice.Mathematics;
using System.Numerics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.DirectX;
using System;
using Vortice.DXGI;
using Vortice.Direct3D11;
using Dental.Utils.Core;

namespace Dental.VisLibPP.Renderers.Primitive
{
    public class CylindersRenderer : InstancedRenderer<(Vector4 center, Vector4 size)>
    {
        private int _tessellation;
        public CylindersRenderer(D3DApp target) : base(target, target.CylinderGeometry.Value)
        {
            _tessellation = 32;
        }
        public int Tessellation
        {
            get
            {
                return _tessellation;
            }
            set
            {
                if (_tessellation == value)
                    return;
                _tessellation = value;
                GenerateOverriddenBuffers();
            }
        }
        private void GenerateOverriddenBuffers()
        {
            // Any count other than 32, the starting value, gets its own cylinder of height 1 and
            // radius 1; 32 passes null buffers instead.
            if (_tessellation != 32)
            {
                GeometricPrimitives.GenerateCylinder(out var vertices, out var indices,
                    1.0f, 1.0f, Colors.White, _tessellation);
                SetOverriddenBuffers(vertices, indices);
            }
            else
            {
                SetOverriddenBuffers(null, null);
            }
        }
        /// <summary>
        /// Example: center (0,0,0,0.5) and size (0,3,0) give scale (0.5,3,0.5), no rotation and no
        /// translation. size.W is not used here, and yShrink is always 1.
        /// </summary>
        protected override void TransformInstance(ref (Vector4 center, Vector4 size) i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
        {
            var center = i.center.XYZ();
            var ca = i.size.XYZ() - center;
            mV = Matrix4x4.CreateScale(i.center.W, ca.Length(), i.center.W) *
                 RotateFromTo(Vector3.UnitY, ca) *
                 Matrix4x4.CreateTranslation(center);
            Vertex.GetNormalTransformation(ref mV, out mN);
            yShrink = 1.0f;
        }
        public override int GetDataSize()
        {
            // Eight floats of four bytes each, matching the write order of SerializeData and the
            // reads in DeserializeData.
            return 8 * 4;
        }
        public override void SerializeData((Vector4 center, Vector4 size) data, List<byte> bytes)
        {
            // BitConverter uses the machine's byte order, so the bytes read back correctly only on
            // a machine with the same order.
            bytes.AddRange(BitConverter.GetBytes(data.center.X));
            bytes.AddRange(BitConverter.GetBytes(data.center.Y));
            bytes.AddRange(BitConverter.GetBytes(data.center.Z));
            bytes.AddRange(BitConverter.GetBytes(data.center.W));
            bytes.AddRange(BitConverter.GetBytes(data.size.X));
            bytes.AddRange(BitConverter.GetBytes(data.size.Y));
            bytes.AddRange(BitConverter.GetBytes(data.size.Z));
            bytes.AddRange(BitConverter.GetBytes(data.size.W));
        }
        public override (Vector4 center, Vector4 size) DeserializeData(byte[] bytes, int pos)
        {
            (Vector4 center, Vector4 size) result;
            float x = BitConverter.ToSingle(bytes, pos); pos += 4;
            float y = BitConverter.ToSingle(bytes, pos); pos += 4;
            float z = BitConverter.ToSingle(bytes, pos); pos += 4;
            float w =  BitConverter.ToSingle(bytes, pos); pos += 4;
            result.center = new(x, y, z, w);
            x = BitConverter.ToSingle(bytes, pos); pos += 4;
            y = BitConverter.ToSingle(bytes, pos); pos += 4;
            z = BitConverter.ToSingle(bytes, pos); pos += 4;
            w = BitConverter.ToSingle(bytes, pos); pos += 4;
            result.size = new(x, y, z, w);
            return result;
        }
        protected override IEnumerable<(Vector4 center, Vector4 size)> InternalDeserializeFromText(string s)
        {
            // Cuts the text into 8-character hex floats, with any unparseable chunk becoming 0,
            // then groups every eight floats into one instance in SerializeData order.
            var floats = s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0.0f);
            return floats.SplitByIntoArray(8, p => (new Vector4(p[0], p[1], p[2], p[3]), new Vector4(p[4], p[5], p[6], p[7])));
        }
        protected override void TransformData(ref (Vector4 center, Vector4 size) input, ref Matrix4x4 mv, out (Vector4 center, Vector4 size) output)
        {
            output = new();
            input.center.TransformCoordinate3(ref mv, out output.center);
            input.size.TransformCoordinate3(ref mv, out output.size);
        }
        public override string GetTypeString()
        {
            return "CylindersRenderer";
        }
    }
}
