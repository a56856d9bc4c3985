/*
 * Holds two geometry helpers for jaw coordinates. CoordCorrection.Correct handles lower-jaw points
 * by rotating them in the X-Z plane about a pivot on the Z axis. The pivot height and angle table
 * depend on the articulator type, and the angle is linearly interpolated from the table by a
 * fractional step. Upper-jaw points and unhandled articulator types come back unchanged.
 * GuidanceTooth2P derives the distance between two points and three inclination angles in degrees
 * when it is constructed, and sets IsValid to false when the points coincide.
 */
using System;
using System.Numerics;
using Dental.Utils;

namespace Dental.CAD.Tools.CMDT
{
	public static class CoordCorrection
	{
		/// <summary>
		/// The floor of inc plus 20 and plus 21 must both index the 41-entry tables, so inc must be
		/// at least -20 and below 20.
		/// </summary>
		public static Vector3 Correct(Vector3 input, ArticulatorType art, bool isUpper, float inc)
		{
			Vector3 ret = new Vector3(input.X, input.Y, input.Z);
			switch (art)
			{
				case ArticulatorType.ArtCadOriginal:
					if (!isUpper)
					{
						// Splits inc into whole and fractional parts for interpolation. For
						// example, inc = -1.5 gives inc1 = -2 and inc2 = 0.5, so the angle lies
						// halfway between entries 18 and 19, about 0.01255.
						float inc1 = (float)Math.Floor(inc);
						float inc2 = inc - inc1;
						float angle = (float)(CorrectionCoordOriginal[((int)inc1) + 20] + (CorrectionCoordOriginal[((int)inc1) + 21] - CorrectionCoordOriginal[((int)inc1) + 20]) * inc2);
						// This is the distance in the X-Z plane from the pivot at X = 0, Z = 92. A
						// point exactly on the pivot makes it zero, and the next division then
						// yields NaN.
						float buff = (float)Math.Sqrt((92 - ret.Z) * (92 - ret.Z) + input.X * input.X);

						// Asin keeps alpha within ±π/2, so the cosine in the next line is never
						// negative and the rebuilt Z never exceeds 92.
						float alpha = (float)Math.Asin(input.X / buff);
						ret.Z = (float)(92 - Math.Cos(alpha - angle) * buff);
						ret.X = (float)Math.Sin(alpha - angle) * buff;
						// The added term cancels the rotation's X shift at the origin, so a point
						// with X = 0, Z = 0 keeps X = 0.
						ret.X += (float)Math.Sin(angle) * 92;
					}
					break;
				case ArticulatorType.ArtCadNew:
				case ArticulatorType.ArtCadBig:
					if (!isUpper)
					{
						float inc1 = (float)Math.Floor(inc);
						float inc2 = inc - inc1;
						float angle = (float)(CorrectionCoordNew[((int)inc1) + 20] + (CorrectionCoordNew[((int)inc1) + 21] - CorrectionCoordNew[((int)inc1) + 20]) * inc2);
						// Uses the same rotation as the original articulator, with the pivot at Z
						// = 107 and the CorrectionCoordNew table; ArtCadNew and ArtCadBig share
						// it.
						float buff = (float)Math.Sqrt((107 - ret.Z) * (107 - ret.Z) + input.X * input.X);
						float alpha = (float)Math.Asin(input.X / buff);
						ret.Z = (float)(107 - Math.Cos(alpha - angle) * buff);
						ret.X = (float)Math.Sin(alpha - angle) * buff;
						ret.X += (float)Math.Sin(angle) * 107;
					}
					break;
			}
			return ret;
		}

