using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Dental.VisLibPP;

namespace Dental.CAD.Tools.CMDT
{
  /// <summary>
  /// class for calculation of incisal table inclination
  /// </summary>
  public class IncTableIncl
  {
    #region enums

    /// <summary>
    /// enum for recognizing movement direction of condyle in lateral movements
    /// </summary>
    public enum MovementType
    {
      /// <summary>
      ///  lateral movement (on right side) to left side
      /// </summary>
      LatToLeft = 0,

      /// <summary>
      /// lateral movement (on left side) to right side
      /// </summary>
      LatToRight = 1,

      /// <summary>
      /// protrusion
      /// </summary>
      Protusion = 2,
    }

    #endregion

    #region member fields

    /// <summary>
    /// last used F1 vector to calculation incisal table inclination
    /// </summary>
    private static Vector3 F, Ft, Rt, Mk;

    /// <summary>
    /// actual protrusion distance
    /// </summary>
    private static float prot, rkugel;

    /// <summary>
    /// actual opening angle
    /// </summary>
    private static float _alpha;

    private const float OMEGA_60 = 60f;
    private const float XMINR = 0.07f;
    private const int FEHLER = 2;
    #endregion

    #region calc params

    #region pre defined values for 60 deg lateral movement

    #region for SAM2
    /// <summary>
    /// histogram for prot distances on incl. table by 60 deg lat movement
    /// </summary>
    static float[] K1 = { 0, 6, 6, 5, (float)4.5, 4, 3, (float)2.5, 2, 1, 0 };


    /// <summary>
    /// histogram for prot distances on incl. table by protrusion movement
    /// </summary>
    static float[] K2 = { 0, 13, 13, 11, 9, (float)7.5, 6, 5, (float)3.5, 2, 0 };

    /// <summary>
    /// histogram for prot distances on incl. table by 60 deg lat movement
    /// </summary>
    static float[] K3 = { 0, 26, 26, 25, 21, 18, 14, 11, (float)7.5, (float)4.5, 0 };
    #endregion

    #region for SAM3
    /// <summary>
    /// histogram for prot distances on incl. table by 60 deg lat movement
    /// </summary>
    static float[] P1 = { 0, (float)1.48, (float)2.75, (float)4.07, (float)5.1, (float)6.25, (float)7.21 };

    /// <summary>
    /// histogram for prot distances on incl. table by protrusion movement
    /// </summary>
    static float[] P2 = { 0, (float)1.58, (float)2.83, (float)4.11, (float)5.27, (float)6.37, (float)7.36 };

    /// <summary>
    /// histogram for prot distances on incl. table by 60 deg lat movement
    /// </summary>
    static float[] P3 = { 0, (float)2.05, (float)3.4, (float)4.68, (float)5.75, (float)6.7, (float)7.61 };
    #endregion

    /// <summary>
    /// green constant data for SAM (Ruzicka fig. 9.5)
    /// </summary>
    static float[] gruen = {
      -(float)2.0040941,  (float)4.5807867,
      -(float)1.3640941,  (float)4.8607864,
      (float)0.00251926,  (float)5.2493653,
      (float)1.5262707,   (float)5.4409437,
      (float)2.8974419,   (float)5.529585,
      (float)4.694887,    (float)5.578174,
      (float)5.969675,    (float)5.667712,
      (float)6.943745,    (float)5.8026814,
      (float)8.289118,    (float)5.9573026,
      (float)9.825069,    (float)6.1507926,
      (float)11.1530285,  (float)6.2699814,
      (float)12.661882,   (float)6.4241147,
      (float)14.218623,   (float)6.5369234,
      (float)14.920794,   (float)6.58043,
      float.NaN, float.NaN
    };

    /// <summary>
    /// blue constant data for SAM (Ruzicka fig. 9.5)
    /// </summary>
    static float[] blau = {
      -(float)4.1602516,  (float)2.773501,
      -(float)4.0002513,  (float)3.013501,
      -(float)3.3452528,  (float)3.811722,
      -(float)2.7181966,  (float)4.3991,
      -(float)2.083862,   (float)4.8587594,
      -(float)1.7532486,  (float)5.0690255,
      -(float)0.9191468,  (float)5.4526277,
      -(float)0.1236232,  (float)5.7089915,
      (float)0.7697082,   (float)5.918237,
      (float)1.6033771,   (float)6.0493174,
      (float)2.2592175,   (float)6.1206694,
      (float)4.455395,    (float)6.2062116,
      (float)5.4859715,   (float)6.246234,
      (float)6.4404063,   (float)6.3016067,
      (float)6.8876204,   (float)6.363217,
      (float)7.3378677,   (float)6.4159966,
      (float)8.178769,    (float)6.4904933,
      (float)9.196725,    (float)6.6498427,
      (float)9.880543,    (float)6.7535124,
      (float)10.500419,   (float)6.8208,
      (float)11.372824,   (float)6.9062095,
      (float)12.551445,   (float)7.0387034,
      (float)13.889836,   (float)7.159694,
      (float)14.477538,   (float)7.2166686,
      float.NaN, float.NaN
    };

