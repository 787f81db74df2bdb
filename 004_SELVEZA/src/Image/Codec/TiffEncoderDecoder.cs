using System;
using System.Runtime.InteropServices;
using SELVEZA.SharedLibrary.General;
using SELVEZA.SharedLibrary.General.WindowsAPIs;
using SELVEZA.VictorLibrary;
using SELVEZA.Image.Exceptions;

namespace SELVEZA.Image.Codec
{
	/// <summary>
	/// TIFF encoder and decoder
	/// </summary>
	internal class TiffEncoderDecoder: IImageCodec
	{
		/// <summary>
		/// Compression method code kept by the setter, 0 after construction.
		/// </summary>
		private int compression;

		public TiffEncoderDecoder()
		{
			this.compression = 0;
			// The library must have LZW unlocked before any TIFF load or save, so it is done once
			// per codec instance here.
			VictorInvoke.SELVEZAVictor_unlockLZW(29031947);
		}

		/// <summary>
		/// Get/Set tiff compress method
		/// </summary>
		public int Compression
		{
			get
			{
				return this.compression;
			}
			set
			{
				// Negative values fall to 0 and any value above 5 becomes 7, so codes 6 and above
				// are all stored as 7; 0 to 5 pass unchanged.
				if(value < 0)
				{
					value = 0;
				}
				else if(value > 5)
				{
					value = 7;
				}
				this.compression = value;
			}
		}

		/// <summary>
		/// Read basic image info from the tiff file.
		/// </summary>
		/// <remarks>This method must implement for encoder and decoder</remarks>
		/// <param name="imageStream">Image data</param>
		/// <returns>Basic image info</returns>
		public ImageInfo ReadImageInfo(System.IO.Stream imageStream)
		{
			// The whole stream is read into one array, so the stream must report its Length and
			// fit in an int-sized buffer.
			byte[] buffer = new byte[imageStream.Length];
			int read = 0, count;
			while (read < buffer.Length && (count = imageStream.Read(buffer, read, buffer.Length - read)) > 0)
				read += count;
			// Position is set back to the start so the same stream can be passed to Decode
			// afterwards.
			imageStream.Position = 0;

			return this.ReadImageInfo(buffer);
		}

		/// <summary>
		/// Read basic image info from the tiff file buffer
		/// </summary>
		/// <remarks>This method must implement for encoder and decoder</remarks>
		/// <param name="imageBuffer">Tiff image buffer</param>
		/// <returns>Basic image info</returns>
		public ImageInfo ReadImageInfo(byte[] imageBuffer)
		{
			TiffData xtif = new TiffData();
			// Only the header is read here; no pixel memory is allocated, so nothing needs
			// freeing.
			int retCode = VictorInvoke.SELVEZAVictor_tiffinfofrombuffer(imageBuffer, ref xtif);
			if (retCode == -4)
				throw new ImageIOException("Unidentified file name", ImageIOException.IOErrorCode.UnspecifiedError);
			if(retCode == -6)
				throw new ImageIOException("Invalid TIFF format", ImageIOException.IOErrorCode.BadFileFormat);
			if(retCode == -52)
				throw new ImageIOException("Buffer dose not point to readable memory", ImageIOException.IOErrorCode.BadMemory);
			// Any other non-zero code is reported as a bad header, so unknown library errors still
			// raise an exception.
			if(retCode != 0)
				throw new ImageIOException("Cannot load TIFF header", ImageIOException.IOErrorCode.BadFileFormat);
			{
				// Colour order is not known from the header alone, so Unknown is passed.
				ImageInfo info = new ImageInfo((int)xtif.Width, 
					(int) xtif.Length, 
					xtif.VictorBitCount, 
					ColorOrderKind.Unknown);
				return info;
			}
		}

