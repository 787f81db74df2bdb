/*
 * Writes images to files or byte buffers and rewrites metadata inside existing TIFF and JPEG
 * files. Save(IImage) first deletes any existing target and picks the format from the extension.
 * It then hands TIFF to a native writer and JPEG to a codec whose bytes are written out. The
 * Bitmap overloads go through GDI+, with BitmapExtensions supplying quality-100 JPEG encoding.
 * SaveMeta and SaveMetaData decode the first frame with WPF, attach new metadata and re-encode it
 * over the same path, with AddMetadataToJpeg covering JPEG. No state is kept between calls.
 */
using System;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using SELVEZA.Image.Codec;
using TIFFCompressOption = System.Windows.Media.Imaging.TiffCompressOption;
using System.Windows.Media.Imaging;
using SELVEZA.Image.Exceptions;
using SELVEZA.VictorLibrary;
using System.Drawing;
using System.Windows.Media;

namespace SELVEZA.Image
{
    public class ImageWriter:IImageWriter
    {

        public ImageWriter()
		{
        }

        public bool Save(IImage theImage , string strFileName , bool compressed)
		{
			// Passing true deletes any file already at strFileName here, before the format is
			// known, so an unsupported extension still removes the old file before the exception
			// below.
			ImageFormat myImageFormat = DetermineImageFormat (strFileName , true);
			ImageData imageData = (ImageData) theImage.Data;
			IImageCodec currentCodecInfo = null;
			if(myImageFormat == ImageFormat.Tiff)
			{
				ImageDesc imgdesc = ((ImageData)theImage.Data).ImageDesc;
				// The image descriptor goes to the native writer by reference; any nonzero return
				// is reported as ImageIOException with SaveToFileError, and FileName is then left
				// unchanged.
				int ret = ( int )VictorInvoke.SELVEZAVictor_savetif(strFileName, ref imgdesc, 0);
				if (ret != 0)
				{
					throw new ImageIOException( "File save operation error", ImageIOException.IOErrorCode.SaveToFileError );
				}
				theImage.FileName = strFileName;
				return true;
			}
			if (myImageFormat == ImageFormat.Jpeg)
				currentCodecInfo = new JpegEncoderDecoder();
			// unknown
			if (myImageFormat == null)
				throw new ImageException( "Unknown Image Format", new NotSupportedException() );

			// Only the JPEG case reaches this line with a codec; the whole encoded image is held
			// in memory before the file is created.
			byte[] buffer=currentCodecInfo.Encode ( theImage );		
            // FileMode.Create truncates an existing file; the using block closes the stream even
            // when Write throws.
            using (FileStream fileStream2 = new FileStream ( strFileName , FileMode.Create ))
			{
				fileStream2.Write ( buffer , 0 , buffer.Length );
				fileStream2.Close ( );
			}
			theImage.FileName = strFileName;
			return true;
		}

