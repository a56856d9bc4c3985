using System;
using Nito.AsyncEx;
using System.Numerics;



namespace Dental.CAD.Tools.CMDT
{
	/// <summary>
	/// Class that represents guidance tooth object.
	///[Expected input]
	/// 1. 3 points on the tooth defining the gingival margin.
	/// 
	/// </summary>
	public class GuidanceTooth3P
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		public GuidanceTooth3P(Vector3 f1, Vector3 f2, Vector3 f3)
		{
			this.F1 = f1;
			this.F2 = f2;
			this.F3 = f3;

			// Calc alone sets IsValid, after F1 to F3 are assigned.
			this.IsValid = this.Calc();
		}

        /// <summary>
        /// If the parameters are fine and the guidance tooth is valid.
        /// </summary>
        public bool IsValid { get; private set; }

		/// <summary>
		/// The F1.
		/// </summary>
		public Vector3 F1 { get; private set; }

		/// <summary>
		/// The F2.
		/// </summary>
		public Vector3 F2 { get; private set; }
		
		/// <summary>
		/// The F3.
		/// </summary>
		public Vector3 F3 { get; private set; }
		
		/// <summary>
		/// s1.
		/// </summary>
		public float s1 { get; private set; }
		
		/// <summary>
		/// s2.
		/// </summary>
		public float s2 { get; private set; }
		
		/// <summary>
		/// s3.
		/// </summary>
		public float s3 { get; private set; }

		/// <summary>
		/// Angle on the XZ plane.
		/// </summary>
		public float w12xzr { get; private set; }
		/// <summary>
		/// Angle on the XZ plane.
		/// </summary>
		public float w23xzr { get; private set; }
		/// <summary>
		/// Angle on the XZ plane.
		/// </summary>
		public float w31xzr { get; private set; }
		/// <summary>
		/// Angle on the XY plane.
		/// </summary>
		public float w12xyr { get; private set; }
		/// <summary>
		/// Angle on the XY plane.
		/// </summary>
		public float w23xyr { get; private set; }
		/// <summary>
		/// Angle on the XY plane.
		/// </summary>
		public float w31xyr { get; private set; }
		
		/// <summary>
		/// The angle between the X-Y plane.
		/// </summary>
		public float w12xye { get; private set; }
		/// <summary>
		/// The angle between the X-Y plane.
		/// </summary>
		public float w23xye { get; private set; }
		/// <summary>
		/// The angle between the X-Y plane.
		/// </summary>
		public float w31xye { get; private set; }

		/// <summary>
		/// Compute.
		/// </summary>
		private bool Calc()
		{
			// Every result starts as NaN, so any value the steps below fail to produce stays NaN.
			w23xye = w31xye = w12xye = w31xyr = w23xyr = w12xyr = w31xzr = w23xzr = w12xzr = s3 = s2 = s1 = float.NaN;
			s1 = (float)Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Y - F1.Y) * (F2.Y - F1.Y) + (F2.Z - F1.Z) * (F2.Z - F1.Z));
			s2 = (float)Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Y - F2.Y) * (F3.Y - F2.Y) + (F3.Z - F2.Z) * (F3.Z - F2.Z));
			s3 = (float)Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Y - F3.Y) * (F1.Y - F3.Y) + (F1.Z - F3.Z) * (F1.Z - F3.Z));
			// 57.295776 is 180/π, so the angle is in degrees. The edge's length in XZ divided by
			// its full length gives the tilt out of the XZ plane, between 0 and 90. For F1=(0,0,0)
			// and F2=(1,1,0), s1≈1.414 and acos(1/1.414)=45°. If F1 equals F2, both roots are 0
			// and the result is NaN.
			w12xzr = 57.295776f * (float)Math.Acos(Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Z - F1.Z) * (F2.Z - F1.Z)) / Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Y - F1.Y) * (F2.Y - F1.Y) + (F2.Z - F1.Z) * (F2.Z - F1.Z)));
			// Acos gives no sign, so the sign is set from the Y order of the two points. With the
			// example points, F2 is higher, so the angle stays positive.
			if (F1.Y > F2.Y)
				w12xzr *= -1;
			w23xzr = 57.295776f * (float)Math.Acos(Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Z - F2.Z) * (F3.Z - F2.Z)) / Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Y - F2.Y) * (F3.Y - F2.Y) + (F3.Z - F2.Z) * (F3.Z - F2.Z)));
			if (F2.Y > F3.Y)
				w23xzr *= -1;
			w31xzr = 57.295776f * (float)Math.Acos(Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Z - F3.Z) * (F1.Z - F3.Z)) / Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Y - F3.Y) * (F1.Y - F3.Y) + (F1.Z - F3.Z) * (F1.Z - F3.Z)));
			if (F1.Y > F3.Y)
				w31xzr *= -1;
			// The same method on the XY plane, signed by Z. With the example points, the edge lies
			// in XY, so the angle is acos(1)=0°.
			w12xyr = 57.295776f * (float)Math.Acos(Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Y - F1.Y) * (F2.Y - F1.Y)) / Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Y - F1.Y) * (F2.Y - F1.Y) + (F2.Z - F1.Z) * (F2.Z - F1.Z)));
			if (F1.Z > F2.Z)
				w12xyr *= -1;
			w23xyr = 57.295776f * (float)Math.Acos(Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Y - F2.Y) * (F3.Y - F2.Y)) / Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Y - F2.Y) * (F3.Y - F2.Y) + (F3.Z - F2.Z) * (F3.Z - F2.Z)));
			if (F2.Z > F3.Z)
				w23xyr *= -1;
			w31xyr = 57.295776f * (float)Math.Acos(Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Y - F3.Y) * (F1.Y - F3.Y)) / Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Y - F3.Y) * (F1.Y - F3.Y) + (F1.Z - F3.Z) * (F1.Z - F3.Z)));
			if (F1.Z > F3.Z)
				w31xyr *= -1;
			// The X component over the length in XY gives 0 to 180. Points with the same X and Y
			// give NaN even when their Z differs.
			w12xye = 57.295776f * (float)Math.Acos((F2.X - F1.X) / Math.Sqrt((F2.X - F1.X) * (F2.X - F1.X) + (F2.Y - F1.Y) * (F2.Y - F1.Y)));
			// The angle is folded into 0 to 90, so an edge that runs toward -X gives the same
			// value as one toward +X.
			if (w12xye > 90)
				w12xye = 180 - w12xye;
			if (F1.Y > F2.Y)
				w12xye *= -1;
			w23xye = 57.295776f * (float)Math.Acos((F3.X - F2.X) / Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Y - F2.Y) * (F3.Y - F2.Y)));
			if (w23xye > 90)
				w23xye = 180 - w23xye;
			if (F2.Y > F3.Y)
				w23xye *= -1;
			w31xye = 57.295776f * (float)Math.Acos((F1.X - F3.X) / Math.Sqrt((F1.X - F3.X) * (F1.X - F3.X) + (F1.Y - F3.Y) * (F1.Y - F3.Y)));
			if (w31xye > 90)
				w31xye = 180 - w31xye;
			if (F1.Y > F3.Y)
				w31xye *= -1;

			return true;
		}
	}
}
