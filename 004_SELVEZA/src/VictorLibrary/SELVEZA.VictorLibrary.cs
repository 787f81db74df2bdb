/*
 * Value types shaped for native interop: header details for the GIF, JPEG, PNG, PCX, TGA and TIFF
 * formats, bitmap and palette records, an image buffer descriptor, and TWAIN capability
 * containers, plus internal enums of option codes. None of these types declares methods.
 * Marshaling attributes on several fields fix the sizes of inline arrays and strings. With the
 * default sequential layout, the field order, the field widths and those fixed sizes together set
 * each struct's native shape.
 */
namespace SELVEZA.VictorLibrary
{
    public struct BITMAPINFO
    {
        private BITMAPINFOHEADER InfoHeader;
        private System.IntPtr Colors;
    }
    /// <summary>
    /// Values follow declaration order from 0, so ColorOctreeNoDiff is 0 and ColorTSDDiff is 3.
    /// Reordering the members changes every stored code.
    /// </summary>
    internal enum CRVAR
    {
        ColorOctreeNoDiff,
        ColorOctreeDiff,
        ColorTSDNoDiff,
        ColorTSDDiff,
    }
    public struct GifData
    {
        public uint Width;
        public uint Length;
        public int BitsColorResolution;
        public int BitsPerPixel;
        public int TransparentColor;
        public int InterlaceFlag;
        public int CodeSize;
        public int GIFVersion;
        public int VictorBitCount;
    }
    /// <summary>
    /// GifFrameSaveData is embedded by value as the first field, so its fields take up the start of
    /// this struct instead of being reached through a pointer.
    /// </summary>
    public struct GifFrameData
    {
        public SELVEZA.VictorLibrary.GifFrameSaveData saveData;
        public int VictorBitCount;
        public uint Width;
        public uint Length;
        public int Frame;
        public int Interlace;
        public int CodeSize;
        public int Colors;
        public long ColorMapOffset;
        public long RasterDataOffset;
    }
    public struct GifFrameSaveData
    {
        public uint StartX;
        public uint StartY;
        private int HasColorMap;
        public uint Delay;
        public int TransparentColor;
        public int RemoveBy;
        public int WaitForUserInput;
    }
    /// <summary>
    /// As with the frame data, SaveData is embedded by value at the start of the layout.
    /// </summary>
    public struct GifGlobalData
    {
        public SELVEZA.VictorLibrary.GifGlobalSaveData SaveData;
        public int BitsPerPixel;
        public int ColorRes;
        public int PixelAspectRatio;
        public long CommentOffset;
        public int Colors;
        public long ColorMapOffset;
    }
    public struct GifGlobalSaveData
    {
        public uint ScrWidth;
        public uint ScrLength;
        public int HasColorMap;
        public int BackgroundColor;
        public uint Loop;
    }
    public struct HSVTriple
    {
        public byte HUE;
        public byte Saturation;
        public byte bvalue;
    }
    /// <summary>
    /// The IntPtr fields hold addresses that only have meaning inside the process that created them.
    /// </summary>
    [System.Serializable]
    public struct ImageDesc
    {
        public System.IntPtr ImageBuff;
        /// <summary>
        /// The region bounds and BuffWidth are unsigned, so a negative int cast into them wraps
        /// around; for example, -1 becomes 4294967295.
        /// </summary>
        public uint StartX;
        public uint StartY;
        public uint EndX;
        public uint EndY;
        public uint BuffWidth;
        public System.IntPtr Palette;
        public int Colors;
        public int ImageType;
        public System.IntPtr BitmapInfoHeader;
        public System.IntPtr hBitmap;
    }
    /// <summary>
    /// Values follow declaration order, so JCSUnknown is 0 and JCSYCCK is 5.
    /// </summary>
    internal enum JColorSapce
    {
        JCSUnknown,
        JCSGrayScale,
        JCSRGB,
        JCSYCbCr,
        JCSCMYK,
        JCSYCCK,
    }
    /// <summary>
    /// Width and Length are single bytes, so each holds 0 to 255, and a larger value cast in is
    /// truncated; for example, 300 becomes 44.
    /// </summary>
    public struct JPEGThumbData
    {
        public int HasThumbnail;
        public byte Width;
        public byte Length;
        public byte BitCount;
        public byte Coding;
    }
    public struct JpegData
    {
        public int FileType;
        public uint Width;
        public uint Length;
        public uint NoOfComponents;
        public uint Precision;
        /// <summary>
        /// The array is marshaled inline as four uints rather than as a pointer, so the managed
        /// array should hold four elements to match that layout.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] SampFac;
        public int VictorBitCount;
    }
    /// <summary>
    /// The first seven fields repeat JpegData's fields in the same order, so the leading bytes of
    /// both structs line up. The resolution fields and the thumbnail record, embedded inline,
    /// follow them.
    /// </summary>
    public struct JpegDataEx
    {
        public int FileType;
        public uint Width;
        public uint Length;
        public uint NoOfComponents;
        public uint Precision;
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] SampFac;
        public int VictorBitCount;
        public uint xResolution;
        public uint yResolution;
        public uint ResolutionUnit;
        public SELVEZA.VictorLibrary.JPEGThumbData Thumbnail;
    }
    public struct MyVersionInfo
    {
        public uint Version;
        public uint PlatformID;
    }
    /// <summary>
    /// Two PNGTransparencyInfo values and one PNGSignificantBits are embedded by value, so their
    /// sizes, including each six-character inline string, count toward this layout. OffsetUnits is
    /// a single byte at the end.
    /// </summary>
    public struct PNGData
    {
        public uint Width;
        public uint Length;
        public int BitDepth;
        public int VictorBitCount;
        public int ColorType;
        public int Interlaced;
        public int ImageID;
        public int Channels;
        public int PixelDepth;
        public uint RowBytes;
        public SELVEZA.VictorLibrary.PNGTransparencyInfo TransparencyData;
        public SELVEZA.VictorLibrary.PNGTransparencyInfo BackgroundData;
        public uint Gamma;
        public uint ResolutionX;
        public uint ResolutionY;
        public uint physUnits;
        public SELVEZA.VictorLibrary.PNGSignificantBits SignificantBit;
        public uint OffsetX;
        public uint OffsetY;
        public byte OffsetUnits;
    }
    /// <summary>
    /// The four bytes at offsets 0 to 3 share memory with sb_long at offset 0, so writing one view
    /// changes the other. Which byte is the least significant depends on the machine's byte order:
    /// on little-endian hardware, setting sb_char0 to 8 and the other bytes to 0 reads back as
    /// sb_long equal to 8.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct PNGSignificantBits
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public byte sb_char0;
        [System.Runtime.InteropServices.FieldOffsetAttribute(1)]
        public byte sb_char1;
        [System.Runtime.InteropServices.FieldOffsetAttribute(2)]
        public byte sb_char2;
        [System.Runtime.InteropServices.FieldOffsetAttribute(3)]
        public byte sb_char3;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public uint sb_long;
    }
    public struct PNGTransparencyInfo
    {
        public int IsPresent;
        /// <summary>
        /// The string is marshaled as an inline buffer of six characters, so a longer string keeps
        /// only five characters plus the terminating null. The character width follows the struct's
        /// character set.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 6)]
        public string Data;
        public int ByteCount;
    }
    public struct PcxData
    {
        public int PCXVersion;
        public uint Width;
        public uint Length;
        public int BitsPerPixel;
        public int NoOfPlanes;
        public int BytesPerLine;
        public int PaletteInfoInterpretation;
        public int VictorBitCount;
    }
    /// <summary>
    /// The bytes run blue, green, red, reserved, so reordering these fields would swap the channels
    /// of any native data read through this type.
    /// </summary>
    public struct RGBQUAD
    {
        public byte RGBBlue;
        public byte RGBGreen;
        public byte RGBRed;
        public byte RGBReserved;
    }
    /// <summary>
    /// Rect has the same field order as RECT in the WindowsAPIs namespace, but the two are distinct
    /// types, and a value must be copied field by field to go from one to the other.
    /// </summary>
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
    public struct TGAData
    {
        public int IDFieldChars;
        public uint Width;
        public uint Length;
        public int ColorMapType;
        public int ImageType;
        public int ColorMapEntryBits;
        public int XOrigin;
        public int YOrigin;
        public int BitsPerPixel;
        public int AttributeBitsPerPixel;
        public int ScreenOrigin;
        public int Interleave;
        public int VictorBitCount;
    }
    /// <summary>
    /// Only the first member is given a number, and the rest continue from it, so TwainEnumeration
    /// is 4, TwainOneValue is 5 and TwainRange is 6.
    /// </summary>
    internal enum TWContainerVAR
    {
        TwainArray = 3,
        TwainEnumeration,
        TwainOneValue,
        TwainRange,
    }
    /// <summary>
    /// Values follow declaration order from 0, so TwainPixelTypeBW is 0 and TwainPixelTypeCIEXYZ is
    /// 8.
    /// </summary>
    internal enum TWPixelTypeVAR
    {
        TwainPixelTypeBW,
        TwainPixelTypeGray,
        TwainPixelTypeRGB,
        TwainPixelTypePalette,
        TwainPixelTypeCMY,
        TwainPixelTypeCMYK,
        TwainPixelTypeYUV,
        TwainPixelTypeYUVK,
        TwainPixelTypeCIEXYZ,
    }
    /// <summary>
    /// Values follow declaration order from 0, so TwainUnitInches is 0 and TwainUnitPixels is 5.
    /// </summary>
    internal enum TWUnitsVAR
    {
        TwainUnitInches,
        TwainUnitCentimeters,
        TwainUnitPICAS,
        TwainUnitPoints,
        TwainUnitTwips,
        TwainUnitPixels,
    }
    public struct TiffData
    {
        public uint ByteOrder;
        public uint Width;
        public uint Length;
        public uint BitsPerSample;
        public uint Compression;
        public uint SamplesPerPixel;
        public uint PhotoInterpretation;
        public uint PlanarConfiguration;
        public int VictorBitCount;
    }
    /// <summary>
    /// The three container shapes sit side by side rather than overlapping, so each has its own
    /// storage. Nothing in the type links ContainerType to which of them is filled.
    /// </summary>
    public struct TwainCapData
    {
        public short ContainerType;
        public SELVEZA.VictorLibrary.TwainOneValue OneValue;
        public SELVEZA.VictorLibrary.TwainEnumType EnumType;
        public SELVEZA.VictorLibrary.TwainRange Range;
    }
    public struct TwainEnumType
    {
        /// <summary>
        /// The array is marshaled inline with room for exactly 18 shorts, so the managed array
        /// should have that length to match the layout.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 18)]
        public short[] Array;
        public ushort NoOfElements;
        public ushort CurrentIndex;
        public ushort DefaultIndex;
    }
    public struct TwainOneValue
    {
        public short Val;
    }
    public struct TwainRange
    {
        public short Min;
        public short Max;
        public short StepSize;
        public short CurrentValue;
        public short DefaultValue;
    }
    public struct VICVersionInfo
    {
        public ushort Version;
        public ushort Flags;
    }
}
