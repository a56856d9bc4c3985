/*
 * Holds two extruded text geometries, "P1" and "P2", built once through the 3D application's
 * VectorizeText and reached through Instance.
 */
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using System;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt
{
    [Dental.Utils.Core.Singleton]
    public class PrintStudioAux
    {
        public readonly Geometry Platform1;
        public readonly Geometry Platform2;
        public readonly Single LabelScale = 1.5f;

        #region Initialization

        private PrintStudioAux()
        {
            D3DApp app = App.Current.D3DMain;
            // LabelScale's initializer runs before this constructor body, so h is 8 × 1.5 = 12 and
            // the depth d is 4.
            Single h = 8 * LabelScale;
            Int32 d = 4;
            // System.Numerics multiplies row vectors, so the steps apply left to right: turn 180°
            // about Y, shift by d/2 = 2 in Z, scale by 0.25, turn −90° about Z, then mirror Y.
            Matrix4x4 localTrafo = Matrix4x4.CreateRotationY((Single)Math.PI) * Matrix4x4.CreateTranslation(0, 0, d / 2.0f) * Matrix4x4.CreateScale(0.25f) * Matrix4x4.CreateRotationZ(-1.57079632679f) * Matrix4x4.CreateScale(1, -1, 1);
            this.Platform1 = app.VectorizeText("P1", "Calibri", h, localTrafo, d);
            this.Platform2 = app.VectorizeText("P2", "Calibri", h, localTrafo, d);
        }

        /// <summary>
        /// The instance is created no later than the first read of Instance, so App.Current.D3DMain
        /// must already exist by then.
        /// </summary>
        private class Nested
        {
            internal static readonly PrintStudioAux SingletonInstance = new PrintStudioAux();
        }
        public static PrintStudioAux Instance => Nested.SingletonInstance;

        #endregion
    }
}
