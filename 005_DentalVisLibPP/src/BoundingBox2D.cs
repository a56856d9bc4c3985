/*
 * Holds an axis-aligned 2D box in one Vector4, with the minimum in X and Y and the maximum in Z
 * and W.
 */
using System.Numerics;
using Dental.VisLibPP.DirectX;

namespace Dental.VisLibPP
{
    public struct BoundingBox2D : IBoundingBox<Vector2>
    {
        private readonly Vector4 _vec;

        public BoundingBox2D(Vector4 vec)
        {
            _vec = vec;
        }
        public BoundingBox2D(Vector2 min, Vector2 max)
        {
            _vec = new Vector4(min, max.X, max.Y);

        }

        public Vector2 Min => _vec.XY();

        public Vector2 Max => _vec.ZW();

        public Vector2 Size => Max - Min;
        /// <summary>
        /// Half the size: min (0,0) and max (4,2) give (2,1).
        /// </summary>
        public Vector2 Extent => Size / 2;
        public bool Contains(Vector2 p)
        {
            // Points on the edges count as inside.
            return Min.X <= p.X && Min.Y <= p.Y && p.X <= Max.X && p.Y <= Max.Y;
        }
    }
}