    /// <summary>
    /// red constant data for SAM (Ruzicka fig. 9.5)
    /// </summary>
    static float[] rot = {
      -(float)4.131137,   (float)2.816684,
      -(float)4.0576715,  (float)2.9215236,
      -(float)3.8311367,  (float)3.256684,
      -(float)3.5176718,  (float)3.6715236,
      -(float)3.1076994,  (float)4.181763,
      -(float)2.470935,   (float)4.7993026,
      -(float)1.2631241,  (float)5.6298795,
      -(float)0.5096677,  (float)6.028818,
      (float)0.42242447,  (float)6.3833528,
      (float)1.9678799,   (float)6.72927,
      (float)4.455823,    (float)6.9159794,
      (float)5.785118,    (float)7.0159264,
      (float)6.4676123,   (float)7.095967,
      (float)8.011968,    (float)7.2978277,
      (float)9.2744255,   (float)7.485597,
      (float)10.357331,   (float)7.6082397,
      (float)11.153169,   (float)7.715334,
      (float)12.380856,   (float)7.836016,
      (float)14.483667,   (float)8.037259,
      float.NaN, float.NaN
    };

    /// <summary>
    /// helpful array for calculating points from green, red & blue arrays
    /// used for rotating lateral times ball when lower and upper articulator entries are rotated
    /// </summary>
    private static float[] ro = new float[60];

    /// <summary>
    /// predefined values for calculation of F1 point
    /// </summary>    
    static Vector3[] Z = new Vector3[] {
      new Vector3(  (float)34.91,  (float)25.67,  (float)32.51),
      new Vector3(  (float)41.44,  (float)24.18,  (float)35.55),
      new Vector3(  (float)50.68,  (float)21.29,  (float)39.01),
      new Vector3(  (float)57.04,  (float)18.68,  (float)40.24),
      new Vector3(  (float)63.24,  (float)16.44,  (float)41.13),
      new Vector3(  (float)68.52,  (float)16.13,  (float)45.29),
      new Vector3(  (float)69.79,  (float)10.53,  (float)41.42),
      new Vector3(  (float)71.87,  (float)7.34,  (float)41.8),
      new Vector3(  (float)72.65,  (float)5.4,  (float)42.02),
      new Vector3(  (float)73.65,  (float)0.5,  (float)42.14)
    };

    /// <summary>
    /// preset articulator aop angle depending of provided tooth id
    /// </summary>
    /// <param name="toothId"></param>
    /// <returns></returns>
    public static float? Preset_AopInclAngleKulmer(int toothId)
    {
      // The sign of toothId is ignored. Tooth numbers not listed yield null.
      float? ret = null;
      switch (Math.Abs(toothId))
      {
        case 18:
        case 28:
        case 38:
        case 48: ret = 0f; break;

        case 17:
        case 27:
        case 37:
        case 47: ret = 3f; break;

        case 16:
        case 26:
        case 36:
        case 46: ret = 8f; break;

        case 15:
        case 25:
        case 35:
        case 45: ret = 20f; break;

        case 14:
        case 24:
        case 34:
        case 44: ret = 35f; break;

        case 13:
        case 23:
        case 33:
        case 43: ret = 47f; break;

        case 11:
        case 21:
        case 31:
        case 41: ret = 65f; break;
      }

      return ret;
    }

