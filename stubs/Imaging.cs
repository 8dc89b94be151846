// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Imaging): a real PNG decode
// (StbImageSharp), because CustomFont reads glyph boxes from the pixels.
using System;
using System.IO;
using StbImageSharp;

namespace Sce.PlayStation.Core.Imaging
{
    public struct ImageSize
    {
        public int Width;
        public int Height;
    }

    public class Image : IDisposable
    {
        byte[] file;
        byte[] pixels;

        public ImageSize Size { get; private set; }

        /// <summary>
        /// Reads the file as given (a missing file throws FileNotFoundException) and its size.
        /// </summary>
        public Image(string path)
        {
            file = File.ReadAllBytes(path);
            ImageInfo? info = ImageInfo.FromStream(new MemoryStream(file));
            if (info == null)
                throw new InvalidDataException("Not an image: " + path);
            Size = new ImageSize { Width = info.Value.Width, Height = info.Value.Height };
        }

        public void Decode()
        {
            pixels = ImageResult.FromMemory(file, ColorComponents.RedGreenBlueAlpha).Data;
        }

        /// <summary>
        /// The decoded pixels: Width*Height*4 bytes, row by row, each R, G, B, A. Decode first.
        /// </summary>
        public byte[] ToBuffer()
        {
            return pixels;
        }

        public void Dispose()
        {
            file = null;
            pixels = null;
        }
    }
}
