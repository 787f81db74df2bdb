///////////////////////////////////////////////////////////////////////////////////////////
// This file contains the definition of the ImageData8bPP class which is the class that
// holds 8 bit per pixel image data
///////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Drawing;
using SELVEZA.VictorLibrary;

namespace SELVEZA.Image
{


	/// <summary>
	/// Stores an 8-bit-per-pixel image, either grayscale or 256-colour indexed, in an unmanaged
	/// buffer whose rows are addressed bottom-up. Single pixels are read and written through the
	/// shared ImageDataIterator, which flips the row index and moves its own position on every
	/// call; the per-channel accessors throw. CopyRectToBuffer widens each source byte into an 8-,
	/// 16-, 24- or 48-bit destination pixel, either directly or through a lookup table. It walks
	/// source rows backwards and destination rows forwards.
	/// </summary>
	internal class ImageData8bPP:ImageData
	{
	#region Constructors


		/// <summary>
		/// Any kind other than GrayScale is set up as Indexed with a 256-entry palette. The
		/// iterator is built last because its Reset reads the Info dimensions and bit depth that
		/// are set above.
		/// </summary>
		public ImageData8bPP(int iWidth, int iHeight, ImageKind imageKind):
			base(iWidth, iHeight, 8)
		{
			//
			// Set Image Info
			//
			if (imageKind == ImageKind.GrayScale)
			{
				imageInfo.ColorOrder = ColorOrderKind.GrayScale;
				imageInfo.Kind = ImageKind.GrayScale;
				imageDescriptor.ImageType = 1;
				imageDescriptor.Colors = 0;
			}
			else
			{
				imageInfo.ColorOrder = ColorOrderKind.Indexed;
				imageInfo.Kind = ImageKind.Indexed;
				imageDescriptor.ImageType = 0;
				imageDescriptor.Colors = 256;
				colorPalette = new Color[256];	// Make sure memory exists for colors to get set.
			}
			imageInfo.SetBitsPerPixel(8);
			imageInfo.Width = iWidth;
			imageInfo.Height = iHeight;

			dataIterator = new ImageDataIterator(this);
		}

	#endregion

	#region Public Member Functions