    /// <summary>
    /// preset articulator f1 vector depending of provided tooth id for ruzicka incl table calculation
    /// </summary>
    /// <param name="toothId"></param>
    /// <returns></returns>
    public static Vector3? Preset_F1Ruzicka(int toothId, ref bool isLeft)
    {
      Vector3? ret = null;
      // m mirrors Y, so teeth on the other side reuse the same Z rows reflected. isLeft tells calc
      // to undo this mirror.
      Vector3 m = new(1, -1, 1);

      // A negative id selects alternative rows only for 11/12 and 21/22. For the other teeth both
      // branches are equal.
      var isNeg = toothId < 0;

      switch (Math.Abs(toothId))
      {
        case 18: ret = Z[0]; isLeft = false; break;
        case 17: ret = Z[1]; isLeft = false; break;
        case 16: ret = Z[2]; isLeft = false; break;
        case 15: ret = Z[3]; isLeft = false; break;
        case 14: ret = Z[4]; isLeft = false; break;
        case 13: ret = Z[5]; isLeft = false; break;
        case 12: ret = isNeg ? Z[6] : Z[7]; isLeft = false; break;
        case 11: ret = isNeg ? Z[8] : Z[9]; isLeft = false; break;

        case 21: ret = isNeg ? Z[8] : Z[9]; ret *= m; isLeft = true; break;
        case 22: ret = isNeg ? Z[6] : Z[7]; ret *= m; isLeft = true; break;
        case 23: ret = isNeg ? Z[5] : Z[5]; ret *= m; isLeft = true; break;
        case 24: ret = isNeg ? Z[4] : Z[4]; ret *= m; isLeft = true; break;
        case 25: ret = isNeg ? Z[3] : Z[3]; ret *= m; isLeft = true; break;
        case 26: ret = isNeg ? Z[2] : Z[2]; ret *= m; isLeft = true; break;
        case 27:
        case 37: ret = isNeg ? Z[1] : Z[1]; ret *= m; isLeft = true; break;
        case 28:
        case 38: ret = isNeg ? Z[0] : Z[0]; ret *= m; isLeft = true; break;
      }

      return ret;

    }
    #endregion

    #region public properties

    /// <summary>
    /// returns true if calculation was successful
    /// </summary>
    public bool IsValid { get; protected set; } = false;

    /// <summary>
    /// Vector to F1 point for calculation of incl. table
    /// </summary>
    public Vector3 F1 { get; private set; }

    /// <summary>
    /// Vector to F2 point for calculation of incl. table
    /// </summary>
    public Vector3 F2 { get; private set; }

    /// <summary>
    /// shortest distance of Ft from clapper table
    /// </summary>
    public float s { get; private set; }

    /// <summary>
    /// vertical inclination of incl. table
    /// </summary>
    public float epsilon60 { get; private set; }

    /// <summary>
    /// horizontal inclination of incl. table
    /// </summary>
    public float omega60 { get; private set; }

    /// <summary>
    /// horizontal inclination of incl. table fro 90 lat movement
    /// </summary>
    public float epsilon90 { get; private set; }

    /// <summary>
    /// horizontal inclination of incl. table fro 90 lat movement
    /// </summary>
    public float omega90 { get; private set; }
    #endregion

    /// <summary>
    /// returns list of enabeled teeth indeces depending of movetemnt type
    /// </summary>
    /// <param name="movType"></param>
    /// <returns></returns>
    public static List<int> GetToothGuidanceIndeces(MovementType movType)
    {
      List<int> ret = new List<int>();

      switch (movType)
      {
        case MovementType.LatToLeft: ret.Add(18); ret.Add(17); ret.Add(16); ret.Add(15); ret.Add(14); ret.Add(13); break;
        case MovementType.LatToRight: ret.Add(28); ret.Add(27); ret.Add(26); ret.Add(25); ret.Add(24); ret.Add(23); break;
        case MovementType.Protusion:
        default:
          // Protrusion and any unknown value both use the central incisors, including their
          // negative ids, which select the alternative F1 rows.
          ret.Add(11); ret.Add(21); ret.Add(-11); ret.Add(-21);
          break;
      }

      return ret;

    }

