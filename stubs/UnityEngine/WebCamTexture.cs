// Stand-in for Unity's WebCamTexture (UnityEngine): the device camera. While playing, with the camera permission granted,
// it shows the image that the user holds up (host: `camera FILE`, a binary PPM), else a blank frame of the requested size,
// a new frame every frame; its size is 16x16 until the first frame, then that of the last frame.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class WebCamTexture : Texture
    {
        static Color32[] _image;
        static int _imageWidth;
        static int _imageHeight;

        readonly int _requestedWidth;
        readonly int _requestedHeight;
        int _width = 16;
        int _height = 16;
        bool _playing;

        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS)
        {
            _requestedWidth = requestedWidth;
            _requestedHeight = requestedHeight;
        }

        // Holds a binary PPM (P6) in front of the camera; null takes it away.
        internal static void Hold(string ppmPath)
        {
            _image = null;
            if (ppmPath == null) return;
            var data = File.ReadAllBytes(ppmPath);
            int pos = 0;
            string Token()
            {
                while (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#')
                {
                    if (data[pos] == '#') pos = System.Array.IndexOf(data, (byte)'\n', pos);
                    pos++;
                }
                int start = pos;
                while (!char.IsWhiteSpace((char)data[pos])) pos++;
                return Encoding.ASCII.GetString(data, start, pos - start);
            }
            if (Token() != "P6") throw new InvalidDataException(ppmPath + " is not a binary PPM (P6)");
            int width = int.Parse(Token()), height = int.Parse(Token()), max = int.Parse(Token());
            if (max > 255) throw new InvalidDataException(ppmPath + ": 16-bit PPM");
            pos++;
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++, pos += 3)
                    pixels[(height - 1 - y) * width + x] = new Color32(
                        (byte)(data[pos] * 255 / max), (byte)(data[pos + 1] * 255 / max), (byte)(data[pos + 2] * 255 / max), 255);
            _image = pixels;
            _imageWidth = width;
            _imageHeight = height;
        }

        bool Showing => _playing && Stubs.Device.Get("cameraPermission", "ask") == "granted";

        public bool isPlaying => _playing;
        public bool didUpdateThisFrame => Showing;
        public override int width => Look()._width;
        public override int height => Look()._height;

        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        public Color32[] GetPixels32() => Showing && _image != null ? (Color32[])_image.Clone() : new Color32[width * height];

        WebCamTexture Look()
        {
            if (Showing)
            {
                _width = _image != null ? _imageWidth : _requestedWidth;
                _height = _image != null ? _imageHeight : _requestedHeight;
            }
            return this;
        }
    }
}
