/*
 * Loads any image file FreeImage can read into a System.Drawing Bitmap that owns its own pixels,
 * or returns null. The format is taken from the file's contents first and from its extension only
 * when that fails. Only 16, 24 and 32 bits per pixel are mapped to a GDI+ pixel format. The Bitmap
 * is built directly over FreeImage's pixel memory, flipped, and then copied before that memory is
 * released, so Unload must come after the Clone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using FreeImageAPI;

namespace UITexMaker
{
    public static class FreeImageHelper
    {
        private struct RGBQUAD
        {
            internal byte Blue;
            internal byte Green;
            internal byte Red;
            internal byte Reserved;
        }

        /// <summary>
        /// 使用FreeImage.NET.dll调用FreeImage.dll加载文件为Bitmap。
        /// </summary>
        public static Bitmap LoadBitmapFormFreeImage(string FileName)
        {
            Bitmap bits = null;
            FREE_IMAGE_FORMAT fif = FREE_IMAGE_FORMAT.FIF_UNKNOWN;
            // When the native FreeImage library cannot be loaded, nothing is attempted and null is
            // returned.
            if (FreeImage.IsAvailable())
            {
                fif = FreeImage.GetFileType(FileName, 0);
                if (fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
                    fif = FreeImage.GetFIFFromFilename(FileName);
                if (fif != FREE_IMAGE_FORMAT.FIF_UNKNOWN && FreeImage.FIFSupportsReading(fif))
                {
                    FIBITMAP dib = FreeImage.Load(fif, FileName, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
                    uint bpp = FreeImage.GetBPP(dib);
                    PixelFormat pixelFormat;
                    switch (bpp)
                    {
                        case 16:
                            pixelFormat = PixelFormat.Format16bppRgb555;
                            break;
                        case 24:
                            pixelFormat = PixelFormat.Format24bppRgb;
                            break;
                        case 32:
                            pixelFormat = PixelFormat.Format32bppArgb;
                            break;
                        // Palette, 1/4/8-bit and high-precision images have no pixel format here,
                        // so the loaded image is released before returning null.
                        default:
                            FreeImage.Unload(dib);
                            return null;
                    }
                    uint bitmapWidth = FreeImage.GetWidth(dib);
                    uint bitmapHeight = FreeImage.GetHeight(dib);
                    uint bitmapPitch = FreeImage.GetPitch(dib);
                    IntPtr bitmapData = FreeImage.GetBits(dib);
                    // The stride is FreeImage's pitch, which includes its row padding, so GDI+
                    // walks the rows exactly as FreeImage laid them out.
                    bits = new Bitmap((int)bitmapWidth, (int)bitmapHeight, (int)bitmapPitch, pixelFormat, bitmapData);
                    // FreeImage stores scan lines bottom-up, so a 180° turn followed by a
                    // horizontal flip amounts to a vertical flip that makes the image upright.
                    bits.RotateFlip(RotateFlipType.Rotate180FlipX);
                    // The Bitmap was built over FreeImage's own pixel memory, which this Unload
                    // frees, so the bitmap returned is a copy that owns its pixels.
                    bits = bits.Clone(new Rectangle(Point.Empty, bits.Size), pixelFormat);
                    FreeImage.Unload(dib);
                    return bits;
                }
            }
            return null;
        }
	}
}