    /// <summary>
    /// calculation of incisal table inclinations using incl. sphere method by Ruzicka
    /// </summary>
    /// <param name="alpha">opening angle in [deg]. in protrusion always 0</param>
    /// <param name="beta">maximum sagital condyle inclination or lateral inclination in lat. movements in [deg]</param>
    /// <param name="btyp">beta type. 1 = angle, 2 = green, 3 = blue, 4 = red</param>
    /// <param name="hkn">left condyle inclination in protrusion or right condyle inclination in lateral movements [deg]</param>
    /// <param name="ohr">ohr or .pre type. -1 = no .pre type</param>
    /// <param name="inc">length of incisal table [mm]</param>
    /// <param name="isLeft">lateral movement mandible goes to right side: true, right side: false</param>
    /// <param name="f1">F1 Vector</param>
    /// <param name="hkn2">right condyle inclination in protrusion or not used if not protrusive</param>
    /// <param name="ohr2">the same for hkn2</param>
    /// <param name="art">sam type</param>
    /// <param name="protSAM3">only applicable for Arcus Digma</param>
    protected bool calc(float alpha, float beta, int btyp, float hkn, int ohr, float inc, bool isLeft, Vector3 f1, float hkn2, int ohr2, ArticulatorType art, float protSAM3)
    {
      // protSAM3 is truncated and shifted by one, so a value of 0 to 0.99 reads P1/P2/P3[1]. These
      // tables hold seven entries, so only values below 6 stay in range.
      var index = (int)protSAM3 + 1;
      var isSAM3 = art == ArticulatorType.SAM3;
      float dist = 0f;

      switch (ohr)
      {
        case -1: //deniotes no .pre file
          break;
        case 1:
          if (!isSAM3)
            prot = P1[index];
          else
            prot = protSAM3;

          // K1, K2 and K3 hold eleven entries (indices 0 to 10), and Interpol reads Floor and
          // Ceiling of prot. The prot < 10 check keeps both indices inside the table.
          if (prot < 10f) //tes for limit of distances holding in fennsen paper 10mm
            hkn += Interpol(prot, K1);
          break;
        case 2:
          if (!isSAM3)
            prot = P2[index];
          else
            prot = protSAM3;

          if (prot < 10f)
            hkn += Interpol(prot, K2);
          break;
        case 3:
          if (!isSAM3)
            prot = P3[index];
          else
            prot = protSAM3;

          if (prot < 10f)
            hkn += Interpol(prot, K3);
          break;
      }

      // Here prot is the value left by the switch on ohr above, or the value from the previous
      // call, because prot is static. The hkn2 corrections therefore depend on that switch running
      // first.
      switch (ohr2)
      {
        case 1:
          if (prot < 10f)
            hkn2 += Interpol(prot, K1);
          break;
        case 2:
          if (prot < 10f)
            hkn2 += Interpol(prot, K2);
          break;
        case 3:
          if (prot < 10f)
            hkn2 += Interpol(prot, K3);
          break;
      }

      // All angles are in degrees up to this point. The trigonometry below and in
      // Gl_Kegel_Kugel_Ebene expects radians.
      alpha *= (float)Math.PI / 180f;
      beta *= (float)Math.PI / 180f;
      hkn = (float)(hkn * Math.PI / 180f);
      hkn2 *= (float)Math.PI / 180f;

      // This static is read later by Gl_Kegel_Kugel_Ebene, so it must be set before Solve runs.
      _alpha = alpha;

      // For protrusion the lateral inclination is ignored, so the curves and the tangent below are
      // rotated by 0.
      if (ohr2 != -1) //in case of protrsive
        beta = 0f;

      if (btyp != 1)
      {
        #region calculation ohr type

        float alpha_grad = 5;
        dist = float.NaN;

        switch (btyp)
        {
          // The curve is rotated by beta into ro. Each table ends with a NaN pair that RotierKoo2d
          // copies, and the loops below stop on that pair.
          case 2: RotierKoo2d(gruen, ref ro, beta); break;
          case 3: RotierKoo2d(blau, ref ro, beta); break;
          case 4: RotierKoo2d(rot, ref ro, beta); break;
        }

        int i = 0;

        // This walks the consecutive point pairs (ro[i], ro[i+1]) to (ro[i+2], ro[i+3]). It looks
        // for the segment whose line is touched by a circle of radius alpha_grad (5) centred at x
        // = prot. dist stays NaN if no segment qualifies.
        while (!float.IsNaN(ro[i + 2]))
        {
          float m = (ro[i + 1] - ro[i + 3]) / (ro[i] - ro[i + 2]);
          float s = (prot * (float)Math.Sqrt(m * m + 1) - m * alpha_grad) / (float)Math.Sqrt(m * m + 1);
          if (s < ro[i] || s > ro[i + 2])
          {
            i += 2;
          }
          else
          {
            float y = (ro[i] * ro[i + 3] - ro[i + 2] * ro[i + 1]) / (ro[i] - ro[i + 2]);
            dist = y - alpha_grad * (float)Math.Sqrt(m * m + 1) + m * prot;
            break;
          }
        }

        i = 0;

        // 1000 is a sentinel for "no contact found". It is only replaced if a curve point lies
        // within ±5 of prot in the loop below.
        if (float.IsNaN(dist)) dist = 1000;

        while (!float.IsNaN(ro[i]))
        {
          // Only points whose x lies strictly within alpha_grad of prot are used, so the square
          // root argument 25 - (ro[i] - prot)² stays positive. The smallest resulting height wins.
          if (ro[i] <= prot - alpha_grad || ro[i] >= prot + alpha_grad)
          {
            i += 2;
          }
          else
          {
            float d = ro[i + 1] - (float)Math.Sqrt(alpha_grad * alpha_grad - ro[i] * ro[i] + 2 * prot * ro[i] - prot * prot);
            if (dist > d) dist = d;//threshold
            i += 2;
          }
        }

        // With no contact, the method still reports success, but with s = -1 and all angles
        // zeroed. Callers must check s rather than the return value.
        if (dist == 1000)
        {
          s = -1;

          F2 = new Vector3(0, 0, 0);
          omega90 = epsilon90 = omega60 = epsilon60 = 0;

          return true;
        }

        #endregion
      }

      // Left-side cases are mirrored into the right-side frame by flipping Y. Everything below
      // assumes the right side, and the mirror is undone at the end.
      if (isLeft)
        f1.Y *= -1;

      F1 = f1;
      // F is static and is read by Gl_Kegel_Kugel_Ebene, so it must be set before Solve.
      F = f1;

      Vector3 X1, X2, X3, Y, Y1, Y2, Y3, g;
      
      // ohr2 == -1 means laterotrusion: X1 and X2 are the condyle points at Y = -55, and Y is the
      // other condyle placed along Y.
      if (ohr2 == -1)
      {
        X1.X = 0;
        X1.Y = -55;
        X1.Z = 0;

        X2.X = (float)Math.Cos(hkn) * prot;
        if (btyp == 1)
          X2.Y = -55 + (float)Math.Tan(beta) * prot;
        else
          X2.Y = -55 + dist;

        X2.Z = (float)Math.Sin(hkn) * prot;

        Y.X = 0;
        // 11000 + 1100 = 12100 = 110². Y therefore sits 110 along Y from X2, reduced by the
        // protrusion. Example: prot = 0 and X2.Y = -55 give Y.Y = 55, which matches the protrusive
        // branch.
        Y.Y = X2.Y + (float)Math.Sqrt(11000 + 1100 - prot * prot);
        Y.Z = 0;
      }
      else
      {
        X1.X = 0;
        X1.Y = -55;
        X1.Z = 0;

        X2.X = (float)Math.Cos(hkn) * prot;
        if (btyp == 1)
          X2.Y = -55 + (float)Math.Tan(beta) * prot;
        else
          X2.Y = -55 + dist;

        X2.Z = (float)Math.Sin(hkn) * prot;

        // In protrusion, both condyles move forward by prot along their own inclinations hkn and
        // hkn2.
        Y.X = (float)Math.Cos(hkn2) * prot;
        Y.Y = 55;
        Y.Z = (float)Math.Sin(hkn2) * prot;
      }

      ////Y2 berechnen
      Y2.X = (float)Math.Sqrt(inc * inc + 14400f) - (inc / 40); //14400 chord length 120 * (2 * radius of maximum intercuspidation 60)
      Y2.Y = 0;
      Y2.Z = 3;

      //Y und Y2 zusammenfassen, um Tangentialgeraden zu bestimmen
      float a12 = -(X2.X - Y.X) / (X2.Y - Y.Y);
      float b12 = (X2.X * X2.X + X2.Y * X2.Y + X2.Z * X2.Z - 6f * X2.Z -
                   Y.X * Y.X - Y.Y * Y.Y - Y.Z * (Y.Z - 6f)) /
                  (2 * (X2.Y - Y.Y));

      X3.X = (X2.X + a12 * (X2.Y - b12)) / (a12 * a12 + 1) +
             (float)Math.Sqrt(X1.X * X1.X * (a12 * a12 + 1) -
                              2 * X1.X * Y2.X * (a12 * a12 + 1) +
                              X1.Y * X1.Y * (a12 * a12 + 1) + X1.Z * X1.Z * (a12 * a12 + 1) -
                              6f * X1.Z * (a12 * a12 + 1) - X2.X * X2.X * a12 * a12 +
                              2 * X2.X * a12 * (X2.Y - b12) -
                              X2.Y * X2.Y + 2 * X2.Y * b12 -
                              X2.Z * X2.Z * (a12 * a12 + 1) +
                              6f * X2.Z * (a12 * a12 + 1) +
                              a12 * a12 * Y2.X * Y2.X -
                              b12 * b12 + Y2.X * Y2.X) / (a12 * a12 + 1);

      // The quadratic has two roots. The positive-X root is preferred, and the other root is used
      // only when the first is negative.
      if (X3.X < 0)
        X3.X = (X2.X + a12 * (X2.Y - b12)) / (a12 * a12 + 1) -
               (float)Math.Sqrt(X1.X * X1.X * (a12 * a12 + 1) -
                                2 * X1.X * Y2.X * (a12 * a12 + 1) + X1.Y * X1.Y * (a12 * a12 + 1) +
                                X1.Z * X1.Z * (a12 * a12 + 1) - 6f * X1.Z * (a12 * a12 + 1) -
                                X2.X * X2.X * a12 * a12 +
                                2 * X2.X * a12 * (X2.Y - b12) - X2.Y * X2.Y + 2 * X2.Y * b12 -
                                X2.Z * X2.Z * (a12 * a12 + 1) +
                                6f * X2.Z * (a12 * a12 + 1) +
                                a12 * a12 * Y2.X * Y2.X - b12 * b12 + Y2.X * Y2.X) /
               (a12 * a12 + 1);

      X3.Y = a12 * X3.X + b12;
      X3.Z = 3f;

      Y1.X = X3.X;
      Y1.Y = X3.Y;
      Y1.Z = 0f;

      // g is the midpoint of the condyle axis and Rt is the axis direction. x1, rt and x2 form a
      // local frame whose signs are forced to point to +X, +Y and +Z, so F can be expressed in it.
      g = (X2 + Y) / 2;
      Rt = Y - X2;
      Vector3 x1 = (Y1 - g).PatchedNormalize();

      if (x1.X < 0)
        x1 *= -1;

      Vector3 rt = Rt.PatchedNormalize();

      if (rt.Y < 0)
        rt *= -1;

      Vector3 x2 = (Rt.PatchedCross(Y1 - g)).PatchedNormalize();

      if (x2.Z < 0)
        x2 *= -1;

      // Ft is F1 carried into the moved frame. Mk is its perpendicular foot on the axis through X2
      // along Rt, and rkugel is its distance to that axis.
      Ft = g + (x1 * F.X) + (rt * F.Y) + (x2 * F.Z);
      // ss is the projection parameter of Ft - X2 onto Rt. Rt must be non-zero.
      var ss = ((Rt.X * (Ft.X - X2.X) + Rt.Y * (Ft.Y - X2.Y) + Rt.Z * (Ft.Z - X2.Z)) /
                (Rt.X * Rt.X + Rt.Y * Rt.Y + Rt.Z * Rt.Z));
      Mk = X2 + (Rt * ss);

      rkugel = (Ft - Mk).Length();

      #region minimization problem to find Y3

      Vector3[] Y4 = new Vector3[10];
      float[] Fu = new float[4];
      float min = 1000, x;

      // The root search starts a fraction XMINR of the radius beyond Mk.X, never below 0, and ends
      // at Mk.X + rkugel with a step of 0.035.
      x = Mk.X + rkugel * XMINR;
      if (x < 0) x = 0;

      // Solve reads the static Rt, Ft, Mk, F and _alpha through Gl_Kegel_Kugel_Ebene. All of them
      // must be set before this call.
      int anzL = Solve(Solve_Gl_Kegel_Kugel_Ebene, x, Mk.X + rkugel, (float)0.035, Fu);

      // No intersection gives the same zeroed result as the no-contact case above: success with s
      // = -1.
      if (anzL == 0)
      {
        s = -1;

        F2 = new Vector3(0, 0, 0);
        omega90 = epsilon90 = omega60 = epsilon60 = 0;

        return true;
      }
      else
      {
        // Among the roots found, F2 becomes the one closest to F1.
        for (int k = 0; k < anzL; k++)
        {
          Y4[k].X = Fu[k];
          Gl_Kegel_Kugel_Ebene(Fu[k], out Y4[k].Y, out Y4[k].Z);
          var len = (Y4[k] - F1).Length();

          if (len < min)
          {
            s = min = len;
            F2 = Y4[k];
          }
        }
      }

      #endregion

      //now computing Y3 on incl. table.
      Vector3 N = ((g - X2).PatchedCross(g - Y1)).PatchedNormalize();//point which define plain Mk-Ft-Rt among which sphere lies

      // N is forced to +Z so that the entry and exit angles below share one orientation.
      if (N.Z < 0)
        N *= -1;

      // The angle at which the sphere is entered and the angle at which it is exited are both
      // measured against the plane normal N. Their difference, alphaKoll, is the angle by which X3
      // is rotated about g to give Y3.
      double alpha1 = (float)Math.Asin(Vector3.Dot(Ft - Mk, N) / rkugel); //alpha sphere entrance
      double beta1 = (float)Math.Asin(Vector3.Dot(F2 - Mk, N) / rkugel); //alpha sphere exit
      var alphaKoll = beta1 - alpha1;

      Y3 = g + ((X3 - g).PatchedNormalize()) * (float)Math.Cos(alphaKoll) * (X3 - g).Length() +
           N * (float)Math.Sin(alphaKoll) * (X3 - g).Length();
      var naktOhr = OMEGA_60;
      var b13 = (float)Math.Sqrt(Math.Pow(Y3.X - Y2.X, 2) + Math.Pow(Y3.Y - Y2.Y, 2));
      // The 90° values are the slope and the direction of Y3 - Y2 in the XY plane. b13 must be
      // non-zero.
      epsilon90 = (float)(180 / Math.PI * Math.Atan((Y3.Z - Y2.Z) / b13));
      omega90 = (float)(180 / Math.PI * Math.Acos((Y3.X - Y2.X) / b13));

      // Protrusion uses a 0 horizontal angle instead of 60.
      if (ohr2 != -1)
        naktOhr = 0;

      Vector3 Y11, Y12, N1;
      Y11.X = (float)-Math.Sin(naktOhr * Math.PI / 180);
      Y11.Y = (float)Math.Cos(naktOhr * Math.PI / 180);
      Y11.Z = 0;
      Y12.X = 0;
      Y12.Y = 0;
      Y12.Z = 1;

      N1 = Y11.PatchedCross(Y3 - Y2);

      if (N1.Z < 0)
        N1 *= -1;

      epsilon60 = (float)(180 / Math.PI * Math.Acos((Vector3.Dot(N1, Y12)) / N1.Length())) * Math.Sign(Y3.Z - Y2.Z);
      omega60 = naktOhr;

      var F1Y = (float)Math.Sqrt(F1.X * F1.X + F1.Z * F1.Z);
      // This is a linear axis correction that depends on the distance of F1 from the Y axis.
      // Example: F1Y = 50 subtracts -2.44 + 2.9441 = 0.5041.
      epsilon60 -= -0.0488f * F1Y + 2.9441f;//axis adjusting

      //return to right handed for outside
      if (isLeft)
      {
        F1 *= new Vector3(1, -1, 1);
        F2 *= new Vector3(1, -1, 1);

        omega90 *= -1;
        omega60 *= -1;
      }

      return true;
    }

