/*
 * Wraps a 32-bit float depth texture on the GPU and keeps a CPU copy that is read back only when
 * the texture may have changed. Lookups take coordinates in the range -1 to 1, map them to pixels
 * and return either the nearest depth or a bilinear blend. Out-of-range positions read as 1, the
 * far depth. The depths can also be exported as an image, or saved as a heatmap picture for
 * debugging.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Vortice.DXGI;


namespace Dental.VisLib.Articulator
{
    public class DepthMap: IDisposable
    {
        
        private readonly DX_Texture2D_DS<float> _texture;
        private float[] _download = null;
        /// <summary>
        /// Marking the map dirty here makes the first lookup download the texture.
        /// </summary>
        internal DepthMap(int w, int h, DX_Context ic) {
            _isDirty = true;
            DX_Resource.Resize(ref _texture, ic, Format.D32_Float, w, h, 1);
            Clear();
        }
        /// <summary>
        /// This flag tells Download whether the GPU texture may differ from the CPU copy.
        /// </summary>
        bool _isDirty = false;
        /// <summary>
        /// Set by GPUCollision: the map holds the moving jaw, in its unmoved place.
        /// </summary>
        internal bool OfMoving;
        internal void Clear()
        {
            // Since 1 is the far depth, pixels that nothing was drawn into read as empty.
            _texture.Clear(1); // far distance is 1, near distance=0
        }
        internal  DX_Texture2D_DS<float> Texture
        {
            get {
                // Callers get the texture to render into it, so every access forces a fresh
                // download on the next lookup. Code in this class uses _texture directly, so its
                // own reads do not mark it dirty.
                _isDirty = true;
                return _texture;
            }
        }
        internal  float DepthAtNN(float x, float y) {
            var hW = 0.5f * _texture.W;
            var hH = 0.5f * _texture.H;

            // Adding 0.5 before truncating rounds to the nearest pixel; with W=100, x=0 gives 50
            // and x=-1 gives 0, while x=1 gives 100, which is out of range and returns 1.
            var i = (int)(hW*(x +1)+ 0.5f);
            var j = (int)(hH * (y + 1) + 0.5f);
            if (i < 0 || i >= _texture.W || j < 0 || j >= _texture.H) return 1.0f;
            var pixelNumber = j * _texture.W + i;
            return Download[pixelNumber]; 
        }
        internal  float DepthAt(float x, float y)
        {
            float hW = 0.5f * _texture.W;
            float hH = 0.5f * _texture.H;

            // Unlike DepthAtNN there is no half-pixel offset. With W=100 and x=0.01, x becomes
            // 50.5, so i=50, tx=0.5 and the result is the average of columns 50 and 51.
            x = hW * (x + 1f);
            y = hH * (y + 1f);
            int i = (int) x;
            int j = (int) y;
            float d00 = DepthAt(i, j);
            float d01 = DepthAt(i, j + 1);
            float d10 = DepthAt(i + 1, j);
            float d11 = DepthAt(i + 1, j + 1);

            float tx = x - i;
            float ty = y - j;

            float d0 = (1 - tx) * d00 + tx * d10;
            float d1 = (1 - tx) * d01 + tx * d11;

            return (1 - ty) * d0 + ty * d1;
        }
        private  float DepthAt(int i, int j) {          
            // When only one index is one step past an edge, it is pulled back onto that edge, so
            // sampling at the last column or row reuses the edge values.
            if (i < 0 || i >= _texture.W || j < 0 || j >= _texture.H) {
                if (i == -1) { i++; }
                else if (i == _texture.W) { i--; }
                else if (j == -1) { j++; }
                else if (j == _texture.H) { j--; }
                else { return 1; } // far => no shadows (corner case)            
            }
            int pixelNumber = j * _texture.W + i;
            return Download[pixelNumber];
        }
        private float[] Download {
            get {
                // The buffer is allocated once at W*H, and a GPU read-back happens only while the
                // map is dirty, so many lookups after one render cost a single download.
                if (_download == null) { _download = new float[_texture.W * _texture.H]; }
                if (_isDirty) {                    
                    _texture.Download(_download);
                    _isDirty = false;
                }
                return _download;
            }
        }
        public int W => _texture.W;
        public int H => _texture.H;
        public SoftwareImageF AsSoftwareImageF() => new SoftwareImageF(Download.ToArrayCopy(), _texture.W, _texture.H);
        public async Task DBG_SaveAsAsync(string filename) {
            byte[] bitmap = new byte[_texture.W * _texture.H * 4];
            
            // Subtracting the minimum makes the nearest pixel 0; a depth 0.25 above it gives
            // heatmap input 1.0. Bytes are written in blue, green, red, alpha order with alpha
            // fixed at 255, and the image goes to the local storage folder.
            var minDepth = Download.Min();
            for (var j = 0; j < _texture.H; j++)
            {
                for (var i = 0; i < _texture.W; i++)
                {
                    var pixelNr = j * _texture.W + i;
                    var offset = pixelNr * 4;
                    float d = Download[pixelNr];
                    bitmap[offset + 3] = 255; // alpha
                    var color = Articulator.GetHeatmapColor(4*(d- minDepth));
                    bitmap[offset] = (byte)(color.B*255); // blue
                    bitmap[offset + 1] = (byte)(color.G * 255); // green
                    bitmap[offset+ 2] = (byte)(color.R * 255);
                }
            }
            var imageFormats = ImageFormats.Instance;
            var image = new SoftwareImage4(bitmap, _texture.W, _texture.H);
            var lfolder = await DataStorage.LocalFolder.GetLTSAsync();
            await imageFormats.WriteBGRAImageAsync(image, lfolder, filename, false );
        }

        public void Dispose()
        {
            _texture?.Dispose();
        }
    }
}
