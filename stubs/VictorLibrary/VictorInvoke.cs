// Stand-in for the native Victor imaging library (the SELVEZAVictor_* entry points that
// VictorInvoke once imported from the vendor DLL). It keeps the DLL's image-descriptor contract:
// bottom-up DIB rows padded to 4 bytes, a BITMAPINFOHEADER with BiSizeImage, a 256-entry RGBQUAD
// palette for 8 bpp, ImageType bit 0 for grey and the library's negative return codes.
// TIFF work goes to BitMiracle.LibTiff.NET, JPEG work to BitMiracle.LibJpeg.NET; the blocks that
// savetiftobuffer/savejpgtobuffer hand out come from WindowsHelper.AllocBuffer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;
using SELVEZA.SharedLibrary.General.WindowsAPIs;

namespace SELVEZA.VictorLibrary
{
    public static class VictorInvoke
    {
        private const int NoError = 0;
        private const int BadFile = -1;
        private const int NoFile = -4;
        private const int BadTiff = -6;
        private const int BadMem = -14;
        private const int BadBuffer = -42;
        private const int NotJpeg = -43;
        private const int BadPointer = -52;
        private const int BadBpp = -5;

        private static readonly int HeaderSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));

        static VictorInvoke()
        {
            Tiff.SetErrorHandler(new QuietTiff());
        }

        private class QuietTiff : TiffErrorHandler
        {
            public override void ErrorHandler(Tiff tif, string method, string format, params object[] args) { }
            public override void WarningHandler(Tiff tif, string method, string format, params object[] args) { }
        }

        private class QuietJpeg : jpeg_error_mgr
        {
            public override void output_message() { }
        }

        #region image descriptors

        public static int SELVEZAVictor_allocimage(ref ImageDesc d, int width, int height, int bpp)
        {
            if (width <= 0 || height <= 0)
                return BadBuffer;
            if (bpp != 8 && bpp != 16 && bpp != 24 && bpp != 48)
                return BadBpp;
            uint stride = (uint)((width * bpp / 8 + 3) / 4 * 4);
            long size = (long)stride * height;
            int colors = bpp == 8 ? 256 : 0;
            IntPtr buff, header;
            try
            {
                buff = Marshal.AllocHGlobal(new IntPtr(size));
                header = Marshal.AllocHGlobal(HeaderSize + colors * 4);
            }
            catch (OutOfMemoryException)
            {
                return BadMem;
            }
            unsafe
            {
                byte* p = (byte*)buff.ToPointer();
                for (long i = 0; i < size; i++)
                    p[i] = 0;
            }
            BITMAPINFOHEADER h = new BITMAPINFOHEADER();
            h.BiSize = (uint)HeaderSize;
            h.BiWidth = width;
            h.BiHeight = height;
            h.BiPlanes = 1;
            h.BiBitCount = (ushort)bpp;
            h.BiSizeImage = (uint)size;
            h.BiClrUsed = (uint)colors;
            Marshal.StructureToPtr(h, header, false);
            d.ImageBuff = buff;
            d.BuffWidth = stride;
            d.StartX = 0;
            d.StartY = 0;
            d.EndX = (uint)width - 1;
            d.EndY = (uint)height - 1;
            d.BitmapInfoHeader = header;
            d.Colors = colors;
            d.Palette = colors == 0 ? IntPtr.Zero : header + HeaderSize;
            for (int i = 0; i < colors; i++)
                Marshal.WriteInt32(d.Palette, i * 4, i * 0x10101);
            d.hBitmap = IntPtr.Zero;
            return NoError;
        }

        public static int SELVEZAVictor_freeimage(ref ImageDesc d)
        {
            if (d.ImageBuff != IntPtr.Zero)
                Marshal.FreeHGlobal(d.ImageBuff);
            if (d.BitmapInfoHeader != IntPtr.Zero)
                Marshal.FreeHGlobal(d.BitmapInfoHeader);
            d.ImageBuff = IntPtr.Zero;
            d.BitmapInfoHeader = IntPtr.Zero;
            d.Palette = IntPtr.Zero;
            return NoError;
        }

        public static int SELVEZAVictor_copyimgdes(ref ImageDesc src, ref ImageDesc dst)
        {
            dst = src;
            return NoError;
        }

        public static int SELVEZAVictor_copyimagepalette(ref ImageDesc src, ref ImageDesc dst)
        {
            if (src.Palette == IntPtr.Zero || dst.Palette == IntPtr.Zero)
                return BadBuffer;
            int n = Math.Min(src.Colors, 256);
            for (int i = 0; i < n; i++)
                Marshal.WriteInt32(dst.Palette, i * 4, Marshal.ReadInt32(src.Palette, i * 4));
            dst.Colors = src.Colors;
            return NoError;
        }

        /// <summary>Width, height and bits per pixel of a descriptor; false when it has no buffer.</summary>
        private static bool Describe(ref ImageDesc d, out int w, out int h, out int bpp)
        {
            w = (int)(d.EndX - d.StartX + 1);
            h = (int)(d.EndY - d.StartY + 1);
            bpp = 0;
            if (d.ImageBuff == IntPtr.Zero || d.BitmapInfoHeader == IntPtr.Zero)
                return false;
            bpp = Marshal.ReadInt16(d.BitmapInfoHeader, 14);
            return true;
        }

        #endregion

        #region pixel operations

        /// <summary>Bilinear scaling of src into the already allocated dst of the same depth.</summary>
        public static unsafe int SELVEZAVictor_resize(ref ImageDesc src, ref ImageDesc dst)
        {
            int sw, sh, sb, dw, dh, db;
            if (!Describe(ref src, out sw, out sh, out sb) || !Describe(ref dst, out dw, out dh, out db))
                return BadPointer;
            if (sb != db)
                return BadBpp;
            int ch = (sb == 24 || sb == 48) ? 3 : 1;
            bool wide = sb == 16 || sb == 48;
            byte* s = (byte*)src.ImageBuff.ToPointer();
            byte* t = (byte*)dst.ImageBuff.ToPointer();
            for (int y = 0; y < dh; y++)
            {
                double fy = dh > 1 ? (double)y * (sh - 1) / (dh - 1) : 0;
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, sh - 1);
                double ay = fy - y0;
                for (int x = 0; x < dw; x++)
                {
                    double fx = dw > 1 ? (double)x * (sw - 1) / (dw - 1) : 0;
                    int x0 = (int)fx, x1 = Math.Min(x0 + 1, sw - 1);
                    double ax = fx - x0;
                    for (int c = 0; c < ch; c++)
                    {
                        double v = (1 - ay) * ((1 - ax) * Sample(s, src.BuffWidth, sh, y0, x0 * ch + c, wide) + ax * Sample(s, src.BuffWidth, sh, y0, x1 * ch + c, wide))
                            + ay * ((1 - ax) * Sample(s, src.BuffWidth, sh, y1, x0 * ch + c, wide) + ax * Sample(s, src.BuffWidth, sh, y1, x1 * ch + c, wide));
                        SetSample(t, dst.BuffWidth, dh, y, x * ch + c, wide, (int)(v + 0.5));
                    }
                }
            }
            dst.ImageType = src.ImageType;
            if (src.Palette != IntPtr.Zero && dst.Palette != IntPtr.Zero)
                SELVEZAVictor_copyimagepalette(ref src, ref dst);
            else
                dst.Colors = src.Colors;
            return NoError;
        }

        /// <summary>Sample i of image row y (row 0 at the top, stored last).</summary>
        private static unsafe int Sample(byte* buf, uint stride, int h, int y, int i, bool wide)
        {
            byte* row = buf + (long)(h - 1 - y) * stride;
            return wide ? ((ushort*)row)[i] : row[i];
        }

        private static unsafe void SetSample(byte* buf, uint stride, int h, int y, int i, bool wide, int v)
        {
            byte* row = buf + (long)(h - 1 - y) * stride;
            if (wide)
                ((ushort*)row)[i] = (ushort)v;
            else
                row[i] = (byte)v;
        }

        public static unsafe int SELVEZAVictor_convertgray16to8(ref ImageDesc src16, ref ImageDesc dst8)
        {
            int sw, sh, sb, dw, dh, db;
            if (!Describe(ref src16, out sw, out sh, out sb) || !Describe(ref dst8, out dw, out dh, out db))
                return BadPointer;
            if (sb != 16 || db != 8 || sw != dw || sh != dh)
                return BadBpp;
            byte* s = (byte*)src16.ImageBuff.ToPointer();
            byte* t = (byte*)dst8.ImageBuff.ToPointer();
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                    SetSample(t, dst8.BuffWidth, dh, y, x, false, Sample(s, src16.BuffWidth, sh, y, x, true) >> 8);
            dst8.ImageType |= 1;
            return NoError;
        }

        /// <summary>Channel ch (0 blue, 1 green, 2 red) of a 24/48-bit image into an 8/16-bit grey one.</summary>
        public static int SELVEZAVictor_getchannel(ref ImageDesc rgb, ref ImageDesc gray, int ch)
        {
            return CopyChannel(ref rgb, ref gray, ch, true);
        }

        /// <summary>An 8/16-bit grey image into channel ch (0 blue, 1 green, 2 red) of a 24/48-bit one.</summary>
        public static int SELVEZAVictor_setchannel(ref ImageDesc gray, ref ImageDesc rgb, int ch)
        {
            return CopyChannel(ref rgb, ref gray, ch, false);
        }

        private static unsafe int CopyChannel(ref ImageDesc rgb, ref ImageDesc gray, int ch, bool toGray)
        {
            int cw, chh, cb, gw, gh, gb;
            if (!Describe(ref rgb, out cw, out chh, out cb) || !Describe(ref gray, out gw, out gh, out gb))
                return BadPointer;
            if (cb != gb * 3 || cw != gw || chh != gh || ch < 0 || ch > 2)
                return BadBpp;
            bool wide = gb == 16;
            byte* c = (byte*)rgb.ImageBuff.ToPointer();
            byte* g = (byte*)gray.ImageBuff.ToPointer();
            for (int y = 0; y < gh; y++)
                for (int x = 0; x < gw; x++)
                {
                    if (toGray)
                        SetSample(g, gray.BuffWidth, gh, y, x, wide, Sample(c, rgb.BuffWidth, chh, y, x * 3 + ch, wide));
                    else
                        SetSample(c, rgb.BuffWidth, chh, y, x * 3 + ch, wide, Sample(g, gray.BuffWidth, gh, y, x, wide));
                }
            return NoError;
        }

        #endregion

        #region TIFF

        public static int SELVEZAVictor_unlockLZW(uint code)
        {
            // LibTiff.NET needs no licence key for LZW.
            return NoError;
        }

        public static int SELVEZAVictor_tiffinfo(string file, ref TiffData t)
        {
            if (file == null || !File.Exists(file))
                return NoFile;
            return TiffInfo(ReadFile(file), ref t);
        }

        public static int SELVEZAVictor_tiffinfofrombuffer(byte[] buf, ref TiffData t)
        {
            if (buf == null)
                return BadPointer;
            return TiffInfo(buf, ref t);
        }

        public static int SELVEZAVictor_tiffinfofrombuffer(IntPtr buf, ref TiffData t)
        {
            if (buf == IntPtr.Zero)
                return BadPointer;
            byte[] data = CopyTiff(buf);
            return data == null ? BadTiff : TiffInfo(data, ref t);
        }

        public static int SELVEZAVictor_loadtif(string file, ref ImageDesc d)
        {
            if (file == null || !File.Exists(file))
                return NoFile;
            return LoadTiff(ReadFile(file), ref d);
        }

        public static int SELVEZAVictor_loadtiffrombuffer(byte[] buf, ref ImageDesc d)
        {
            if (buf == null)
                return BadPointer;
            return LoadTiff(buf, ref d);
        }

        public static int SELVEZAVictor_loadtiffrombuffer(IntPtr buf, ref ImageDesc d)
        {
            if (buf == IntPtr.Zero)
                return BadPointer;
            byte[] data = CopyTiff(buf);
            return data == null ? BadTiff : LoadTiff(data, ref d);
        }

        /// <summary>Writes an uncompressed (cmp 0) or LZW TIFF of an 8/16/24/48-bit image.</summary>
        public static int SELVEZAVictor_savetif(string file, ref ImageDesc d, int cmp)
        {
            byte[] data;
            int ret = SaveTiff(ref d, cmp, out data);
            if (ret != NoError)
                return ret;
            try
            {
                File.WriteAllBytes(file, data);
            }
            catch (Exception)
            {
                return NoFile;
            }
            return NoError;
        }

        public static int SELVEZAVictor_savetiftobuffer(ref IntPtr buf, ref ImageDesc d, int cmp)
        {
            byte[] data;
            int ret = SaveTiff(ref d, cmp, out data);
            if (ret == NoError)
                buf = ToBlock(data);
            return ret;
        }

        private static byte[] ReadFile(string file)
        {
            return File.ReadAllBytes(file);
        }

        private static Tiff OpenTiff(byte[] data)
        {
            if (data.Length < 8 || !((data[0] == 'I' && data[1] == 'I' && data[2] == 42 && data[3] == 0) ||
                (data[0] == 'M' && data[1] == 'M' && data[2] == 0 && data[3] == 42)))
                return null;
            try
            {
                return Tiff.ClientOpen("buffer", "r", new MemoryStream(data), new TiffStream());
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int Field(Tiff tif, TiffTag tag, int missing)
        {
            FieldValue[] v = tif.GetField(tag);
            return v == null ? missing : v[0].ToInt();
        }

        private static int TiffInfo(byte[] data, ref TiffData t)
        {
            using (Tiff tif = OpenTiff(data))
            {
                if (tif == null)
                    return BadTiff;
                t.Width = (uint)Field(tif, TiffTag.IMAGEWIDTH, 0);
                t.Length = (uint)Field(tif, TiffTag.IMAGELENGTH, 0);
                t.VictorBitCount = Field(tif, TiffTag.BITSPERSAMPLE, 1) * Field(tif, TiffTag.SAMPLESPERPIXEL, 1);
                return NoError;
            }
        }

        /// <summary>Decodes page 1 into the buffer that d already holds (same size and depth).</summary>
        private static unsafe int LoadTiff(byte[] data, ref ImageDesc d)
        {
            using (Tiff tif = OpenTiff(data))
            {
                if (tif == null)
                    return BadTiff;
                int w = Field(tif, TiffTag.IMAGEWIDTH, 0);
                int h = Field(tif, TiffTag.IMAGELENGTH, 0);
                int bits = Field(tif, TiffTag.BITSPERSAMPLE, 1);
                int spp = Field(tif, TiffTag.SAMPLESPERPIXEL, 1);
                Photometric photo = (Photometric)Field(tif, TiffTag.PHOTOMETRIC, 1);
                int dw, dh, db;
                if (!Describe(ref d, out dw, out dh, out db))
                    return BadBuffer;
                if (dw != w || dh != h || db != bits * spp)
                    return BadBuffer;
                if (!(spp == 1 && (bits == 8 || bits == 16)) && !(spp == 3 && bits == 8 && photo == Photometric.RGB))
                    return BadTiff;
                if (Field(tif, TiffTag.PLANARCONFIG, 1) != (int)PlanarConfig.CONTIG || tif.IsTiled())
                    return BadTiff;
                byte[] line = new byte[tif.ScanlineSize()];
                int rowBytes = w * db / 8;
                byte* buff = (byte*)d.ImageBuff.ToPointer();
                for (int y = 0; y < h; y++)
                {
                    if (!tif.ReadScanline(line, y))
                        return BadTiff;
                    byte* row = buff + (long)(h - 1 - y) * d.BuffWidth;
                    for (int i = 0; i < rowBytes; i++)
                    {
                        byte v = line[i];
                        if (spp == 3)
                            v = line[i - i % 3 + 2 - i % 3];
                        row[i] = v;
                    }
                    if (photo == Photometric.MINISWHITE)
                    {
                        if (bits == 8)
                            for (int i = 0; i < w; i++)
                                row[i] = (byte)(255 - row[i]);
                        else
                            for (int i = 0; i < w; i++)
                                ((ushort*)row)[i] = (ushort)(65535 - ((ushort*)row)[i]);
                    }
                }
                d.Colors = 0;
                d.ImageType &= ~1;
                if (photo == Photometric.PALETTE)
                {
                    FieldValue[] map = tif.GetField(TiffTag.COLORMAP);
                    if (map == null || d.Palette == IntPtr.Zero)
                        return BadTiff;
                    short[] r = map[0].ToShortArray(), g = map[1].ToShortArray(), b = map[2].ToShortArray();
                    RGBQUAD* pal = (RGBQUAD*)d.Palette.ToPointer();
                    for (int i = 0; i < 256; i++)
                    {
                        bool has = i < r.Length;
                        pal[i].RGBRed = has ? (byte)((ushort)r[i] >> 8) : (byte)0;
                        pal[i].RGBGreen = has ? (byte)((ushort)g[i] >> 8) : (byte)0;
                        pal[i].RGBBlue = has ? (byte)((ushort)b[i] >> 8) : (byte)0;
                        pal[i].RGBReserved = 0;
                    }
                    d.Colors = 256;
                }
                else if (spp == 1)
                {
                    d.ImageType |= 1;
                }
                return NoError;
            }
        }

        private static unsafe int SaveTiff(ref ImageDesc d, int cmp, out byte[] data)
        {
            data = null;
            int w, h, bpp;
            if (!Describe(ref d, out w, out h, out bpp))
                return BadPointer;
            if (bpp != 8 && bpp != 16 && bpp != 24 && bpp != 48)
                return BadBpp;
            int spp = bpp >= 24 ? 3 : 1;
            int bits = bpp / spp;
            bool palette = bpp == 8 && (d.ImageType & 1) == 0 && d.Colors != 0 && d.Palette != IntPtr.Zero;
            MemoryStream ms = new MemoryStream();
            using (Tiff tif = Tiff.ClientOpen("buffer", "w", ms, new TiffStream()))
            {
                if (tif == null)
                    return BadMem;
                tif.SetField(TiffTag.IMAGEWIDTH, w);
                tif.SetField(TiffTag.IMAGELENGTH, h);
                tif.SetField(TiffTag.BITSPERSAMPLE, bits);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, spp);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.COMPRESSION, cmp == 0 ? Compression.NONE : Compression.LZW);
                tif.SetField(TiffTag.ROWSPERSTRIP, h);
                tif.SetField(TiffTag.PHOTOMETRIC, spp == 3 ? Photometric.RGB : palette ? Photometric.PALETTE : Photometric.MINISBLACK);
                if (palette)
                {
                    short[] r = new short[256], g = new short[256], b = new short[256];
                    RGBQUAD* pal = (RGBQUAD*)d.Palette.ToPointer();
                    for (int i = 0; i < 256 && i < d.Colors; i++)
                    {
                        r[i] = (short)(pal[i].RGBRed * 257);
                        g[i] = (short)(pal[i].RGBGreen * 257);
                        b[i] = (short)(pal[i].RGBBlue * 257);
                    }
                    tif.SetField(TiffTag.COLORMAP, r, g, b);
                }
                int rowBytes = w * bpp / 8;
                int size = bits / 8;
                byte[] line = new byte[rowBytes];
                byte* buff = (byte*)d.ImageBuff.ToPointer();
                for (int y = 0; y < h; y++)
                {
                    byte* row = buff + (long)(h - 1 - y) * d.BuffWidth;
                    if (spp == 3)
                    {
                        // BGR (or 16-bit B,G,R) in the DIB, RGB in the file.
                        for (int x = 0; x < w; x++)
                            for (int c = 0; c < 3; c++)
                                for (int k = 0; k < size; k++)
                                    line[(x * 3 + c) * size + k] = row[(x * 3 + 2 - c) * size + k];
                    }
                    else
                    {
                        Marshal.Copy(new IntPtr(row), line, 0, rowBytes);
                    }
                    if (!tif.WriteScanline(line, y))
                        return BadMem;
                }
                tif.WriteDirectory();
                tif.Flush();
            }
            data = ms.ToArray();
            return NoError;
        }

        /// <summary>
        /// Copies a TIFF that sits in memory with no length given: its extent is found by walking the
        /// IFD chain and every value, strip and tile the directories point at.
        /// </summary>
        private static unsafe byte[] CopyTiff(IntPtr buf)
        {
            byte* p = (byte*)buf.ToPointer();
            bool big;
            if (p[0] == 'I' && p[1] == 'I' && p[2] == 42 && p[3] == 0)
                big = false;
            else if (p[0] == 'M' && p[1] == 'M' && p[2] == 0 && p[3] == 42)
                big = true;
            else
                return null;
            long end = 8;
            long ifd = U32(p + 4, big);
            int guard = 0;
            while (ifd != 0 && guard++ < 1000)
            {
                int n = U16(p + ifd, big);
                end = Math.Max(end, ifd + 2 + 12 * n + 4);
                long[] offsets = null, counts = null;
                for (int i = 0; i < n; i++)
                {
                    byte* e = p + ifd + 2 + 12 * i;
                    int tag = U16(e, big), type = U16(e + 2, big);
                    long count = U32(e + 4, big);
                    int unit = type == 3 || type == 8 ? 2 : type == 4 || type == 9 || type == 11 ? 4 : type == 5 || type == 10 || type == 12 ? 8 : 1;
                    byte* values = e + 8;
                    if (unit * count > 4)
                    {
                        long at = U32(e + 8, big);
                        end = Math.Max(end, at + unit * count);
                        values = p + at;
                    }
                    if (tag == 273 || tag == 324 || tag == 279 || tag == 325)
                    {
                        long[] list = new long[count];
                        for (int k = 0; k < count; k++)
                            list[k] = unit == 2 ? U16(values + 2 * k, big) : U32(values + 4 * k, big);
                        if (tag == 273 || tag == 324)
                            offsets = list;
                        else
                            counts = list;
                    }
                }
                if (offsets != null && counts != null)
                    for (int k = 0; k < offsets.Length && k < counts.Length; k++)
                        end = Math.Max(end, offsets[k] + counts[k]);
                ifd = U32(p + ifd + 2 + 12 * n, big);
            }
            byte[] data = new byte[end];
            Marshal.Copy(buf, data, 0, data.Length);
            return data;
        }

        private static unsafe int U16(byte* p, bool big)
        {
            return big ? (p[0] << 8) | p[1] : p[0] | (p[1] << 8);
        }

        private static unsafe long U32(byte* p, bool big)
        {
            return big ? ((long)p[0] << 24) | ((long)p[1] << 16) | ((long)p[2] << 8) | p[3]
                : p[0] | ((long)p[1] << 8) | ((long)p[2] << 16) | ((long)p[3] << 24);
        }

        #endregion

        #region JPEG

        public static int SELVEZAVictor_jpeginfofrombuffer(byte[] buf, ref JpegData j)
        {
            if (buf == null)
                return BadPointer;
            return JpegInfo(buf, ref j);
        }

        public static int SELVEZAVictor_jpeginfofrombuffer(IntPtr buf, ref JpegData j)
        {
            if (buf == IntPtr.Zero)
                return BadPointer;
            byte[] data = CopyJpeg(buf);
            return data == null ? NotJpeg : JpegInfo(data, ref j);
        }

        public static int SELVEZAVictor_loadjpgfrombuffer(byte[] buf, ref ImageDesc d)
        {
            if (buf == null)
                return BadPointer;
            return LoadJpeg(buf, ref d);
        }

        public static int SELVEZAVictor_loadjpgfrombuffer(IntPtr buf, ref ImageDesc d)
        {
            if (buf == IntPtr.Zero)
                return BadPointer;
            byte[] data = CopyJpeg(buf);
            return data == null ? NotJpeg : LoadJpeg(data, ref d);
        }

        /// <summary>Encodes an 8-bit grey or 24-bit colour image as JPEG at quality 1..100.</summary>
        public static unsafe int SELVEZAVictor_savejpgtobuffer(ref IntPtr buf, ref ImageDesc d, int quality)
        {
            int w, h, bpp;
            if (!Describe(ref d, out w, out h, out bpp))
                return BadPointer;
            if (bpp != 8 && bpp != 24)
                return BadBpp;
            int comp = bpp / 8;
            MemoryStream ms = new MemoryStream();
            try
            {
                jpeg_compress_struct c = new jpeg_compress_struct(new QuietJpeg());
                c.jpeg_stdio_dest(ms);
                c.Image_width = w;
                c.Image_height = h;
                c.Input_components = comp;
                c.In_color_space = comp == 1 ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
                c.jpeg_set_defaults();
                c.jpeg_set_quality(Math.Max(1, Math.Min(100, quality)), true);
                c.jpeg_start_compress(true);
                byte[][] line = new byte[][] { new byte[w * comp] };
                byte* buff = (byte*)d.ImageBuff.ToPointer();
                for (int y = 0; y < h; y++)
                {
                    byte* row = buff + (long)(h - 1 - y) * d.BuffWidth;
                    for (int i = 0; i < w * comp; i++)
                        line[0][i] = comp == 3 ? row[i - i % 3 + 2 - i % 3] : row[i];
                    c.jpeg_write_scanlines(line, 1);
                }
                c.jpeg_finish_compress();
            }
            catch (Exception)
            {
                return BadFile;
            }
            buf = ToBlock(ms.ToArray());
            return NoError;
        }

        private static jpeg_decompress_struct OpenJpeg(byte[] data)
        {
            if (data.Length < 3 || data[0] != 0xFF || data[1] != 0xD8 || data[2] != 0xFF)
                return null;
            jpeg_decompress_struct j = new jpeg_decompress_struct(new QuietJpeg());
            j.jpeg_stdio_src(new MemoryStream(data));
            j.jpeg_read_header(true);
            return j;
        }

        private static int JpegInfo(byte[] data, ref JpegData info)
        {
            try
            {
                jpeg_decompress_struct j = OpenJpeg(data);
                if (j == null)
                    return NotJpeg;
                info.Width = (uint)j.Image_width;
                info.Length = (uint)j.Image_height;
                info.NoOfComponents = (uint)j.Num_components;
                info.VictorBitCount = j.Num_components == 1 ? 8 : 24;
                return NoError;
            }
            catch (Exception)
            {
                return BadFile;
            }
        }

        private static unsafe int LoadJpeg(byte[] data, ref ImageDesc d)
        {
            try
            {
                jpeg_decompress_struct j = OpenJpeg(data);
                if (j == null)
                    return NotJpeg;
                bool gray = j.Num_components == 1;
                if (!gray && j.Num_components != 3)
                    return BadFile;
                int dw, dh, db;
                if (!Describe(ref d, out dw, out dh, out db))
                    return BadBuffer;
                if (dw != j.Image_width || dh != j.Image_height || db != (gray ? 8 : 24))
                    return BadBuffer;
                j.Out_color_space = gray ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
                j.jpeg_start_decompress();
                int comp = gray ? 1 : 3;
                byte[][] line = new byte[][] { new byte[dw * comp] };
                byte* buff = (byte*)d.ImageBuff.ToPointer();
                for (int y = 0; y < dh; y++)
                {
                    j.jpeg_read_scanlines(line, 1);
                    byte* row = buff + (long)(dh - 1 - y) * d.BuffWidth;
                    for (int i = 0; i < dw * comp; i++)
                        row[i] = gray ? line[0][i] : line[0][i - i % 3 + 2 - i % 3];
                }
                j.jpeg_finish_decompress();
                d.Colors = 0;
                if (gray)
                    d.ImageType |= 1;
                else
                    d.ImageType &= ~1;
                return NoError;
            }
            catch (Exception)
            {
                return BadFile;
            }
        }

        /// <summary>
        /// Copies a JPEG that sits in memory with no length given: markers are walked up to EOI.
        /// </summary>
        private static unsafe byte[] CopyJpeg(IntPtr buf)
        {
            byte* p = (byte*)buf.ToPointer();
            if (p[0] != 0xFF || p[1] != 0xD8)
                return null;
            long i = 2;
            while (true)
            {
                if (p[i] != 0xFF)
                    return null;
                while (p[i] == 0xFF)
                    i++;
                byte m = p[i++];
                if (m == 0xD9)
                    break;
                if (m == 0x01 || (m >= 0xD0 && m <= 0xD7))
                    continue;
                i += (p[i] << 8) | p[i + 1];
                if (m == 0xDA)
                {
                    // Entropy-coded data ends at the first marker that is not a stuffed zero or a restart.
                    while (!(p[i] == 0xFF && p[i + 1] != 0 && !(p[i + 1] >= 0xD0 && p[i + 1] <= 0xD7)))
                        i++;
                }
            }
            byte[] data = new byte[i];
            Marshal.Copy(buf, data, 0, data.Length);
            return data;
        }

        #endregion

        /// <summary>Hands encoded bytes out in a native block whose size WindowsHelper.BufferSize knows.</summary>
        private static IntPtr ToBlock(byte[] data)
        {
            IntPtr block = WindowsHelper.AllocBuffer(data.Length);
            Marshal.Copy(data, 0, block, data.Length);
            return block;
        }
    }
}