		/// <summary>
		/// Read basic image info from the tiff file buffer
		/// </summary>
		/// <remarks>This method must implement for encoder and decoder</remarks>
		/// <param name="imageBuffer">Tiff image buffer</param>
		/// <returns>Basic image info</returns>
		public ImageInfo ReadImageInfo(IntPtr imageBuffer)
		{
			TiffData xtif = new TiffData();
			// Same checks as the array overload, but the pointer must reference a complete TIFF
			// held in memory.
			int retCode = VictorInvoke.SELVEZAVictor_tiffinfofrombuffer(imageBuffer, ref xtif);
			if (retCode == -4)
				throw new ImageIOException("Unidentified file name", ImageIOException.IOErrorCode.UnspecifiedError);
			if(retCode == -6)
				throw new ImageIOException("Invalid TIFF format", ImageIOException.IOErrorCode.BadFileFormat);
			if(retCode == -52)
				throw new ImageIOException("Buffer dose not point to readable memory", ImageIOException.IOErrorCode.BadMemory);
			if(retCode != 0)
				throw new ImageIOException("Cannot load TIFF header", ImageIOException.IOErrorCode.BadFileFormat);
			{
				ImageInfo info = new ImageInfo((int)xtif.Width, 
					(int) xtif.Length, 
					xtif.VictorBitCount, 
					ColorOrderKind.Unknown);
				return info;
			}
		}

		/// <summary>
		/// Encode an image to a tiff image buffer
		/// </summary>
		/// <param name="image">Image to encode</param>
		/// <returns>A buffer which containing tiff encoded image</returns>
		public byte[] Encode(IImage image)
		{
			// The image data must be an ImageData; another type gives null and the next line
			// throws.
			ImageData imageData = image.Data as ImageData;
			ImageDesc imageDesc = imageData.ImageDesc;

			IntPtr dataBuffer = IntPtr.Zero;
			// The Compression property is passed as the save option.
			int saveDesc = this.compression;
			// On success the library allocates dataBuffer with a global allocation; it is owned
			// here and must be freed.
			int retCode = VictorInvoke.SELVEZAVictor_savetiftobuffer(ref dataBuffer, ref imageDesc, saveDesc);
			if(retCode != 0)
				throw new ImageIOException("Couldn't save image", ImageIOException.IOErrorCode.SaveToBufferError);
			// The size is taken from the global block, so the returned array matches the
			// allocation size.
			byte[] dataArray = new byte[WindowsHelper.BufferSize(dataBuffer)];
			Marshal.Copy(dataBuffer, dataArray, 0, dataArray.Length);
			// Freed only after the copy; on the error path above no buffer is freed.
			WindowsHelper.GlobalFreePtr(dataBuffer);

			return dataArray;
		}

		/// <summary>
		/// Decode a tiff image
		/// </summary>
		/// <param name="imageStream">Stream of tiff image</param>
		/// <param name="image">Image receiving the decoded data</param>
		public void Decode(System.IO.Stream imageStream, IImage image)
		{
			byte[] buffer = new byte[imageStream.Length];
			// Unlike ReadImageInfo, the stream position is left at the end after this read.
			int read = 0, count;
			while (read < buffer.Length && (count = imageStream.Read(buffer, read, buffer.Length - read)) > 0)
				read += count;

			this.Decode(buffer, image);
		}
		
