// Stand-in for the Unity build of ZXing.Net (ZXing): its BarcodeReader and IBarcodeReader.Decode(Color32[], ...) on
// top of the ZXing.Net package. The package already has ZXing.IBarcodeReader, so the Color32 decoding is an extension.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric, IBarcodeReader { }

    public static class Color32BarcodeReader
    {
        public static Result Decode(this IBarcodeReader reader, Color32[] pixels, int width, int height)
        {
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                bytes[i * 4] = pixels[i].r;
                bytes[i * 4 + 1] = pixels[i].g;
                bytes[i * 4 + 2] = pixels[i].b;
                bytes[i * 4 + 3] = pixels[i].a;
            }
            return reader.Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
