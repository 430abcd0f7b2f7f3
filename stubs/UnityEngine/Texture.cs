// Stand-in for Unity's Texture, Texture2D and TextureFormat (UnityEngine): pixels kept in memory; the screen has no
// pixels, so ReadPixels reads black; EncodeToJPG gives a binary PPM (P6) of the pixels, not a JPEG.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    public partial class Texture2D : Texture
    {
        int _width;
        int _height;
        Color32[] _pixels;

        internal Texture2D() : this(4, 4, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// textureFormat and mipChain are ignored here, unlike Unity; every pixel starts as an
        /// all-zero Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        public override int width => _width;
        public override int height => _height;

        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < _height; y++)
                for (int x = 0; x < (int)source.width && destX + x < _width; x++)
                    _pixels[(destY + y) * _width + destX + x] = new Color32(0, 0, 0, 255);
        }

        public void Apply() { }

        /// <summary>
        /// quality is ignored. Rows are written from the last y down, because texture rows are
        /// stored bottom-up and PPM rows run top-down.
        /// </summary>
        public byte[] EncodeToJPG(int quality)
        {
            var ppm = new MemoryStream();
            var header = Encoding.ASCII.GetBytes("P6\n" + _width + " " + _height + "\n255\n");
            ppm.Write(header, 0, header.Length);
            for (int y = _height - 1; y >= 0; y--)
                for (int x = 0; x < _width; x++)
                {
                    var p = _pixels[y * _width + x];
                    ppm.WriteByte(p.r);
                    ppm.WriteByte(p.g);
                    ppm.WriteByte(p.b);
                }
            return ppm.ToArray();
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }
}