		public override unsafe void CopyRectToBuffer(Rectangle srcRect, IntPtr ptrBuffer, Rectangle destRect, Size sizeDest, ImageKind bufferKind, int iBufferBitsPerPixel, int iBufferStride, ushort[]rMapping, ushort[] gMapping, ushort[] bMapping)
		{
			// Depths under 8 are raised to 8 so that the bytes-per-pixel value passed below is at
			// least 1; a 1-bit buffer would otherwise give 1/8 = 0.
			if (iBufferBitsPerPixel < 8) // bufferpixel has been divided by 8
				iBufferBitsPerPixel = 8;
			CopyParameter parameters = new CopyParameter();
			// The source row width passed here is BufferWidth, which includes padding, with 1 byte
			// per source pixel; InitParameters derives the start pointers and row steps that the
			// copy loops use.
			parameters.InitParameters(Kind, srcRect, bufferPointer, new Size(Width, Height), (int) BufferWidth, 1, bufferKind, destRect, ptrBuffer, sizeDest, iBufferStride, iBufferBitsPerPixel/8);

			// The table path is chosen by testing rMapping alone.
			if (rMapping != null)
			{
				MapPixels(parameters, rMapping, gMapping, bMapping);
			}
			else
			{
				CopyPixels(parameters);
			}
		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::GetRedData
		// Description	    : Gets Red Value
		////////////////////////////////////////////////////////////////////////////////
		public override int GetRedData(int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::GetGreenData
		// Description	    : Gets Green Value
		////////////////////////////////////////////////////////////////////////////////
		public override int GetGreenData(int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::GetBlueData
		// Description	    : Gets Blue Value
		////////////////////////////////////////////////////////////////////////////////
		public override int GetBlueData(int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::GetData
		// Description	    : Gets uint Value
		////////////////////////////////////////////////////////////////////////////////
		public override unsafe int GetData(int iRow, int iCol)
		{
			//
			// Checking Row and Col value against possible range
			//
			if (iRow >= imageInfo.Height ||
				iCol >= imageInfo.Width  ||
				iRow < 0	             ||
				iCol < 0)
			{
				// Out-of-range coordinates read as 0 rather than throwing.
				return 0;
			}

			
			// PixelDataRef also moves the iterator to this pixel, so a read changes the shared
			// iterator position and any caller walking the same iterator loses its place.
			return (*((byte *) dataIterator.PixelDataRef(iRow, iCol).ToPointer()));

		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::SetData
		// Description	    : Sets uint Value
		////////////////////////////////////////////////////////////////////////////////
		public override unsafe void SetData(int iVal, int iRow, int iCol)
		{
			// Out-of-range writes are dropped, as GetData reads them as 0; SetPosition would
			// ignore the bad coordinates and leave the write on the previous position.
			if (iRow >= imageInfo.Height ||
				iCol >= imageInfo.Width  ||
				iRow < 0	             ||
				iCol < 0)
			{
				return;
			}
			(*((byte* ) dataIterator.PixelDataRef(iRow, iCol).ToPointer())) = (byte) iVal;
			// The changed flag is set only after an actual write; rejected coordinates leave it
			// untouched.
			DataChanged = true;
		}



		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::SetRedData
		// Description	    : Sets Red Data
		////////////////////////////////////////////////////////////////////////////////
		public override void SetRedData(int iVal, int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::SetGreenData
		// Description	    : Sets Green Data
		////////////////////////////////////////////////////////////////////////////////
		public override void SetGreenData(int iVal, int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::SetBlueData
		// Description	    : Sets Blue Data
		////////////////////////////////////////////////////////////////////////////////
		public override void SetBlueData(int iVal, int iRow, int iCol)
		{
			throw new Exception("This operation is not implemented");
		}

		#region Overriden Base Class Functions

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::GetMaximumIntensity
		// Description	    : Gets maximum intensity from pixel data
		////////////////////////////////////////////////////////////////////////////////
		public override unsafe uint GetMaximumIntensity()
		{
			// The maximum starts at 0, so an all-black image returns 0.
			uint iMax = 0;
			for (int row = 0; row < Height; row++)
			{
				// Each row starts BufferWidth bytes after the previous one, so padding bytes past
				// Width are never scanned; row order does not matter when taking a maximum.
				byte* dataPtr = (byte*)bufferPointer.ToPointer() + row * BufferWidth;
				for (int col = 0; col < Width; col++, dataPtr++)
					iMax = (*dataPtr > iMax) ? *dataPtr : iMax;
			}
			return iMax;
		}
		#endregion

		#region ICloneable Members

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageData8bPP::Clone
		// Description	    : ICloneable interface implementation
		////////////////////////////////////////////////////////////////////////////////
		public override Object Clone()
		{
			// With no pixel buffer there is nothing to copy, so null is returned instead of an
			// empty clone.
			if (Scan0 == IntPtr.Zero)
			{
				return null;
			}
			ImageData imageData = new ImageData8bPP(Width, Height, Kind);
			// Copies BufferSize raw bytes, padding included, into the new object's buffer.
			SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.memcpy(imageData.Scan0, Scan0, BufferSize);
			if (Kind == ImageKind.Indexed)
			{
				// Indexed images need the palette copied both in the native descriptor and in the
				// managed Palette array.
				SELVEZA.VictorLibrary.VictorInvoke.SELVEZAVictor_copyimagepalette(ref imageDescriptor, ref ((ImageData8bPP) imageData).imageDescriptor);
				for(int i = 0; i<Palette.Length; i++)
				{
					imageData.Palette[i] = Palette[i];
				}
			}
			imageData.PaletteType = PaletteType;
			((ImageData8bPP) imageData).imageInfo = new ImageInfo(imageInfo);
			((ImageData8bPP) imageData).bufferExists = bufferExists;
			((ImageData8bPP) imageData).bitmapInfoHeader = bitmapInfoHeader;
			// The dirty and modified flags carry over, so the clone reports the same state as the
			// source.
			imageData.DataChanged = dataChanged;
			imageData.Modified = isModified;
			return imageData;
		}

		#endregion


		#endregion

	#region Private Member Functions
		/// <summary>
		/// For each row, the source pointer steps back by srcScanLineWidth while the destination
		/// pointer steps forward by rowIncrement, so the bottom-up source rows land in the order
		/// the destination expects.
		/// </summary>
		private unsafe void CopyPixels(CopyParameter parameters)
		{
			int iSrcLeft = parameters.srcRect.Left;
			int iSrcTop  = parameters.srcRect.Top;
			
			int iWidth = parameters.srcRect.Width;
			int iHeight = parameters.srcRect.Height;

			int iDestIncrement = parameters.rowIncrement;
			int iSourceDecrement = parameters.srcScanLineWidth;

			int iDestBitCountPixel = parameters.destBytesPerPixel*8;
			byte * pSrc = (byte *) parameters.srcStart.ToPointer();
			byte * pDest = (byte *) parameters.destStart.ToPointer();

			for (int row = 0; row < iHeight; row++)
			{
				// Row cursors restart from the row starts, so each row begins exactly one stride
				// after the previous one whatever the pixel size.
				byte * pDestTemp = pDest;
				ushort * pDest16 = (ushort *)pDest;
				byte * pSrcTemp = pSrc;

				// Any other destination depth writes nothing, but the row pointers still move.
				switch(iDestBitCountPixel)
				{
					case 8:
						for (int col = 0; col < iWidth; col++)
						{
							*pDestTemp++ = *pSrcTemp++;
						}
						break;
					// For 16-bit output the byte goes into the high byte, so 200 becomes 200 << 8
					// = 51200 with a zero low byte, and 255 maps to 65280, not 65535.
					case 16:
						for (int col = 0; col < iWidth; col++)
						{
							*pDest16++ = (ushort) (*pSrcTemp++ << 8);
						}
						break;
					// For 24-bit output the gray value is repeated into three bytes, giving an
					// equal-channel colour pixel.
					case 24:
						for (int col = 0; col < iWidth; col++)
						{
							*pDestTemp++ = *pSrcTemp;
							*pDestTemp++ = *pSrcTemp;
							*pDestTemp++ = *pSrcTemp++;
						}
						break;
                    // For 48-bit output three 16-bit samples are written, each holding the byte
                    // shifted into the high byte.
                    case 48:
						for (int col = 0; col < iWidth; col++)
						{
							*pDest16++ = (ushort) (*pSrcTemp << 8);
							*pDest16++ = (ushort) (*pSrcTemp << 8);
							*pDest16++ = (ushort) (*pSrcTemp++ << 8);
						}
						break;
				}
				pDest += iDestIncrement;
				pSrc -= iSourceDecrement;
                
			}
		}

		/// <summary>
		/// Uses the same row traversal as CopyPixels, but each source byte first goes through a
		/// 256-entry table built from rMapping.
		/// </summary>
		private unsafe void MapPixels(CopyParameter parameters, ushort[]rMapping, ushort[] gMapping, ushort[] bMapping)
		{
			int iSrcLeft = parameters.srcRect.Left;
			int iSrcTop  = parameters.srcRect.Top;
			
			int iWidth = parameters.srcRect.Width;
			int iHeight = parameters.srcRect.Height;

			int iDestIncrement = parameters.rowIncrement;
			int iSourceDecrement = parameters.srcScanLineWidth;
			int highBitCount = MaxValue;
			
			int pixelWidth = parameters.destBytesPerPixel*8;

			byte * pSrc = (byte *) parameters.srcStart.ToPointer();
			byte * pDest = (byte *) parameters.destStart.ToPointer();

			ushort[] mapping = new ushort[256];
			for (int count = 0; count < 256; count++)
			{
				// Entries up to highBitCount copy rMapping, and higher indexes reuse
				// rMapping[highBitCount], so rMapping needs at least highBitCount+1 entries; with
				// MaxValue 100, for example, byte 200 maps the same as byte 100.
				if (count <= highBitCount)
				{
					mapping[count] = rMapping[count];
				}
				else
				{
					mapping[count] = rMapping[highBitCount];
				}
			}

			// The table is pinned so that pMapping stays valid while the loops index it.
			fixed(ushort* pMapping = mapping)
			{

				for (int row = 0; row < iHeight; row++)
				{
					byte * pDestTemp = pDest;
					ushort * pDest16 = (ushort *)pDest;
					byte * pSrcTemp = pSrc;

					switch(pixelWidth)
					{
						// For 8-bit output each mapped value is truncated to its low byte.
						case 8:
							for (int col = 0; col < iWidth; col++)
							{
								*pDestTemp++ = (byte) pMapping[(*pSrcTemp++)];
							}
							break;
						// Mapped values are rescaled from 0..highBitCount to 0..65535; for
						// example, 128 with highBitCount 255 gives 128*65535/255 = 32896.
						case 16:
							for (int col = 0; col < iWidth; col++)
							{
								*pDest16++ = (ushort) (pMapping[(*pSrcTemp++)]*65535/highBitCount);
							}
							break;
						// Each mapped value, truncated to a byte, is written to all three
						// channels.
						case 24:
							byte r;
							for (int col = 0; col < iWidth; col++)
							{
								r = (byte) pMapping[(*pSrcTemp++)];
								*pDestTemp++ = r;
								*pDestTemp++ = r;
								*pDestTemp++ = r;
							}
							break;
						// For 48-bit output the scaled 16-bit value fills all three channels.
						case 48:
							ushort us;
							for (int col = 0; col < iWidth; col++)
							{
								us = (ushort) (pMapping[(*pSrcTemp++)]*65535/highBitCount);
								*pDest16++ = us;
								*pDest16++ = us;
								*pDest16++ = us;
							}
							break;
					}
					pDest += iDestIncrement;
					pSrc -= iSourceDecrement;
				}
			}
			return;

		}


	#endregion
	}





} // namespace SELVEZA.Image
