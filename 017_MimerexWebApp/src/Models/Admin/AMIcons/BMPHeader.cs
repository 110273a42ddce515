/*
 * Mirrors the BMP file header, info header and palette entry, with fields in the byte order of the
 * format.
 */
using System.Runtime.InteropServices;

namespace Mimerex.WebApp.Models.Admin.AMIcons
{
    /// <summary>
    /// Pack = 1 removes padding, so the fields fill 2+4+2+2+4 = 14 bytes instead of bfSize being
    /// aligned to offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BitmapFileHeader
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }

    /// <summary>
    /// Its fields already fall on natural boundaries, so they total 4+4+4+2+2+6×4 = 40 bytes with
    /// no padding.
    /// </summary>
    public struct BitmapInfoHeader
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    public struct RGBQuad
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }
}
