/*
 * Reads JPEG headers, compresses images to JPEG and decompresses JPEG data into an existing image.
 * The coding is done by native library calls, and their integer return codes are turned into
 * ImageException. Stream input is copied whole into a byte array and passed to the byte-array
 * overloads; the IntPtr overloads pass unmanaged memory straight to the library. Decoding loads
 * pixels through the target image's descriptor and then sets the image kind to gray scale, indexed
 * (with its palette copied) or RGB. Encoding uses the Quality setting and returns a managed copy
 * of the library's output.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using SELVEZA.Image.Exceptions;
using SELVEZA.SharedLibrary.General.WindowsAPIs;
using SELVEZA.VictorLibrary;

namespace SELVEZA.Image.Codec
{
	internal class JpegEncoderDecoder : IImageCodec
	{
		/// <summary>
		/// Return codes of the native calls; any other non-zero code falls through to each caller's
		/// generic message.
		/// </summary>
		private const int NoError = 0;
		private const int ErrorBadFile = -1;
		private const int ErrorOpenFile = -4;
		private const int ErrorAlloc = -14;
		private const int ErrorBadBuffer = -42;
		private const int ErrorNotJpeg = -43;
		private const int ErrorBadMemoryLocation = -52;

		private int quality;
		public JpegEncoderDecoder()
		{
			quality = 100;
		}
		#region Properties
		/// <summary>
		/// Clamped to 1..100, so 0 is stored as 1 and 150 as 100; new instances start at 100.
		/// </summary>
		public int Quality
		{
			get
			{
				return quality;
			}
			set
			{
				if(value<1)
					value = 1;
				else if(value>100)
					value = 100;

				quality = value;
			}
		}
		#endregion

		#region ReadImageInfo
		public ImageInfo ReadImageInfo(Stream imageStream)
		{
			// The buffer is sized from the stream's Length. The loop repeats because Read may
			// return fewer bytes than requested, and it stops early if the stream ends.
			byte[] imageBuffer = new byte[imageStream.Length];
			int read = 0, count;
			while (read < imageBuffer.Length && (count = imageStream.Read(imageBuffer, read, imageBuffer.Length - read)) > 0)
				read += count;
			// Rewinds so the caller can read the same stream again after the header check.
			imageStream.Position = 0;

			return ReadImageInfo(imageBuffer);
		}

		public ImageInfo ReadImageInfo(byte[] imageBuffer)
		{
			JpegData jpegData = new JpegData();
			int result = VictorInvoke.SELVEZAVictor_jpeginfofrombuffer(imageBuffer, ref jpegData);
			if(result == ErrorOpenFile)
				throw new ImageException("Sorry, unidentified file name.");
			else if(result == ErrorNotJpeg)
				throw new ImageException("Sorry, invalid JPEG format.");
			else if(result == ErrorBadMemoryLocation)
				throw new ImageException("Sorry, Buffer dose not point to readable memory.");
			else if(result != NoError)
				throw new ImageException("Sorry, cannot load JPEG header.");

			// The header gives no colour order, so it is reported as Unknown.
			return new ImageInfo((int)jpegData.Width, (int)jpegData.Length, jpegData.VictorBitCount, ColorOrderKind.Unknown);
		}

		public ImageInfo ReadImageInfo(IntPtr imageBuffer)
		{
			JpegData jpegData = new JpegData();
			int result = VictorInvoke.SELVEZAVictor_jpeginfofrombuffer(imageBuffer, ref jpegData);
			if(result == ErrorOpenFile)
				throw new ImageException("Sorry, unidentified file name.");
			else if(result == ErrorNotJpeg)
				throw new ImageException("Sorry, invalid JPEG format.");
			else if(result == ErrorBadMemoryLocation)
				throw new ImageException("Sorry, Buffer dose not point to readable memory.");
			else if(result != NoError)
				throw new ImageException("Sorry, cannot load JPEG header.");

			return new ImageInfo((int)jpegData.Width, (int)jpegData.Length, jpegData.VictorBitCount, ColorOrderKind.Unknown);
		}
		#endregion

		#region Encode
		public byte[] Encode(IImage image)
		{
			// A 16-bit gray source is reduced to an 8-bit image of the same width and height
			// before being compressed; 8-bit gray and 24-bit colour images are compressed as
			// they are.
			ImageDesc imageData = (image.Data as ImageData).ImageDesc;

			IntPtr jpegBuf = IntPtr.Zero;
			ImageDesc destImage = new ImageDesc();
			int result = 0;

			if (image.BitsPerPixel == 16)
			{
      // The temporary 8-bit image has the source's width and height. Once allocated, it is freed
      // on every path: before throwing on a failed conversion, or right after the save.
      result = VictorInvoke.SELVEZAVictor_allocimage(ref destImage, image.Width, image.Height, 8);
      if (result != 0)
        throw new ImageException("Couldn't allocate memory.");

      result = VictorInvoke.SELVEZAVictor_convertgray16to8(ref imageData, ref destImage);
				if ( result != 0 )
				{
					VictorInvoke.SELVEZAVictor_freeimage(ref destImage);
					throw new ImageException("Couldn't convert 16-bit to 8-bit.");
				}

      result = VictorInvoke.SELVEZAVictor_savejpgtobuffer(ref jpegBuf, ref destImage, quality);
				// Freed before the save result is checked, so a failed save does not leave it
				// allocated.
				VictorInvoke.SELVEZAVictor_freeimage(ref destImage);
			}
			else
				result = VictorInvoke.SELVEZAVictor_savejpgtobuffer(ref jpegBuf, ref imageData, quality);

      if (result != 0)
        throw new ImageException("Couldn't save image to file.");

			// The output buffer was allocated by the library. It is sized with
			// WindowsHelper.BufferSize, copied into a managed array and released, so the caller
			// gets only the array.
			byte[] imageBuffer = new byte[ WindowsHelper.BufferSize( jpegBuf ) ] ;
 			Marshal.Copy(jpegBuf, imageBuffer, 0, imageBuffer.Length);
			WindowsHelper.GlobalFreePtr(jpegBuf);

			return imageBuffer;
		}
		#endregion

		#region Decode
		public void Decode(Stream imageStream, IImage image)
		{
			// Unlike ReadImageInfo, this overload does not rewind the stream afterwards.
			byte[] buffer = new byte[imageStream.Length];
			int read = 0, count;
			while (read < buffer.Length && (count = imageStream.Read(buffer, read, buffer.Length - read)) > 0)
				read += count;
			Decode(buffer, image);
		}

		public void Decode(byte[] imageBuffer, IImage image)
		{
			ImageData imageData = image.Data as ImageData;
			JpegData jpegData = new JpegData();
			
			// The header is read first for the component count tested after loading.
			int result = VictorInvoke.SELVEZAVictor_jpeginfofrombuffer(imageBuffer, ref jpegData);		
			ImageDesc imgDesc = imageData.ImageDesc;
			
			result = VictorInvoke.SELVEZAVictor_loadjpgfrombuffer(imageBuffer, ref imgDesc);
			if(result == ErrorOpenFile)
				throw new ImageException("Sorry, cannot load memory.");
			else if(result == ErrorNotJpeg)
				throw new ImageException("Sorry, invalid JPEG format.");
			else if(result == ErrorAlloc)
				throw new ImageException("Sorry, cannot allocate memory for the image.");
			else if(result == ErrorBadFile)
				throw new ImageException("Sorry, invalid JPEG file format.");
			else if(result == ErrorBadBuffer)
				throw new ImageException("Sorry, cannot load image buffer.");
			else if(result != NoError)
				throw new ImageException("Sorry, cannot load the JPEG file.");

			// A single-component JPEG is gray scale and returns before the palette check.
			if(jpegData.NoOfComponents == 1)
			{
				imageData.Kind = ImageKind.GrayScale;
				return;
			}

			// A non-zero colour count in the loaded descriptor marks a palette image. As many
			// entries as the image's palette holds are copied from the RGBQUAD table, each
			// becoming an opaque Color.
			if(imgDesc.Colors != 0)
			{
				imageData.Kind = ImageKind.Indexed;
        
				unsafe
				{
		      RGBQUAD* testPalette = (RGBQUAD*)imgDesc.Palette.ToPointer();
     			imageData.PaletteType = PaletteKind.RGB;
          for (int i=0; i < imageData.Palette.Length; i++)
          {
				    imageData.Palette[i] = Color.FromArgb(testPalette[i].RGBRed, 
					    testPalette[i].RGBGreen, testPalette[i].RGBBlue );                    
          }
        }
				return;
			}
			imageData.Kind = ImageKind.RGB;
		}

		/// <summary>
		/// With no byte array to read a header from, gray scale is detected from bit 0 of the
		/// loaded descriptor's ImageType instead of the component count.
		/// </summary>
		public void Decode(IntPtr imageBuffer, IImage image)
		{
			ImageData imageData = image.Data as ImageData;
			ImageDesc imgDesc = imageData.ImageDesc;
			int result = VictorInvoke.SELVEZAVictor_loadjpgfrombuffer(imageBuffer, ref imgDesc);
			
			if(result == ErrorOpenFile)
				throw new ImageException("Sorry, cannot load memory.");
			else if(result == ErrorNotJpeg)
				throw new ImageException("Sorry, invalid JPEG format.");
			else if(result == ErrorAlloc)
				throw new ImageException("Sorry, cannot allocate memory for the image.");
			else if(result == ErrorBadFile)
				throw new ImageException("Sorry, invalid JPEG file format.");
			else if(result == ErrorBadBuffer)
				throw new ImageException("Sorry, cannot load image buffer.");
			else if(result != NoError)
				throw new ImageException("Sorry, cannot load the JPEG file.");

			if((imgDesc.ImageType & 0x1) > 0)
			{
				imageData.Kind = ImageKind.GrayScale;
				return;
			}

			if(imgDesc.Colors != 0)
			{
				imageData.Kind = ImageKind.Indexed;

				unsafe
				{
					RGBQUAD* testPalette = (RGBQUAD*)imgDesc.Palette.ToPointer();
					imageData.PaletteType = PaletteKind.RGB;
					for (int i=0; i < imageData.Palette.Length; i++)
          {
            imageData.Palette[i] = Color.FromArgb(testPalette[i].RGBRed, 
              testPalette[i].RGBGreen, testPalette[i].RGBBlue );                    
          }
				}
				return;
			}
			imageData.Kind = ImageKind.RGB;
		}
		#endregion
	}
}