		/// <summary>
		/// Angles in radians, since they feed Math.Sin and Math.Cos. Entry i belongs to inc = i -
		/// 20, entry 20 is zero, and earlier entries are positive while later ones are negative.
		/// </summary>
		static double[] CorrectionCoordOriginal = new double[]{
			0.174652655404925,
			0.165586077877128,
			0.156549260985198,
			0.147543242798633,
			0.138569028145693,
			0.129627588639194,
			0.120719862748713,
			0.111846755917011,
			0.103009140718491,
			0.0942078570574522,
			0.0854437124039786,
			0.076717482065238,
			0.068029909490041,
			0.0593817066045098,
			0.0507735541767449,
			0.0422061022084184,
			0.0336799703512623,
			0.0251957483464686,
			0.0167539964850712,
			0.00835524608742989,
			0.0,-0.0083112668923747,-0.0165781071403416,-0.0248001001917269,-0.0329768518425995,-0.0411079936792179,-0.0491931825122953,-0.0572320998049583,-0.0652244510957033,-0.073169965417593,-0.0810683947148681,-0.0889195132580862,-0.0967231170588368,-0.104479023285019,-0.112187069677605,-0.119847113969768,-0.12745903330916,-0.135022723684121,-0.142538099354499,-0.150005092287733,-0.157423651600795 };

		static double[] CorrectionCoordNew = new double[]{
			0.176810758347307,
			0.16751431978348,
			0.158262410581541,
			0.149055756225204,
			0.139895044735252,
			0.13078092740705,
			0.121714019564232,
			0.112694901326153,
			0.103724118386851,
			0.0948021828033581,
			0.085929573791338,
			0.0771067385261258,
			0.0683340929473751,
			0.05961202256562,
			0.0509408832691724,
			0.0423210021298761,
			0.0337526782063444,
			0.0252361833434043,
			0.0167717629665657,
			0.00835963687042502,
			0.0,-0.0083069767759241,-0.0165611459002758,-0.0247623823727695,-0.0329105830052589,-0.0410056656879924,-0.0490475686673266,-0.0570362498353902,-0.0649716860321346,-0.072853872360148,-0.0806828215125616,-0.088458563114325,-0.0961811430770813,-0.103850622967831,-0.111467079391535,-0.119030603387755,-0.126541299841429,-0.133999286907796,-0.141404695451506,-0.148757668499881,-0.156058360710297 };
	}

	public class GuidanceTooth2P
	{
		/// <summary>
		/// Without an access modifier the constructor is private, so only code inside the class can
		/// create an instance.
		/// </summary>
		GuidanceTooth2P(Vector3 f1, Vector3 f2)
		{
			F1 = f1;
			F2 = f2;
			IsValid = Calc();
		}

		public bool IsValid { get; private set; }
		public Vector3 F1 { get; private set; }
		public Vector3 F2 { get; private set; }
		public float s { get; private set; }     //length of difference vector
		public float wxy { get; private set; }   //rotation in degrees around xy-plane using ~z value
		public float wxz { get; private set; }   //rotation in degrees around xz-plane using ~y value
		public float wyz { get; private set; }    //rotation in degrees around yz-plane using ~x value

		bool Calc()
		{
			// Results start as NaN, so a failed calculation leaves them NaN rather than holding
			// stale values.
			wxz =
			wyz =
			wxy = this.s = float.NaN;

			float dF1 = F2.X - F1.X;
			float dF2 = F2.Y - F1.Y;
			float dF3 = F2.Z - F1.Z;

			s = (float)Math.Sqrt(dF1 * dF1 + dF2 * dF2 + dF3 * dF3);
			// Coincident points have no direction, so IsValid becomes false and the angles stay
			// NaN.
			if (s==0f)
				return false;

			// Each angle is the asin of one component over the length, converted to degrees
			// (57.295776 is 180/π). For example, F1 = (0,0,0) and F2 = (0,3,4) give s = 5, wxy ≈
			// 53.13, wxz ≈ 36.87 and wyz = 0.
			wxy = 57.295776f * (float)Math.Asin(dF3 / s);
			wxz = 57.295776f * (float)Math.Asin(dF2 / s);
			wyz = 57.295776f * (float)Math.Asin(dF1 / s);
			return true;
		}
	}
}
