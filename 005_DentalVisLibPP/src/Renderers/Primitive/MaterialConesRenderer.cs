/*
 * Draws a set of cones, one per instance, by scaling and orienting a shared unit cylinder mesh.
 * Each instance holds two Vector4 values: the xyz of each is an end point and the W values are
 * carried alongside. The start W sets the cross-section scale, and the ratio of end W to start W
 * is passed on as YShrink. The class converts instances to and from a 36-byte binary record and a
 * hex-float text form. Fix turns that text form into the binary layout that DeserializeFromBinary
 * reads.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
    /// <summary>
    /// Data is the pair (start point plus W, end point plus W); the base class stores these per
    /// instance with a material ID.
    /// </summary>
    public class MaterialConesRenderer : MaterialInstancedRenderer<(
		Vector4 posR0,
		Vector4 posR1)>
	{
		/// <summary>
		/// 32 is the value at which the shared CylinderGeometry from the constructor is used
		/// without an override.
		/// </summary>
		int _tessellation = 32;
		public MaterialConesRenderer ( D3DApp target ) : base ( target, target.CylinderGeometry.Value ) {
		}

		/// <summary>
		/// $renderer tessellation int 32 Cone tessellation
		/// </summary>
		public int Tessellation {
			get => _tessellation;
			// Setting the current value again returns early, so the mesh is not rebuilt.
			set {
				if ( _tessellation == value )
					return;
				_tessellation = value;
				GenerateoverriddenBuffers ();
			}
		}

		void GenerateoverriddenBuffers () {
			// Any count other than 32 builds a private cylinder mesh; 32 clears the override so
			// the base class falls back to the constructor's geometry.
			if ( _tessellation != 32 ) {
				GeometricPrimitives.GenerateCylinder ( out var vs, out var es, 1, 1, Colors.White,
					_tessellation, true );
				SetOverriddenBuffers ( vs, es );
			} else {
				SetOverriddenBuffers ( null, null );
			}
		}

		/// <summary>
		/// Maps the unit cylinder onto the instance by scaling, then rotating, then translating.
		/// For start (0,0,0,2) and end (0,3,0,1), the cylinder is scaled by 2 across and 3 along Y,
		/// is not rotated because the direction is already +Y, and stays at the origin.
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
		/// Eight 4-byte floats plus a 4-byte material ID; this must match what Serialize writes and
		/// what DeserializeData reads.
		/// </summary>
		public override int GetDataSize () {
			return 36;
		}
		public override void SerializeData ( MaterialT data, List<byte> bytes ) {
			Serialize ( data, bytes );
		}

		/// <summary>
		/// Field order is start xyzw, end xyzw, then material ID.
		/// </summary>
		static void Serialize ( MaterialT data, List<byte> bytes ) {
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
			// RendererID -1 and ZBias 0 are used, and YShrink is rebuilt from the two W values, so
			// it is not stored in the record.
			return new MaterialT (
				( new Vector4 ( p0x, p0y, p0z, p0w ), new Vector4 ( p1x, p1y, p1z, p1w ) ), mi, -1, 0, p1w / p0w );
		}

		/// <summary>
		/// Cuts the string into 8-character chunks, parses each as a hex float (0 if parsing
		/// fails), and groups every 8 floats into one instance. Material ID is 0 and YShrink is end
		/// W divided by start W.
		/// </summary>
		static IEnumerable<MaterialT> Deserialize ( string s )
			=> s.SplitByIntoArray ( 8, i => Conversions.AsHexFloat ( new string ( i ) ) ?? 0 )
			.SplitByIntoArray ( 8, p => new MaterialT (
				( new Vector4 ( p[0], p[1], p[2], p[3] ), new Vector4 ( p[4], p[5], p[6], p[7] ) ),
				0, -1, 0, p[7] / p[3] ) )
			.ToArray ();

		protected override IEnumerable<MaterialT> InternalDeserializeFromText ( string s )
			=> Deserialize ( s );

		protected override void TransformData ( ref MaterialT input, ref Matrix4x4 mv, out (
		Vector4 posR0,
		Vector4 posR1) output ) {
			// The out tuple is assigned first so both fields can be passed on as out arguments.
			output = ( default, default );
			input.Data.posR0.TransformCoordinate3 ( ref mv, out output.posR0 );
			input.Data.posR1.TransformCoordinate3 ( ref mv, out output.posR1 );
		}

		public override string GetTypeString () {
			return "MaterialConesRenderer";
		}
		/// <summary>
		/// Produces the same layout as SerializeToBinary: a byte 1, an Int32 count, then one
		/// 36-byte record per instance parsed from the text.
		/// </summary>
		public static byte[] Fix ( string s ) {
			var ls = Deserialize ( s ).ToList ();
			var bytes = new List<byte> ();
			const int structLength = 4 + 4 + 1;
			var newCapacityToBe = ls.Count * structLength + sizeof ( Int32 ) + 1;
			// Grows capacity ahead of the appends; the byte count written is set by Serialize
			// alone.
			bytes.Capacity += newCapacityToBe;
			bytes.Add ( 1 );
			bytes.AddRange ( BitConverter.GetBytes ( ls.Count ) );
			foreach ( var data in ls ) {
				Serialize ( data, bytes );
			}

			return bytes.ToArray ();
		}
	}
}
