/*
 * Draws cylinders, one per instance, by scaling and orienting a shared unit cylinder mesh between
 * two points. Each instance's xyz pair gives the axis end points, and the start W sets the
 * cross-section scale. The class converts instances to and from a 36-byte binary record and a
 * hex-float text form. It matches the cone renderer except that text input always gets YShrink 1
 * and there is no Fix helper.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
    /// <summary>
    /// Instance data is (start point plus W, end point plus W), stored by the base class together
    /// with a material ID.
    /// </summary>
    public class MaterialCylindersRenderer : MaterialInstancedRenderer<(
		Vector4 posR0,
		Vector4 posR1)>
    {
		int _tessellation = 32;
		public MaterialCylindersRenderer ( D3DApp target ) : base ( target, target.CylinderGeometry.Value ) {
		}

		/// <summary>
		/// $renderer tessellation int 32 Cone tessellation
		/// </summary>
		public int Tessellation {
			get => _tessellation;
			set {
				if ( _tessellation == value )
					return;
				_tessellation = value;
				GenerateoverriddenBuffers ();
			}
		}

		/// <summary>
		/// A count of 32 drops the override and returns to the constructor's shared
		/// CylinderGeometry. Any other count generates and installs a private mesh.
		/// </summary>
		void GenerateoverriddenBuffers () {
			if ( _tessellation != 32 ) {
				GeometricPrimitives.GenerateCylinder ( out var vs, out var es, 1, 1, Colors.White,
					_tessellation, true );
				SetOverriddenBuffers ( vs, es );
			} else {
				SetOverriddenBuffers ( null, null );
			}
		}

		/// <summary>
		/// For start (1,0,0,0.5) and end (1,0,4,0.5): the length is 4, the unit Y axis is turned
		/// onto +Z, and the mesh is moved to x=1, giving a 4-long cylinder scaled by 0.5 across.
		/// </summary>
		protected override void TransformInstance ( ref MaterialT i, ref Matrix4x4 mV, ref Matrix4x4 mN ) {
			var pos0 = i.Data.posR0.XYZ ();
			var dir = ( i.Data.posR1.XYZ () - pos0 );
			var l = dir.Length ();
			mV = Matrix4x4.CreateScale ( i.Data.posR0.W, l, i.Data.posR0.W )
				* RotateFromTo ( Vector3.UnitY, dir )
				* Matrix4x4.CreateTranslation ( pos0 );
			Vertex.GetNormalTransformation ( ref mV, out mN );

		}

		/// <summary>
		/// Nine 4-byte fields: start xyzw, end xyzw, material ID.
		/// </summary>
		public override int GetDataSize () {
			return 36;
		}
		public override void SerializeData ( MaterialT data, List<byte> bytes ) {
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR0.X ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR0.Y ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR0.Z ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR0.W ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR1.X ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR1.Y ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR1.Z ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.Data.posR1.W ) );
			bytes.AddRange ( BitConverter.GetBytes ( data.MaterialID ) );
		}

		public override MaterialT DeserializeData ( byte[] bytes, int pos ) {
			var p0x = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p0y = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p0z = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p0w = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p1x = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p1y = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p1z = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var p1w = BitConverter.ToSingle ( bytes, pos ); pos += 4;
			var mi = BitConverter.ToInt32 ( bytes, pos ); pos += 4;
			// YShrink is derived from end W over start W here, unlike the text path below, which
			// fixes it at 1.
			return new MaterialT (
				( new Vector4 ( p0x, p0y, p0z, p0w ), new Vector4 ( p1x, p1y, p1z, p1w ) ), mi, -1, 0, p1w / p0w );
		}

		/// <summary>
		/// Every 8 hex characters become one float and every 8 floats become one instance, with
		/// material ID 0 and no shrink.
		/// </summary>
		protected override IEnumerable<MaterialT> InternalDeserializeFromText ( string s ) {
			return s.SplitByIntoArray ( 8, i => Conversions.AsHexFloat ( new string ( i ) ) ?? 0 )
			.SplitByIntoArray ( 8, p => new MaterialT (
				( new Vector4 ( p[0], p[1], p[2], p[3] ), new Vector4 ( p[4], p[5], p[6], p[7] ) ),
				0, -1, 0, 1 ) );
		}

		protected override void TransformData ( ref MaterialT input, ref Matrix4x4 mv,
			out (Vector4 posR0, Vector4 posR1) output ) {
			output = ( default, default );
			input.Data.posR0.TransformCoordinate3 ( ref mv, out output.posR0 );
			input.Data.posR1.TransformCoordinate3 ( ref mv, out output.posR1 );
		}

		public override string GetTypeString () {
			return "MaterialCylindersRenderer";
		}
	}
}
