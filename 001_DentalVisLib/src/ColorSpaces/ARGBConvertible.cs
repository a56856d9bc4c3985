/*
 * Keeps a color as an alpha value stored here plus red, green and blue values that a subclass
 * stores and exposes through InternalGet and InternalSet, all as floats in 0..1, and packs or
 * unpacks them as one 32-bit ARGB integer.
 */
namespace Dental.VisLib.ColorSpaces
{
    public abstract class ARGBConvertible
    {
        private float _alpha;

        protected abstract void InternalGet(out float parR, out float parG, out float parB);
        protected abstract void InternalSet(float parR, float parG, float parB);

        public float A
        {
            get { return _alpha; }
            // Out-of-range input is clamped, so setting 1.5 stores 1 and setting -0.2 stores 0.
            set
            {
                _alpha = value;
                if (_alpha < 0)
                {
                    _alpha = 0;
                }
                if (_alpha > 1)
                {
                    _alpha = 1;
                }
            }
        }

        public int GetI()
        {
            float r, g, b;
            InternalGet(out r, out g, out b);
            // Each channel is scaled by 255, truncated and clamped to a byte, then shifted into
            // place. For example, r = 0.5 gives (int)127.5 = 127 in bits 16-23, and alpha 1 gives
            // 255 in bits 24-31, which makes the result negative.
            return
                (Clamp((int)(_alpha * 255), 0, 255) << 24) |
                (Clamp((int)(r * 255), 0, 255) << 16) |
                (Clamp((int)(g * 255), 0, 255) << 8) |
                (Clamp((int)(b * 255), 0, 255));
        }

        public void SetI(int color)
        {
            // Only the low three bytes are read, so the alpha byte of color is ignored and A keeps
            // its value.
            InternalSet(((color >> 16) & 0xff) / (float)0xff, ((color >> 8) & 0xff) / (float)0xff, (color & 0xff) / (float)0xff);
        }

        private int Clamp(int v, int a, int b)
        {
            if (v < a) return a;
            if (v > b) return b;
            return v;
        }
    }
}
