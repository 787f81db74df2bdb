/*
 * Defines the core image abstractions. IImage keeps its pixels behind an IImageData buffer,
 * carries naming, palette, exposure and marker metadata, and raises ImageDataChanged. IImageReader
 * loads or creates images from file names and from the same source kinds the codec accepts, and
 * IImageWriter saves them to files or byte buffers. Pixel accessors take the row before the
 * column, and setters take the value first. IImage extends IDisposable, so an image obtained from
 * a reader, from CopyRect or from Clone can be released with Dispose.
 */
namespace SELVEZA.Image
{
    /// <summary>
    /// Unknown is the first member and so equals 0, which makes a default-initialized
    /// ColorOrderKind read as Unknown.
    /// </summary>
    public enum ColorOrderKind
    {
        Unknown,
        BGR,
        RGB,
        GrayScale,
        Indexed,
        YUV
    }
    public interface IImage : System.ICloneable, System.IDisposable
    {
        void ResetZero();
        /// <summary>
        /// The new geometry is given as width then height, the opposite of the row-then-column
        /// order the pixel accessors use.
        /// </summary>
        SELVEZA.Image.IImageData ResetData(int iWidth, int iHeight, int iBitsPerPixel, SELVEZA.Image.ImageKind imageKind);
        void Paste(SELVEZA.Image.IImage imageToPaste, System.Drawing.Rectangle location);
        SELVEZA.Image.IImage CopyRect(System.Drawing.Rectangle srcRectangle);
        void Resize(System.Drawing.Size sizeNew, bool bUseInterpolation);
        /// <summary>
        /// The channel getters take (row, column), that is (y, x), which is the reverse of the (x,
        /// y) order of System.Drawing's Point and Rectangle.
        /// </summary>
        int GetBlueData(int iRow, int iCol);
        int GetGreenData(int iRow, int iCol);
        int GetRedData(int iRow, int iCol);
        int GetData(int iRow, int iCol);
        /// <summary>
        /// Setters put the value first, then the row and the column. All three are int, so swapping
        /// the value and the row still compiles without any warning.
        /// </summary>
        void SetData(int iValue, int iRow, int iCol);
        void SetRedData(int iValue, int iRow, int iCol);
        void SetGreenData(int iValue, int iRow, int iCol);
        void SetBlueData(int iValue, int iRow, int iCol);
        System.Drawing.Bitmap CreateSystemImage(System.Drawing.Rectangle srcRectangle, ushort[] rMapping, ushort[] gMapping, ushort[] bMapping);
        System.Drawing.Bitmap CreateSystemImage(System.Drawing.Rectangle srcRectangle, System.Drawing.Size destSize);
        bool ChangeImage(System.Drawing.Rectangle roi, int IMAX, bool invert, bool rotate);
        void Invert(int IMAX);
        uint GetMaximumIntensity();
        /// <summary>
        /// Handlers receive plain EventArgs, so they learn only that the data changed, not which
        /// pixels or region changed.
        /// </summary>
        event SELVEZA.Image.ImageDataChangedDelegate ImageDataChanged;
        int BitsPerPixel { get; }
        SELVEZA.Image.ImageKind Kind { get; }
        int Height { get; }
        int Width { get; }
        string FileName { get; set; }
        string ImageName { get; set; }
        string ExposureTimeDesc { get; set; }
        System.Drawing.Color[] Palette { get; set; }
        SELVEZA.Image.PaletteKind PaletteType { get; set; }
        SELVEZA.Image.IImageData Data { get; }
        int Channels { get; }
        bool Modified { get; set; }
        bool IsMarkerImage { get; set; }
        bool HasMarkerImage { get; set; }
        SELVEZA.Image.IImageInfoManager ImageInfoManager { get; }
        void LoadImageInfo();
        void SaveImageInfo();
        bool RedChannelExists { get; }
        bool GreenChannelExists { get; }
        bool BlueChannelExists { get; }
        double ExpoTime { get; set; }
        System.DateTime CreationDateTime { get; }
        SELVEZA.Image.SELVEZAImageMetadata ImageMetadata { get; set; }
    }
    /// <summary>
    /// Width and Height can be set here, although IImage exposes them as read-only. Scan0 is an
    /// unmanaged address, and the runtime does not bounds-check reads or writes made through it.
    /// </summary>
    public interface IImageData
    {
        int Width { get; set; }
        int Height { get; set; }
        System.IntPtr Scan0 { get; }
        uint BufferWidth { get; }
        uint BufferSize { get; }
        SELVEZA.Image.ColorOrderKind ColorOrder { get; }
        ushort MaxValue { get; set; }
        System.DateTime AcquireDate { get; }
        long MachineID { get; }
        long ImageID { get; }
    }
    /// <summary>
    /// Combines private-profile storage with XML conversion and adds an explicit Save.
    /// </summary>
    public interface IImageInfoManager : SELVEZA.SharedLibrary.Storage.IPrivateProfile, SELVEZA.SharedLibrary.Storage.IXmlConvertable
    {
        void Save();
    }
    public interface IImageReader
    {
        SELVEZA.Image.IImage LoadPreview(string strFileName);
        SELVEZA.Image.IImage Load(string strFileName);
        SELVEZA.Image.IImage Load(System.IO.Stream theImageStream);
        SELVEZA.Image.IImage Load(byte[] theImageBuffer);
        SELVEZA.Image.IImage Load(System.IntPtr imageSource);
        /// <summary>
        /// The source geometry and bits per pixel are passed separately from destROI, together with
        /// a raw pointer that has no length. Nothing in this signature lets the callee check how
        /// large the memory at sourcePtr really is.
        /// </summary>
        SELVEZA.Image.IImage CreateImageFromBuffer(System.Drawing.Size srcImageSize, int bitsPP, SELVEZA.Image.ImageKind imageKind, System.Drawing.Rectangle destROI, bool flipX, bool flipY, System.IntPtr sourcePtr);
        SELVEZA.Image.IImage CreateImage(int Width, int Height, int bitsPP, SELVEZA.Image.ImageKind imageKind);
    }
    public interface IImageWriter
    {
        bool Save(SELVEZA.Image.IImage theImage, string strFileName, bool compressed);
        /// <summary>
        /// The default false for compressed exists only on this overload. A call made through an
        /// IImageWriter reference uses the interface's default, whatever default an implementation
        /// declares.
        /// </summary>
        bool Save(System.Drawing.Bitmap bmpImage, string strFileName, bool compressed = false);
        bool SaveMetaData(string strFileName, byte[] metadata, string imgFormat, bool compressed);
        /// <summary>
        /// Success is reported as the bool, and the encoded bytes come back through the out
        /// parameter. C# requires that parameter to be assigned even when the method returns false.
        /// </summary>
        bool Save(SELVEZA.Image.IImage theImage, out byte[] theImageBuffer, System.Drawing.Imaging.ImageFormat format);
        bool SaveBitmapAsTiff(System.Drawing.Bitmap bmpImage, string strFileName, bool bCompressed);
    }
    /// <summary>
    /// Gives two ways to write an entry: the indexer setter and SetValue.
    /// </summary>
    public interface IMap
    {
        int this[int iIndex] { get; set; }
        void SetValue(int iIndex, int iValue);
    }
    public delegate void ImageDataChangedDelegate(object sender, System.EventArgs args);
    /// <summary>
    /// The values are explicit, and Unknown is 4 rather than 0. A default-initialized ImageKind is
    /// therefore BlackAndWhite, unlike ColorOrderKind, whose default is Unknown.
    /// </summary>
    public enum ImageKind
    {
        BlackAndWhite = 0,
        GrayScale = 1,
        Indexed = 2,
        RGB = 3,
        Unknown = 4
    }
    /// <summary>
    /// Numbers follow declaration order, so None is the default, RGB is 4 and BGR is 18. Inserting
    /// a member renumbers every member after it, including any values already stored as numbers.
    /// </summary>
    public enum PaletteKind
    {
        None,
        Default,
        StandardGrey,
        Saturation,
        RGB,
        BRG,
        GBR,
        CMY,
        YCM,
        MYC,
        Red,
        RedWhite,
        Blue,
        BlueWhite,
        Green,
        GreenWhite,
        Yellow,
        Orange,
        BGR,
    }
}
