using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// A bounding body as the hit and collision shaders read it: its shape, how it combines with
    /// the other bodies (Op), its colour and two shape vectors (A, B).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct BoundingBodyGPU : IEquatable<BoundingBodyGPU>
    {
        public enum EType : int
        {
            Box = 0,
            Cylinder = 1,
            Plane = 2,
            OutflowChannel = 3,
        }

        /// <summary>
        /// Bodies are unioned (Add, Or, Union) or subtracted; Not inverts a body; Count makes a
        /// body count the vertices it holds. The upper- and lower-case names are the same flags.
        /// </summary>
        [Flags]
        public enum EOp : int
        {
            None = 0,
            NONE = None,
            Add = 1,
            Or = Add,
            Union = Add,
            SUBTRACT = 2,
            Not = 4,
            COUNT = 8,
            AffectMoveCount = COUNT,
        }

        public EType Type;
        public EOp Op;
        private readonly Vector2 _dummy;
        public Vector4 Color;
        /// <summary>
        /// Box: centre and size; cylinder: axis start and end, radius in A.W; plane: point and
        /// normal; outflow channel: axis start and end, radii in A.W and B.W.
        /// </summary>
        public Vector4 A;
        public Vector4 B;

        public BoundingBodyGPU(EType type, EOp op, Vector4 color, Vector4 a, Vector4 b)
        {
            Type = type;
            Op = op;
            _dummy = Vector2.Zero;
            Color = color;
            A = a;
            B = b;
        }

        public bool Equals(BoundingBodyGPU other) =>
            Type == other.Type && Op == other.Op && Color == other.Color && A == other.A && B == other.B;

        public override bool Equals(object obj) => obj is BoundingBodyGPU other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Type, Op, Color, A, B);

        public static bool operator ==(BoundingBodyGPU left, BoundingBodyGPU right) => left.Equals(right);

        public static bool operator !=(BoundingBodyGPU left, BoundingBodyGPU right) => !left.Equals(right);
    }

    /// <summary>
    /// A bounding body on the CPU side; Convert gives what the shaders read.
    /// </summary>
    public abstract class BoundingBodyCPU
    {
        public BoundingBodyGPU.EOp Op { get; set; }

        public Vector4 Color { get; set; }

        public abstract BoundingBodyGPU Convert();
    }

    public class BoundingBox : BoundingBodyCPU
    {
        public Vector3 Center { get; set; }

        public Vector3 Size { get; set; }

        public override BoundingBodyGPU Convert() =>
            new(BoundingBodyGPU.EType.Box, Op, Color, new Vector4(Center, 0), new Vector4(Size, 0));
    }

    public class BoundingCylinder : BoundingBodyCPU
    {
        public Vector3 PointA { get; set; }

        public Vector3 PointB { get; set; }

        public float Radius { get; set; }

        public override BoundingBodyGPU Convert() =>
            new(BoundingBodyGPU.EType.Cylinder, Op, Color, new Vector4(PointA, Radius), new Vector4(PointB, 0));
    }

    public class BoundingPlane : BoundingBodyCPU
    {
        public Vector3 Center { get; set; }

        public Vector3 Normal { get; set; }

        public override BoundingBodyGPU Convert() =>
            new(BoundingBodyGPU.EType.Plane, Op, Color, new Vector4(Center, 0), new Vector4(Normal, 0));
    }

    /// <summary>
    /// A cone-shaped channel from PointA (radius RadiusA) to PointB (radius RadiusB).
    /// </summary>
    public class BoundingOutflowChannel : BoundingBodyCPU
    {
        public Vector3 PointA { get; set; }

        public Vector3 PointB { get; set; }

        public float RadiusA { get; set; }

        public float RadiusB { get; set; }

        public override BoundingBodyGPU Convert() =>
            new(BoundingBodyGPU.EType.OutflowChannel, Op, Color, new Vector4(PointA, RadiusA), new Vector4(PointB, RadiusB));
    }
}