		/// <summary>
		/// Decode a tiff image
		/// </summary>
		/// <param name="imageBuffer">Buffer of tiff image</param>
		/// <param name="image">Image receiving the decoded data</param>
		unsafe public void Decode(byte[] imageBuffer, IImage image)
		{
			ImageData imageData = image.Data as ImageData;
			ImageDesc xImageDesc = imageData.ImageDesc;
			// The library fills xImageDesc, which is a copy of the description held by imageData.
			int retCode = VictorInvoke.SELVEZAVictor_loadtiffrombuffer(imageBuffer, ref xImageDesc);

			if(retCode == -4)
				throw new ImageIOException("Unidentified file name", ImageIOException.IOErrorCode.UnspecifiedError);
			if(retCode == -6 || retCode == -1)
				throw new ImageIOException("Invalid TIFF format", ImageIOException.IOErrorCode.BadFileFormat);
			if(retCode == -52)
				throw new ImageIOException("Buffer dose not point to readable memory", ImageIOException.IOErrorCode.BadMemory);
			if(retCode == -14)
				throw new ImageIOException("Cannot allocate memory for the image", ImageIOException.IOErrorCode.BadMemory);
			if(retCode == -42)
				throw new ImageIOException("Cannot load image buffer", ImageIOException.IOErrorCode.BadMemory);
			if(retCode != 0)
				throw new ImageIOException("Cannot load the TIFF file", ImageIOException.IOErrorCode.UnspecifiedError);
			// Bit 0 of ImageType marks a grey-scale image, checked before the palette so a grey
			// image never gets Indexed.
			if((xImageDesc.ImageType & 1) != 0)
			{
				imageData.Kind = ImageKind.GrayScale;
			}
			else
			{
				// A non-zero colour count means a palette image; otherwise the pixels are full
				// colour.
				if(xImageDesc.Colors != 0) // 256-Color Image 
				{
					imageData.Kind = ImageKind.Indexed;
					RGBQUAD* pal = (RGBQUAD*)xImageDesc.Palette;

					// Convert each color from DIB format to Windows structure.
					imageData.PaletteType = PaletteKind.RGB;
					// The loop runs over imageData.Palette.Length, so the native palette must hold
					// at least that many entries.
					for (int i = 0; i < imageData.Palette.Length; i++) 
					{
						imageData.Palette[i] = 
							System.Drawing.Color.FromArgb((int)pal[i].RGBRed, (int)pal[i].RGBGreen, (int)pal[i].RGBBlue);
					}
				}
				else
				{
					imageData.Kind = ImageKind.RGB;
				}
			}
		}

		/// <summary>
		/// Decode a tiff image
		/// </summary>
		/// <param name="imageBuffer">Buffer of tiff image</param>
		/// <param name="image">Image receiving the decoded data</param>
		unsafe public void Decode(IntPtr imageBuffer, IImage image)
		{
			ImageData imageData = image.Data as ImageData;
			ImageDesc xImageDesc = imageData.ImageDesc;
			// Same handling as the array overload, reading from unmanaged memory instead.
			int retCode = VictorInvoke.SELVEZAVictor_loadtiffrombuffer(imageBuffer, ref xImageDesc);

			if(retCode == -4)
				throw new ImageIOException("Unidentified file name", ImageIOException.IOErrorCode.UnspecifiedError);
			if(retCode == -6 || retCode == -1)
				throw new ImageIOException("Invalid TIFF format", ImageIOException.IOErrorCode.BadFileFormat);
			if(retCode == -52)
				throw new ImageIOException("Buffer dose not point to readable memory", ImageIOException.IOErrorCode.BadMemory);
			if(retCode == -14)
				throw new ImageIOException("Cannot allocate memory for the image", ImageIOException.IOErrorCode.BadMemory);
			if(retCode == -42)
				throw new ImageIOException("Cannot load image buffer", ImageIOException.IOErrorCode.BadMemory);
			if(retCode != 0)
				throw new ImageIOException("Cannot load the TIFF file", ImageIOException.IOErrorCode.UnspecifiedError);
			if((xImageDesc.ImageType & 1) != 0)
			{
				imageData.Kind = ImageKind.GrayScale;
			}
			else
			{
				if(xImageDesc.Colors != 0) // 256-Color Image 
				{
					imageData.Kind = ImageKind.Indexed;
					RGBQUAD* pal = (RGBQUAD*)xImageDesc.Palette;

					// Convert each color from DIB format to Windows structure.
					imageData.PaletteType = PaletteKind.RGB;
					for (int i = 0; i < imageData.Palette.Length; i++) 
					{
						imageData.Palette[i] = 
							System.Drawing.Color.FromArgb((int)pal[i].RGBRed, (int)pal[i].RGBGreen, (int)pal[i].RGBBlue);
					}
				}
				else
				{
					imageData.Kind = ImageKind.RGB;
				}
			}
		}
	}
}
