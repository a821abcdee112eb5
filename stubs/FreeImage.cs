// Stand-in for the FreeImage .NET wrapper, which no package registry here serves. It holds only
// the members that src/ calls and hands each one on to the native FreeImage library
// (Debian's libfreeimage3) through DllImport.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>
    /// An image held by the native library.
    /// </summary>
    public struct FIBITMAP
    {
        private IntPtr data;
    }

    /// <summary>
    /// Image formats, with the native library's values.
    /// </summary>
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_TARGA = 17
    }

    public enum FREE_IMAGE_LOAD_FLAGS
    {
        DEFAULT = 0
    }

    public enum FREE_IMAGE_SAVE_FLAGS
    {
        DEFAULT = 0
    }

    public static class FreeImage
    {
        private const string Library = "libfreeimage.so.3";

        [DllImport(Library, EntryPoint = "FreeImage_GetVersion")]
        private static extern IntPtr GetVersion();

        [DllImport(Library, EntryPoint = "FreeImage_GetFileType")]
        public static extern FREE_IMAGE_FORMAT GetFileType(string filename, int size);

        [DllImport(Library, EntryPoint = "FreeImage_GetFIFFromFilename")]
        public static extern FREE_IMAGE_FORMAT GetFIFFromFilename(string filename);

        [DllImport(Library, EntryPoint = "FreeImage_FIFSupportsReading")]
        public static extern bool FIFSupportsReading(FREE_IMAGE_FORMAT fif);

        [DllImport(Library, EntryPoint = "FreeImage_Load")]
        public static extern FIBITMAP Load(FREE_IMAGE_FORMAT fif, string filename, FREE_IMAGE_LOAD_FLAGS flags);

        [DllImport(Library, EntryPoint = "FreeImage_Save")]
        private static extern bool Save(FREE_IMAGE_FORMAT fif, FIBITMAP dib, string filename, FREE_IMAGE_SAVE_FLAGS flags);

        [DllImport(Library, EntryPoint = "FreeImage_Unload")]
        public static extern void Unload(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_GetBPP")]
        public static extern uint GetBPP(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_GetWidth")]
        public static extern uint GetWidth(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_GetHeight")]
        public static extern uint GetHeight(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_GetPitch")]
        public static extern uint GetPitch(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_GetBits")]
        public static extern IntPtr GetBits(FIBITMAP dib);

        [DllImport(Library, EntryPoint = "FreeImage_ConvertFromRawBits")]
        private static extern FIBITMAP ConvertFromRawBits(IntPtr bits, int width, int height, int pitch, uint bpp,
            uint redMask, uint greenMask, uint blueMask, bool topdown);

        /// <summary>
        /// False when the native library cannot be loaded.
        /// </summary>
        public static bool IsAvailable()
        {
            try
            {
                return GetVersion() != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves a GDI+ bitmap as 32-bit pixels in the given format.
        /// </summary>
        public static bool SaveBitmap(Bitmap bitmap, string filename, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                // GDI+ rows run top-down in B, G, R, A byte order.
                FIBITMAP dib = ConvertFromRawBits(data.Scan0, data.Width, data.Height, data.Stride, 32,
                    0x00FF0000, 0x0000FF00, 0x000000FF, true);
                bool saved = Save(format, dib, filename, flags);
                Unload(dib);
                return saved;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