    /// <summary>
    /// interpolation of realtion distances to r. condyle time redius.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="Array"></param>
    /// <returns></returns>
    private float Interpol(float x, float[] Array)
    {
      // Linear interpolation between integer table positions. Example with K1 and x = 2.5: 6 + (5
      // - 6)·0.5 = 5.5. x must be in 0..(length-1).
      int x0 = (int)Math.Floor(x);
      int x1 = (int)Math.Ceiling(x);

      if (x0 == x1)
        return Array[x0];
      else if (Array[x1] - Array[x0] == 0) // no change at r. condyle time radius for current distance (e.g. rigt c.t. 22.99 at 7mm & 24.51 at 8mm)
        return Array[x0];

      return (Array[x0] + (((Array[x1] - Array[x0])) * (x - x0))); //orginaly divided by 1 -> but is equal to 1 (x1 - x0)
    }
    /// <summary>
    /// Scans from xmin to xmax in step increments for sign changes of Fkt. Fkt returns -1, 0 or +1,
    /// or FEHLER where no value exists. Each sign change is refined by bisection and stored in lsg,
    /// and the method returns the number stored.
    /// </summary>
    private int Solve(Func<float, int> Fkt, float xmin, float xmax, float step, float[] lsg)
    {
      int anzl = 0;
      int lorot, rorot = Fkt(xmin);
      float x = xmin;

      while (x <= xmax)
      {
        lorot = Fkt(x);

        if (lorot == 0) //vz changes from one to the other side
        {
          lsg[anzl++] = x;
          rorot = Fkt(x + step);
        }
        else
        {
          // An error at the previous point is replaced by the current sign, so a gap is not
          // counted as a sign change.
          if (rorot == FEHLER)
            rorot = lorot;

          if (lorot != rorot && lorot != FEHLER && rorot != FEHLER)
          {
            xmin = x - step;
            float dim;

            while (true)
            {
              dim = (xmin + x) / 2;

              // Bisection stops when the midpoint no longer differs from an end in float
              // precision.
              if ((dim == xmin || dim == x))
              {
                break;
              }
              else
              {
                var lol = Fkt(dim); //set new x-point to check

                if (lol == 0)
                {
                  lsg[anzl++] = dim;
                  xmin += step;
                  rorot = Fkt(xmin);
                  x = xmin;
                }

                if (lol < 0 && rorot < 0) xmin = dim;
                if (lol < 0 && rorot > 0) x = dim;
                if (lol > 0 && rorot < 0) x = dim;
                if (lol > 0 && rorot > 0) xmin = dim;
              }
            }
            lsg[anzl++] = dim;
            xmin += step;
            rorot = Fkt(xmin);
            x = xmin;
          }
        }

        x += step;
      }

      return anzl;
    }
    /// <summary>
    /// Intersects the plane through Ft normal to Rt with the sphere of radius rkugel around Mk at
    /// the given x. It then returns the sign of the cone condition at that point. It returns FEHLER
    /// when Rt.Y and Rt.Z are both 0, when there is no real z, or when Rt.Y is 0.
    /// </summary>
    private int Gl_Kegel_Kugel_Ebene(float x, out float y, out float z)
    {
      y = float.NaN;
      z = float.NaN;
      float
          gg, hh, normQuadr;

      {
        normQuadr = (Rt.Y * Rt.Y + Rt.Z * Rt.Z);
        if (normQuadr == 0)
          return FEHLER;
        else
        {
          gg = 2f * (Rt.X * Rt.Z * x - Rt.X * Rt.Z * Ft.X - Rt.Y * Rt.Y * Mk.Z + Rt.Z * (Rt.Y * (Mk.Y - Ft.Y) - Rt.Z * Ft.Z)) / normQuadr;
          hh = (x * x * (Rt.X * Rt.X + Rt.Y * Rt.Y) - 2 * x * (Rt.X * Rt.X * Ft.X + Rt.X * (Rt.Z * Ft.Z - Rt.Y * (Mk.Y - Ft.Y)) + Rt.Y * Rt.Y * Mk.X)
                + Rt.X * Rt.X * Ft.X * Ft.X - 2 * Rt.X * Ft.X * (Rt.Y * (Mk.Y - Ft.Y) - Rt.Z * Ft.Z)
                + Rt.Y * Rt.Y * (Mk.X * Mk.X + Mk.Y * Mk.Y - 2 * Mk.Y * Ft.Y + Mk.Z * Mk.Z + Ft.Y * Ft.Y - rkugel * rkugel) - 2 * Rt.Y * Rt.Z * Ft.Z * (Mk.Y - Ft.Y) + Rt.Z * Rt.Z * Ft.Z * Ft.Z)
              / normQuadr;
          normQuadr = gg * gg / 4 - hh;
          if (normQuadr < 0)
            return FEHLER;
          else
          {
            // Only the upper root of the z quadratic is taken.
            z = -gg / 2 + (float)Math.Sqrt(normQuadr);
            normQuadr = Rt.Y;
            if (normQuadr == 0)
              return FEHLER;
            else
            {
              y = -(Rt.X * x + Rt.Z * z - Rt.X * Ft.X - Rt.Y * Ft.Y - Rt.Z * Ft.Z) / normQuadr;
              /* Erfuellt der Punkt (x,y,z) Gl. des Kabel- */
              /* Kegels ?, dann (z-z0) = tan (k) * d       */
              /* other formula combined now*/
              return Math.Sign(F.Z + (float)Math.Tan(_alpha) * (float)Math.Sqrt(x * x - 2 * F.X * x + y * y - 2 * F.Y * y + F.X * F.X + F.Y * F.Y) -
                               z);
            }
          }
        }
      }
    }

