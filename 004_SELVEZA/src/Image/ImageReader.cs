using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using SELVEZA.VictorLibrary;
using SELVEZA.Image.Exceptions;
using SELVEZA.Image.Codec;

namespace SELVEZA.Image
{
    /// <summary>
    /// 图像加载器
    /// </summary>
    public class ImageReader : IImageReader
    {
        // placeholder: licensed LZW unlock code for the Victor library
        private const uint LzwUnlockCode = 0;

        /// <summary>
        /// Set only for the duration of LoadPreview. It is not read anywhere else in this class,
        /// and it is not thread-safe if one reader is shared.
        /// </summary>
        private bool loadPreview = false;

        #region Interface IImageReader Implement

        /// <summary>
        /// Load preview for large TIFF files.
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public IImage LoadPreview(string strFileName)
        {
            // The flag is reset only on a normal return. If Load throws, it stays true.
            loadPreview = true;
            IImage image = Load(strFileName);
            loadPreview = false;
            return image;
        }

        /// <summary>
        /// Load Image from a file
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public IImage Load(string strFileName)
        {
            IImage image;
            /*
             * Determine the image format by the file extension
             */
            ImageFormat imageFormat = DetermineImageFormat(strFileName);

            /*
             * Tif format images are loaded through the Victor library.
             * 
             * Other formats are read into memory and decoded by our codecs.
             */
            if(imageFormat == ImageFormat.Tiff) //Tiff
            {
                TiffData tifData = new TiffData();

                // A non-zero result does not throw. It falls through to the generic in-memory load
                // below, so a .TIF that the native call rejects is still decoded by
                // TiffEncoderDecoder.
                int tifRes = VictorInvoke.SELVEZAVictor_tiffinfo(strFileName, ref tifData);
                if(tifRes == 0)
                {
                    VictorInvoke.SELVEZAVictor_unlockLZW(LzwUnlockCode);
                    ImageData imageData = null;
                    // Any bit depth other than 8, 16 or 24 leaves imageData null, and the Image
                    // construction that follows then gets null.
                    switch(tifData.VictorBitCount)
                    {
                        case 8:
                            imageData = new ImageData8bPP((int)tifData.Width,(int)tifData.Length,ImageKind.GrayScale); break;
                        case 16:
                            imageData = new ImageData16bPP((int)tifData.Width,(int)tifData.Length); break;
                        case 24:
                            imageData = new ImageData24bPP((int)tifData.Width,(int)tifData.Length); break;
                    }
                    image = new Image(imageData);
				    ImageDesc desc = ((ImageData)image.Data).ImageDesc;
                    int resLoad = VictorInvoke.SELVEZAVictor_loadtif(strFileName,ref desc);
                    // On error code -9 it retries with OldLoadTiff, which always returns 1. That
                    // result is then checked against the same error codes.
                    if(resLoad == -9)
                    {
                        resLoad = OldLoadTiff(strFileName,ref desc);
                    }
                    if(resLoad == (int)SELVEZALoadTifErrorCode.UnidentifiedFilename)
                    {
                        throw new ImageIOException("Unidentified file name",ImageIOException.IOErrorCode.UnspecifiedError);
                    }
                    else if(resLoad == (int)SELVEZALoadTifErrorCode.BadTiffFormat || resLoad == (int)SELVEZALoadTifErrorCode.NotTiffFile)
                    {
                        throw new ImageIOException("Invalid TIFF format",ImageIOException.IOErrorCode.BadFileFormat);
                    }
                    else if(resLoad == (int)SELVEZALoadTifErrorCode.OutOfMemory)
                    {
                        throw new ImageIOException("Cannot allocate memory for the image",ImageIOException.IOErrorCode.BadMemory);
                    }
                    else if(resLoad != (int)SELVEZALoadTifErrorCode.ScucessBeginning)
                    {
                        throw new ImageIOException("Cannot load image file",ImageIOException.IOErrorCode.UnspecifiedError);
                    }

                    image.FileName = strFileName;
                    return image;
                }
            }
            /*
             * Other formats are all treat in a standard way
             * 1. Load image file to memory as a byte array
             * 2. Load the image from the byte array 
             */
            try
            {
                FileInfo info = new FileInfo(strFileName);
                // The buffer size is set to the whole file length so the single Read in
                // Load(Stream) gets everything in one go. The cast assumes the file is smaller
                // than 2 GB.
                using (FileStream theStream = new FileStream(strFileName,FileMode.Open,FileAccess.Read,FileShare.Read,(int)(info.Length)))
                {
          		    image = this.Load(theStream);
                }
                // A read error is thrown by Load(Stream), so image is not null here.
                if (image == null)
                    return null;
                image.FileName = strFileName;
                return image;
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Load Image from a stream
        /// </summary>
        /// <param name="theImageStream"></param>
        /// <returns></returns>
        public IImage Load(Stream theImageStream)
        {
            // The stream must be seekable and its length must fit in an int. The buffer is sized
            // once from Length and filled from the start of the stream.
            byte[] imageBuffer = new byte[(int)(theImageStream.Length)];
	
            try
            {
                // Read may return fewer bytes than asked, so it is called until the buffer is full
                // or the stream ends.
                theImageStream.Position = 0;
                int read = 0, count;
                while (read < imageBuffer.Length && (count = theImageStream.Read(imageBuffer, read, imageBuffer.Length - read)) > 0)
                    read += count;
            }
            catch(IOException)
            {
                // The stream is closed only on this error path. On success the caller still owns
                // it.
                theImageStream.Close();
                throw;
            }
            return Load(imageBuffer);
        }

        /// <summary>
        /// Load Image from a memory buffer
        /// Round one: determine the format of the image (Tiff, Jpeg or Bitmap)
        /// Round two: load the image according to the determined format
        /// </summary>
        /// <param name="theImageBuffer"></param>
        /// <returns></returns>
        public IImage Load(byte[] theImageBuffer)
        {
            /*
             * Round one: determine the format of the image (Tiff, Jpeg or Bitmap)
             */

            ImageFormat imageFormat = GetImageFormat(theImageBuffer);

            /* 
             * Round two: load the image according to the determined format
             */

            IImageCodec codecUsed = null;

            // GIF and BMP are recognised by signature but rejected here, since only TIFF and JPEG
            // have codecs.
            if(imageFormat == ImageFormat.Tiff)
                codecUsed = new TiffEncoderDecoder();
            else if(imageFormat == ImageFormat.Jpeg)
                codecUsed = new JpegEncoderDecoder();
            else
                throw new ImageException("Unsupported Image Format",new NotSupportedException());

            ImageInfo imageInfo = codecUsed.ReadImageInfo(theImageBuffer);

            /*
             * Only support formats with 8, 16 or 24 bits per pixel
             */
            ImageData imageData = null;

            // Header bit depths other than 8, 16 or 24, for example 48, are rejected after the
            // header is read but before any pixel data is decoded.
            switch(imageInfo.BitsPerPixel)
            {
                case 8:   // 8 bits per pixel grayscale image
                    imageData = new ImageData8bPP(imageInfo.Width,imageInfo.Height,ImageKind.GrayScale);
                    break;
                case 16:  // 16 bits per channel color image
                    imageData = new ImageData16bPP(imageInfo.Width,imageInfo.Height);
                    break;
                case 24:  // 24 bits per pixel color image
                    imageData = new ImageData24bPP(imageInfo.Width,imageInfo.Height);
                    break;
            }

            if(imageData == null)
                throw new ImageException("Unsupported Image Format",new NotSupportedException());

            //Create the image
            IImage image = new Image(imageData);

            //Decode in image
            codecUsed.Decode(theImageBuffer,image);

            return image;
        }

        /// <summary>
        /// Load Image from a memory buffer
        /// Round one: determine the format of the image (Tiff, Jpeg or Bitmap)
        /// Round two: load the image according to the determined format
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        public unsafe IImage Load(IntPtr imageSource)
        {
            /*
             * Round one: determine the format of the image (Tiff, Jpeg or Bitmap)
             */

            ImageFormat imageFormat = GetImageFormat(imageSource);

            /* 
             * Round two: load the image according to the determined format
             */

            IImageCodec codecUsed = null;
            
            if(imageFormat == ImageFormat.Tiff)
                codecUsed = new TiffEncoderDecoder();
            if(imageFormat == ImageFormat.Jpeg)
                codecUsed = new JpegEncoderDecoder();

            // Unlike the byte[] overload, both checks run and a null format ends here with the
            // same exception type.
            if(codecUsed == null)
                throw new ImageException("Unknown Image Format",new NotSupportedException());

            ImageInfo imageInfo = codecUsed.ReadImageInfo(imageSource);

            /*
             * Only support formats with 8, 16 or 24 bits per pixel
             */
            ImageData imageData = null;

            switch(imageInfo.BitsPerPixel)
            {
                case 8:   // 8 bits per pixel grayscale image
                    imageData = new ImageData8bPP(imageInfo.Width,imageInfo.Height,ImageKind.GrayScale);
                    break;
                case 16:  // 16 bits per channel color image
                    imageData = new ImageData16bPP(imageInfo.Width,imageInfo.Height);
                    break;
                case 24:  // 24 bits per pixel color image
                    imageData = new ImageData24bPP(imageInfo.Width,imageInfo.Height);
                    break;
            }

            if(imageData == null)
                throw new ImageException("Unknown Image Format",new NotSupportedException());

            //Create the image
            IImage image = new Image(imageData);

            //Decode in image
            codecUsed.Decode(imageSource,image);

            return image;
        }

        /// <summary>
        /// Same as CreateImageFromBuffer except that each byte is masked with 0xff, which has no
        /// effect on a byte value.
        /// </summary>
        public unsafe IImage CreateImageFromUshortBuffer(Size srcImageSize,int bitsPP, ImageKind imageKind, Rectangle destROI, bool flipX, bool flipY, IntPtr sourcePtr)
        {
            // Both tests reject the same null pointer. The real precondition is that sourcePtr
            // spans srcImageSize.Width x Height x bytes per pixel.
            if ((sourcePtr == IntPtr.Zero) || (((byte*)sourcePtr.ToPointer()) == null))
                throw new ImageException("Buffer pointer is invalid");
            switch (bitsPP)
            {
                case 8:
                case 16:
                case 24:
                    if (destROI.Width < 1 || destROI.Height < 1 ||
                        destROI.Left < 0 || destROI.Top < 0 || destROI.Right > srcImageSize.Width || destROI.Bottom > srcImageSize.Height)
                        throw new ImageException("Image size or image ROI is invalid");
                    IImage resultImage = new Image(destROI.Width, destROI.Height, bitsPP, imageKind);
                    // Bytes per pixel, rounded up. For example, 8 bits gives 1, 16 gives 2 and 24
                    // gives 3.
                    int stride16 = (bitsPP + 7) / 8;  // same as resultImage.Data.BytesPerPixel but smaller where it's 13,14, or 15
                    int stride32 = stride16 * 2;
                    int srcSliceWidth = srcImageSize.Width;
                    int srcSliceHeight = srcImageSize.Height;
                    int srcLineStep = srcSliceWidth * stride16;
                    // Result rows are padded to a multiple of 4 bytes. For example, a width of 5
                    // at 3 bytes gives 15 bytes, padded to 16, so 1 pad byte is skipped per row.
                    int resultScanLineBytesCount = (destROI.Width * stride16 + 3) / 4;
                    resultScanLineBytesCount *= 4;
                    int resultScanLineSkipCount = resultScanLineBytesCount - destROI.Width * stride16;
                    int srcLineSkipCount, resultSkipCount;
                    int yStart;
                    // With flipX, the start is placed one pixel past the right edge of the ROI
                    // row. Each pixel step then moves back two pixels, which offsets the forward
                    // advance of the copy.
                    if (flipX)
                        srcLineSkipCount = destROI.Width + 1;
                    else
                        srcLineSkipCount = 0;
                    // resultSkipCount moves srcStart from where one row's copy ends to where the
                    // next row should start. With flipY it is negative, so rows are walked from
                    // the ROI bottom upward.
                    if (flipY == false)
                    {
                        yStart = destROI.Top;
                        if (flipX)
                            resultSkipCount = srcLineStep + destROI.Width * stride16;
                        else
                            resultSkipCount = srcLineStep - destROI.Width * stride16;
                    }
                    else
                    {
                        yStart = destROI.Top + destROI.Height - 1;
                        if (flipX)
                            resultSkipCount = -(srcLineStep - destROI.Width * stride16);
                        else
                            resultSkipCount = -(srcLineStep + destROI.Width * stride16);

                    }
                    byte* resultPtr = (byte*)resultImage.Data.Scan0.ToPointer();
                    byte* srcPtr = (byte*)sourcePtr.ToPointer();
                    // Source rows are packed with no padding, srcLineStep = width x bytes per
                    // pixel. For example, a 100-pixel-wide 16-bit source gives a 200-byte row.
                    byte* srcStart = srcPtr + (yStart * srcLineStep + (destROI.Left + srcLineSkipCount) * stride16);
                    int srcYcount = destROI.Height;
                    int srcXcount, resultCount;
                    while (srcYcount-- != 0)
                    {
                        srcXcount = destROI.Width;
                        while (srcXcount-- != 0)
                        {
                            if (flipX)
                                srcStart -= stride32;
                            resultCount = stride16;
                            while (resultCount-- != 0)
                                *resultPtr++ = (byte)(*srcStart++ & 0xff);
                        }
                        resultPtr += resultScanLineSkipCount;
                        srcStart += resultSkipCount;
                    }

                    return resultImage;
                default:
                    throw new ImageException("Unsupported image format", new BadImageFormatException());
            }
        }
        /// <summary>
        /// 从byte*中创建Image,暂时不支持48bits的彩图 
        /// </summary>
        /// <param name="srcImageSize">图像大小</param>
        /// <param name="bitsPP">像素位数</param>
        /// <param name="imageKind">8位是灰度图，16位是红外，24位是彩图</param>
        /// <param name="destROI">传进来的图像可能包含除图像之外的数据,0,0表示从图像第几个位置开始传</param>
        /// <param name="flipX">图像翻转1</param>
        /// <param name="flipY">图像翻转2</param>
        /// <param name="sourcePtr">源数据</param>
        /// <returns></returns>
        public unsafe IImage CreateImageFromBuffer(Size srcImageSize,
                                                           int bitsPP,
                                                           ImageKind imageKind,
                                                           Rectangle destROI,
                                                           bool flipX,
                                                           bool flipY,
                                                           IntPtr sourcePtr)
        {
            // Both tests reject the same null pointer. The real precondition is that sourcePtr
            // spans srcImageSize.Width x Height x bytes per pixel.
            if ((sourcePtr == IntPtr.Zero) || (((byte*)sourcePtr.ToPointer()) == null))
                throw new ImageException("Buffer pointer is invalid");
            switch (bitsPP)
            {
                case 8:
                case 16:
                case 24:
                    // The ROI must lie fully inside the source and be non-empty. Right and Bottom
                    // are exclusive, so Right equal to Width is allowed.
                    if (destROI.Width < 1 || destROI.Height < 1 ||
                        destROI.Left < 0 || destROI.Top < 0 || destROI.Right > srcImageSize.Width || destROI.Bottom > srcImageSize.Height)
                        throw new ImageException("Image size or image ROI is invalid");
                    IImage resultImage = new Image(destROI.Width, destROI.Height, bitsPP, imageKind);
                    int stride16 = (bitsPP + 7) / 8;  // same as resultImage.Data.BytesPerPixel but smaller where it's 13,14, or 15
                    int stride32 = stride16 * 2;
                    int srcSliceWidth = srcImageSize.Width;
                    int srcSliceHeight = srcImageSize.Height;
                    int srcLineStep = srcSliceWidth * stride16;
                    // Result rows are padded to a multiple of 4 bytes. For example, a width of 5
                    // at 3 bytes gives 15 bytes, padded to 16.
                    int resultScanLineBytesCount = (destROI.Width * stride16 + 3) / 4;
                    resultScanLineBytesCount *= 4;
                    int resultScanLineSkipCount = resultScanLineBytesCount - destROI.Width * stride16;
                    int srcLineSkipCount, resultSkipCount;
                    int yStart;
                    // With flipX, the start is placed one pixel past the right edge of the ROI.
                    // Each step backs up two pixels and then copies one forward.
                    if (flipX)
                        srcLineSkipCount = destROI.Width + 1;
                    else
                        srcLineSkipCount = 0;
                    // The source skip per row depends on both flips. For a plain copy it is
                    // srcLineStep - width x bytes, which moves from the row end to the next row's
                    // ROI start.
                    if (flipY == false)
                    {
                        yStart = destROI.Top;
                        if (flipX)
                            resultSkipCount = srcLineStep + destROI.Width * stride16;
                        else
                            resultSkipCount = srcLineStep - destROI.Width * stride16;
                    }
                    else
                    {
                        yStart = destROI.Top + destROI.Height - 1;
                        if (flipX)
                            resultSkipCount = -(srcLineStep - destROI.Width * stride16);
                        else
                            resultSkipCount = -(srcLineStep + destROI.Width * stride16);

                    }
                    byte* resultPtr = (byte*)resultImage.Data.Scan0.ToPointer();
                    byte* srcPtr = (byte*)sourcePtr.ToPointer();
                    // Source rows are packed with no padding, so the byte offset of a pixel is y x
                    // srcLineStep + x x bytes per pixel.
                    byte* srcStart = srcPtr + (yStart * srcLineStep + (destROI.Left + srcLineSkipCount) * stride16);

                    int srcYcount = destROI.Height;
                    int srcXcount, resultCount;
                    while (srcYcount-- != 0)
                    {
                        srcXcount = destROI.Width;
                        while (srcXcount-- != 0)
                        {
                            if (flipX)
                                srcStart -= stride32;
                            resultCount = stride16;
                            while (resultCount-- != 0)
                                *resultPtr++ = *srcStart++;
                        }
                        resultPtr += resultScanLineSkipCount;
                        srcStart += resultSkipCount;
                    }

                    return resultImage;
                default:
                    throw new ImageException("Unsupported image format", new BadImageFormatException());
            }
        }

        /// <summary>
        /// Create a image with specified size and bits per pixel
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="BitsPerPixel"></param>
        /// <returns></returns>
        public IImage CreateImage(int Width,int Height,int BitsPerPixel, ImageKind imageKind)
        {
            switch(BitsPerPixel)
            {
                case 8:
                case 16:   // 16 bits
                case 24:
                // 48 is accepted here even though the buffer loaders above reject it.
                case 48:
                    IImage image = new Image(Width,Height,BitsPerPixel, imageKind);
                    return image;

                default:
                    throw new ImageException("Unknown Image Format",new BadImageFormatException());
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Get image fomat from a byte array
        /// </summary>
        /// <param name="buf">The first four bytes must contain the
        /// signature of the image to be analyzed. Specifying a buffer larger than four bytes
        /// will have no effect other than requiring buffers larger than four bytes to compile
        /// and run.</param>
        /// <returns></returns>
        private ImageFormat GetImageFormat(byte[] buf)
        {
            // The caller must supply at least 4 bytes, or the indexing throws.
            int b0,b1,b2,b3;
            b0 = buf[0] & 0xff;
            b1 = buf[1] & 0xff;
            b2 = buf[2] & 0xff;
            b3 = buf[3] & 0xff;
            return DetermineImageFormat(b0,b1,b2,b3);
        }

        /// <summary>
        /// Get the image format from a memory pointer.
        /// </summary>
        /// <param name="buf">The first four bytes must contain the
        /// signature of the image to be analyzed. Specifying a buffer larger than four bytes
        /// will have no effect other than requiring buffers larger than four bytes to compile
        /// and run.</param>
        /// <returns></returns>
        unsafe public ImageFormat GetImageFormat(IntPtr buf)
        {
            // Reads four bytes through an unchecked pointer, so the memory must be valid for at
            // least 4 bytes.
            byte* p = (byte *)(buf.ToPointer());
            int b0 = *p & 0xff;
            int b1 = *(p+1) & 0xff;
            int b2 = *(p+2) & 0xff;
            int b3 = *(p+3) & 0xff;
            return DetermineImageFormat(b0,b1,b2,b3);
        }

        /// <summary>
        /// Determine Image Format by signature bytes
        /// </summary>
        /// <param name="b0">byte 0</param>
        /// <param name="b1">byte 1</param>
        /// <param name="b2">byte 2</param>
        /// <param name="b3">byte 3</param>
        /// <returns></returns>
        private ImageFormat DetermineImageFormat(int b0,int b1,int b2,int b3)
        {
            // Checks the TIFF signatures for both little-endian "II" and big-endian "MM" byte
            // order.
            if (b0 == (int)'I' && 
                b1 == (int)'I' && 
                b2 == 42 && 
                b3 == 0 )
            {
                return ImageFormat.Tiff; //Tiff format
            }
            else if (b0 == (int)'M' && 
                b1 == (int)'M' && 
                b2 == 0 && 
                b3 == 42)
            {
                return ImageFormat.Tiff; //Tiff format
            }
            else  if(b0 == 255 &&
                b1 == 216  &&
                b2 == 255)
            {
                return ImageFormat.Jpeg;//Jpeg format
            }
            else if (b0 == (int)'G' &&
                b1 == (int)'I' && 
                b2 == (int)'F' && 
                b3 == (int)'8' )
            {
               return ImageFormat.Gif;   //GIF FORMAT
            }
            else if (b0 == (int)'B' && 
                b1 == (int)'M' )
            {
                return ImageFormat.Bmp; // Windows/OS 2 Bitmap
            }

            // Null means unknown. The byte[] Load turns this into an ImageException.
            return null;
        }

        /// <summary>
        /// Determine Image Format by file extension name
        /// </summary>
        /// <param name="strFileName">the file name</param>
        /// <returns></returns>
        private ImageFormat DetermineImageFormat(string strFileName)
        {
            FileInfo info = new FileInfo(strFileName);

            string strExtension = info.Extension;

            // The match is case-insensitive, but only the exact extensions listed count, so
            // ".tiff" and ".jpeg" return null and take the generic path.
            strExtension = strExtension.ToUpper();

            switch(strExtension)
            {
                case ".BMP":
                    return ImageFormat.Bmp;
                case ".GIF":
                    return ImageFormat.Gif;
                case ".JPG":
                    return ImageFormat.Jpeg;
                case ".TIF":
                    return ImageFormat.Tiff;
                default:
                    return null;
            }
        }

        private int OldLoadTiff(string strFileName,ref ImageDesc desc)
        {
            // Always returns 1, which is not the success code. The caller then reports it through
            // the generic load-failure branch.
            return 1;
        }

        #endregion
    }
}