        /// <summary>
        /// Writes only when the extension, lowercased, is exactly .tif; any other extension, .tiff
        /// included, returns false without writing. Exceptions are rethrown as a plain Exception
        /// carrying the original message.
        /// </summary>
        public bool SaveBitmapAsTiff(Bitmap bmpImage, String strFileName, bool   bCompressed)
        {
            try
            {
                String ext=System.IO.Path.GetExtension(strFileName).ToLower();
                if (ext == ".tif")
                {
                    bmpImage.Save(strFileName, ImageFormat.Tiff);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new System.Exception(ex.Message);
            }

        }

        /// <param name="compressed">未使用相关格式，该参数现不起作用</param>
        public bool Save(Bitmap bmpImage, string strFileName, bool compressed = false)
        {
            // Always encodes JPEG at quality 100, whatever the extension of strFileName; encoder
            // failures surface as exceptions.
            BitmapExtensions.SaveJPG100(bmpImage, strFileName);
            return true;
        }

        public bool SaveMeta(AcquireState acquirestate , string strFileName)
        {

            string dirPath = Path.GetDirectoryName(strFileName);
            string saveFileName = Path.GetDirectoryName(dirPath) + "\\"+Path.GetFileNameWithoutExtension(strFileName) + ".tif";
            string exposureMode = acquirestate.ExposureMode;
            string exposuretime = acquirestate.ExposureTimeText;
            string imageName = acquirestate.ImageName;
            // The Bin value is joined with the word binning; a Bin of 2 gives "2 binning".
            string bin = acquirestate.Sensitivity.Bin + " binning";          



            // The frame is decoded in full (OnLoad) while the source is open; the source is closed
            // before the same path is rewritten.
            TiffBitmapEncoder encoder = new TiffBitmapEncoder();
            using (FileStream stream = new FileStream(strFileName, FileMode.Open))
            {
                // A fresh TIFF metadata block is built, so none of the file's existing metadata is
                // carried into the rewritten frame.
                BitmapMetadata meta = new BitmapMetadata("tiff");
                meta.SetQuery("/ifd/{ushort=40092}", Encoding.Unicode.GetBytes(exposureMode.ToCharArray()));
                meta.SetQuery("/ifd/{ushort=33434}", Encoding.Unicode.GetBytes(exposuretime.ToCharArray()));
                meta.SetQuery("/ifd/exif/{uint=36867}", acquirestate.AcquisitionTime);
                meta.SetQuery("/ifd/{ushort=40091}", Encoding.Unicode.GetBytes(imageName.ToCharArray()));
                meta.SetQuery("/ifd/{ushort=40093}", Encoding.Unicode.GetBytes("SELVEZA".ToCharArray()));
                meta.SetQuery("/ifd/{ushort=33432}", "Copyright 2011 ElleVel");
                meta.SetQuery("/ifd/{ushort=37500}", bin);
                TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                BitmapFrame frame = BitmapFrame.Create(decoder.Frames[0], null, meta, decoder.ColorContexts);
                encoder.Frames.Add(frame);
            }
            using (FileStream stream2 = new FileStream(strFileName, FileMode.Create))
            {
                encoder.Save(stream2);
            }
            return true;
        }
        /// <summary>
        /// An imgFormat of exactly ".jpg" (case-sensitive) goes to AddMetadataToJpeg. Any other
        /// value is treated as TIFF. Its first frame is re-encoded with this one field as its only
        /// metadata, using LZW when compressed is true and no compression otherwise.
        /// </summary>
        public bool SaveMetaData(String strFileName, byte[] metadata,string imgFormat ,bool compressed)
        {
            if (imgFormat == ".jpg")
            {
                AddMetadataToJpeg(strFileName, metadata);
                return true;
            }
            using (FileStream stream = new FileStream(strFileName, FileMode.Open))
            {
                BitmapMetadata meta = new BitmapMetadata("tiff");
                meta.SetQuery("/ifd/{ushort=40092}", metadata);
                TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);


                BitmapFrame frame = BitmapFrame.Create(decoder.Frames[0], null, meta, decoder.ColorContexts);
                TiffBitmapEncoder encoder = new TiffBitmapEncoder();
                encoder.Frames.Add(frame);
                // The encoded TIFF goes to a temporary file because strFileName is still held open
                // by stream at this point.
                string tmpName = Path.GetTempFileName();
                using (Stream fs = File.Open(tmpName, FileMode.Create, FileAccess.ReadWrite))
                {
                    if (compressed)
                    {
                        encoder.Compression = TIFFCompressOption.Lzw;
                    }
                    else
                    {
                        encoder.Compression = TIFFCompressOption.None;

                    }
                    encoder.Save(fs);
                    // Both streams are closed before the copy. The source must release strFileName
                    // before File.Copy can overwrite it, and the temp file must be flushed and
                    // released before it is copied and deleted.
                    stream.Close();
                    stream.Dispose();
                    fs.Close();
                    fs.Dispose();
                    File.Copy(tmpName, strFileName, true);
                    File.Delete(tmpName);
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing when the file does not exist. OnLoad decodes the frame fully, so the
        /// exclusively opened stream can close before the file is replaced. The metadata is cloned
        /// because metadata read from a decoder is frozen and SetQuery cannot change it.
        /// </summary>
        void AddMetadataToJpeg(string imageFilePath, byte[] comments)
        {
            BitmapDecoder originalDecoder = null;
            BitmapFrame frame = null;
            FileInfo tempFile = new FileInfo(imageFilePath);


            if (File.Exists(imageFilePath))
            {
                using (Stream raw = File.Open(imageFilePath,
                    FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    originalDecoder = new JpegBitmapDecoder(
                        raw,
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.OnLoad);
                frame = originalDecoder.Frames[0];

                _ = (BitmapMetadata)frame.Metadata;

                if (frame != null)
                {
                    BitmapMetadata metadata = (BitmapMetadata)frame.Metadata.Clone();
                    if (metadata != null)
                    {
                        metadata.SetQuery("/app1/ifd/exif:{uint=40092}", comments);

                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(
                            BitmapFrame.Create(
                            frame, frame.Thumbnail, metadata,
                            frame.ColorContexts));

                        // The original is deleted only after the new frame is ready, and
                        // FileMode.CreateNew needs the path to be free, so the delete must come
                        // first; a null metadata leaves the file untouched.
                        tempFile.Delete();

                        using (
                            Stream output = File.Open(
                                imageFilePath, FileMode.CreateNew, FileAccess.ReadWrite)
                            )
                            encoder.Save(output);
                    }
                }
            }
        }

        /// <summary>
        /// JPEG uses the JPEG codec; TIFF and every other format, null included, fall back to the
        /// TIFF codec. Returns true; encoder failures surface as exceptions.
        /// </summary>
        public Boolean Save(IImage theImage , out byte[] theImageBuffer , ImageFormat requiredFormat)
        {
            IImageCodec codecInfo = null;
            if ( requiredFormat == ImageFormat.Tiff )
                codecInfo = new TiffEncoderDecoder();
            else if ( requiredFormat == ImageFormat.Jpeg )
                codecInfo = new JpegEncoderDecoder();
            else
                codecInfo = new TiffEncoderDecoder();

            theImageBuffer = codecInfo.Encode ( theImage );
            return true;
        }

        /// <summary>
        /// Maps the extension, compared uppercased, to Jpeg for .jpg and Tiff for .tif; .jpeg,
        /// .tiff and everything else give null. A failed delete is swallowed, leaving the later
        /// write to fail if the file is still there.
        /// </summary>
        private ImageFormat DetermineImageFormat ( String strFileName , Boolean bDeleteFile )
		{
			ImageFormat rtnFormat = null;
			FileInfo file = new FileInfo ( strFileName );
			if ( file.Exists )
			{
				if ( bDeleteFile )
				{
					try
					{
						file.Delete ( );
					}
					catch{}				
				}
			}
			string strExt = file.Extension ;
			strExt = strExt.ToUpper ( );
			switch ( strExt )
			{
				case ".JPG" :
					rtnFormat = ImageFormat.Jpeg;
					break;
				case ".TIF" :
					rtnFormat = ImageFormat.Tiff;
					break;
			}
			return rtnFormat;
		}
    }

    /// <summary>
    /// Extension methods that save a Bitmap as JPEG at quality 100 to a path or a stream, with the
    /// codec looked up by format GUID.
    /// </summary>
    public static class BitmapExtensions
    {
        /// <summary>
        /// 保存为100%质量的JPG图像
        /// </summary>
        public static void SaveJPG100(this Bitmap bmp, string filename)
        {
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            bmp.Save(filename, GetEncoder(ImageFormat.Jpeg), eps);
        }

        /// <summary>
        /// 保存为100%质量的JPG图像
        /// </summary>
        public static void SaveJPG100(this Bitmap bmp, Stream stream)
        {
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            bmp.Save(stream, GetEncoder(ImageFormat.Jpeg), eps);
        }
        /// <summary>
        /// 获取图像编码解码器的所有相关信息
        /// </summary>
        /// <param name="format">包含需要查找的编码解码器的图像格式</param>
        /// <returns>返回该图像编码解码器的所有相关信息</returns>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Returns the first decoder entry whose FormatID equals the format's Guid, or null
            // when none matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