    private int Solve_Gl_Kegel_Kugel_Ebene(float x)
    {
      float y, z;

      return Gl_Kegel_Kugel_Ebene(x, out y, out z);
    }

    /// <summary>
    /// rotates 2d arrays (green, blue and red)
    /// </summary>
    /// <param name="array1">input array</param>
    /// <param name="array2">output array</param>
    /// <param name="alpha">rotation angle</param>
    private void RotierKoo2d(float[] array1, ref float[] array2, float alpha)
    {
      // Rotates each (x, y) pair by alpha until the NaN pair, then writes the terminator. array2
      // must be at least as long as array1, and ro holds 60 entries against at most 50 in the
      // tables.
      int pos = 0;

      var s = (float)Math.Sin(alpha);
      var c = (float)Math.Cos(alpha);

      {
        while (!float.IsNaN(array1[pos]))
        {
          array2[pos] = array1[pos] * c - array1[pos + 1] * s;
          array2[pos + 1] = array1[pos] * s + array1[pos + 1] * c;
          pos += 2;
        }

        array2[pos] = array2[pos + 1] = float.NaN;
      }

    }
    #endregion
  }

  public class IncTableIncl_Laterotrusion : IncTableIncl
  {
    private IncTableIncl_Laterotrusion(float aopInclAngle, float benAngle, int benType, float condAngle, int condType, float incDist, bool isLeft, Vector3 f1, ArticulatorType artType, float protFrontDist)
    {
      // The -1 values mark the laterotrusive case, which calc recognises through ohr2 == -1.
      float ohr_2 = -1;
      int typ = -1;

      IsValid = calc(aopInclAngle, benAngle, benType, condAngle, condType, incDist, isLeft, f1, ohr_2, typ, artType, protFrontDist); 
    }
  }

  public class IncTableIncl_Protrusion : IncTableIncl
  {
    private IncTableIncl_Protrusion(float aopInclAngle, float rCondAngle, int rCondType, float lCondAngle, int lCondType, float incDist, Vector3 f1, ArticulatorType artType, float protDist)
    {
      // beta = 0 with btyp 1 makes calc use the straight-line condyle path. ohr2 differs from -1
      // here, so the protrusive branch is taken.
      float beta = 0; 
      bool isLeft = false;
      int typ = 1; //doesn't mater since beta is null

      IsValid = calc(aopInclAngle, beta, typ, rCondAngle, rCondType, incDist, isLeft, f1, lCondAngle, lCondType, artType, protDist);
    }
  }
}
