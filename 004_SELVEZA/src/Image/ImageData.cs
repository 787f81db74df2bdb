/*
 * Wraps an image buffer that the native VictorInvoke library allocates and describes through an
 * ImageDesc, and exposes it through IImageData. Per-pixel access, cloning and rectangle copying
 * are left to subclasses, which Create picks by bit depth. The buffer is allocated in the
 * constructor, replaced in Resize and released through Dispose or the finalizer. After each
 * allocation the cached bufferPointer and bitmapInfoHeader are read again from the descriptor.
 * Size, kind and other metadata live in an ImageInfo object, and the Kind setter keeps a Color
 * palette only for indexed images. Serialization stores just the descriptor.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using SELVEZA.VictorLibrary;
using SELVEZA.Image.Exceptions;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace SELVEZA.Image
{
	public abstract class ImageData : IImageData, ICloneable, IDisposable
	{
		/// <summary>
		/// Holds size, kind, colour order and maximum value; most public properties read and write
		/// through this object rather than the descriptor.
		/// </summary>
		protected ImageInfo						imageInfo = new ImageInfo();
		/// <summary>
		/// Copy of the native header marshalled from imageDescriptor.BitmapInfoHeader; ResetZero
		/// uses its BiSizeImage as the byte count to clear.
		/// </summary>
		protected BITMAPINFOHEADER				bitmapInfoHeader; 
		/// <summary>
		/// Mirrors imageDescriptor.ImageBuff and is reset to IntPtr.Zero whenever the buffer is
		/// freed.
		/// </summary>
		protected IntPtr						bufferPointer	= IntPtr.Zero;
		protected Color[]						colorPalette;
		protected ImageDataIterator				dataIterator;
		/// <summary>
		/// Guards DeAllocateImageBuffer so the native free runs only while a buffer is held, which
		/// makes repeated Dispose calls free it once.
		/// </summary>
		protected bool							bufferExists;
		protected bool							dataChanged;
		protected ImageDesc						imageDescriptor;
		protected	bool						isModified;
		/// <summary>
		/// Starts as a grey ramp; setting PaletteType rebuilds the palette from this value.
		/// </summary>
		protected	PaletteKind					paletteKind = PaletteKind.StandardGrey;

		protected string	buffSizeNotSupported = "Image buffer size not supported.";
		protected string	errorMemAlloc = "Sorry, cannot allocate memory for image.";

		/// <summary>
		/// Precomputed start addresses and strides for copying a rectangle between two bottom-up
		/// buffers, where image row 0 is the last scan line in memory.
		/// </summary>
		internal struct CopyParameter
		{
			public ImageKind	srcKind;
			public Rectangle	srcRect;
			public IntPtr		srcStart;
			public Size			srcSize;
			public int			srcScanLineWidth;
			public int			srcBytesPerPixel;

			public ImageKind	destKind;
			public Rectangle	destRect;
			public IntPtr		destStart;
			public Size			destSize;
			public int			destScanLineWidth;
			public int			destBytesPerPixel;
			
			public int colIncrement;
			public int rowIncrement;

			unsafe public void InitParameters(
				ImageKind srcKind, Rectangle srcRect, IntPtr srcBuffer, Size srcSize, int srcScanLineWidth, int srcBytesPerPixel,
				ImageKind destKind, Rectangle destRect, IntPtr destBuffer, Size destSize, int destScanLineWidth, int destBytesPerPixel)
			{
				this.srcKind				= srcKind;
				this.srcRect				= srcRect;
				this.srcSize				= srcSize;
				this.srcBytesPerPixel		= srcBytesPerPixel;
				this.srcScanLineWidth		= srcScanLineWidth;

				this.destKind				= destKind;
				this.destRect				= destRect;
				this.destSize				= destSize;
				this.destScanLineWidth		= destScanLineWidth;
				this.destBytesPerPixel		= destBytesPerPixel;

				byte* p8Src = (byte*) srcBuffer.ToPointer();
				byte* p8Dest = (byte*) destBuffer.ToPointer();

				byte* p8SrcStart = (byte*) (p8Src + (srcSize.Height - 1) * srcScanLineWidth);
				// pointer to the first row of the rect in the src
				p8SrcStart = (byte*) (p8SrcStart - srcRect.Top * srcScanLineWidth);
				// pointer to the first col of the first row in the src
				p8SrcStart = (byte*) (p8SrcStart + srcRect.Left * srcBytesPerPixel);
				srcStart = new IntPtr(p8SrcStart);

				byte* p8DestStart = (byte*) (p8Dest + (destSize.Height - 1) * destScanLineWidth);
				// pointer to the first row of the rect in the dest
				p8DestStart = (byte*) (p8DestStart - destRect.Top * destScanLineWidth);
				// pointer to the first col of the first row in the dest
				p8DestStart = (byte*) (p8DestStart + destRect.Left * destBytesPerPixel);
				destStart = new IntPtr(p8DestStart);
				// The row increment is negative because moving down one image row means moving
				// back one scan line in memory.
				colIncrement = destBytesPerPixel;
				rowIncrement = -destScanLineWidth;
			}
		}

		public abstract void CopyRectToBuffer(
			Rectangle srcRect, IntPtr ptrDestBuffer, Rectangle destRect, Size sizeDest,
			ImageKind destBufferKind, int iDestBufferBitsPerPixel, int iDestBufferStride,
				ushort[] rMapping, ushort[] gMapping, ushort[] bMapping);
		
		/// <summary>
		/// default constructor!
		/// </summary>
		private ImageData()
		{
		}

		/// <summary>
		/// The descriptor is cleared before allocation so the native call starts from empty fields.
		/// Kind is then set to Unknown, which drops any palette. DataChanged is cleared last
		/// because AllocateImageBuffer sets it.
		/// </summary>
		protected ImageData(int iWidth, int iHeight, int iBitsPerPixel)
		{
			InitializeImageDescriptor();
			AllocateImageBuffer(iWidth, iHeight, iBitsPerPixel);
			dataIterator = new ImageDataIterator(this);
			Kind = ImageKind.Unknown;
			DataChanged = false;
		}

		/// <summary>
		/// Restores the image data from serialized information.
		/// </summary>
		public ImageData(SerializationInfo info, StreamingContext context)
		{
			// The descriptor carries native pointers, and they are used as stored, with no new
			// allocation.
			imageDescriptor = (ImageDesc) info.GetValue("ImageDescriptor", imageDescriptor.GetType());

			bufferPointer = imageDescriptor.ImageBuff;
			bitmapInfoHeader = (BITMAPINFOHEADER) Marshal.PtrToStructure(imageDescriptor.BitmapInfoHeader, typeof(BITMAPINFOHEADER));
			
			if(imageDescriptor.Colors == 0)
			{
				colorPalette = null;
			}
			else
			{
				colorPalette = new Color[imageDescriptor.Colors];

				unsafe
				{
					RGBQUAD* pRGBQuad = (RGBQUAD*) imageDescriptor.Palette.ToPointer();

					for (int i=0; i<colorPalette.Length; i++)
					{
						// When bit 0 of ImageType is set, the palette memory is ignored and a grey
						// ramp is built instead; otherwise each RGBQUAD entry is copied.
						if((imageDescriptor.ImageType & 1) != 0)
						{
							colorPalette[i] = Color.FromArgb(i, i, i);
							paletteKind = PaletteKind.StandardGrey;
						}
						else
						{
							colorPalette[i] = Color.FromArgb((int)pRGBQuad[i].RGBRed, (int)pRGBQuad[i].RGBGreen, (int)pRGBQuad[i].RGBBlue);
							paletteKind = PaletteKind.RGB;
						}
					}
				}
			}

			// Marks the buffer as owned so Dispose will free the restored descriptor.
			bufferExists = true;
			DataChanged	= false;
		}
		
		/// <summary>
		/// factory method to create ImageData depending on the buffer size/pixel-size 
		/// </summary>
		public static IImageData Create(int iWidth, int iHeight, int iBitsPerPixel, ImageKind imageKind)
		{
			// Only the 8-bit type receives imageKind. Any depth other than 8, 16, 24 or 48 returns
			// null rather than throwing.
			switch (iBitsPerPixel)
			{
				case 8:
					return new ImageData8bPP(iWidth, iHeight, imageKind);

				case 16:
					return new ImageData16bPP(iWidth, iHeight);

				case 24:
					return new ImageData24bPP(iWidth, iHeight);

				case 48:
					return new ImageData48bPP(iWidth, iHeight);

				default:
					return null;
			}
		}

		public virtual ImageKind Kind
		{
			get
			{
				return imageInfo.Kind;
			}
			set
			{
				imageInfo.Kind = value;

				// Switching to Indexed allocates a 256-entry palette if none exists, and any other
				// kind discards the palette.
				if(value == ImageKind.Indexed)
				{
					if (colorPalette == null)
						colorPalette = new Color[256];
				}
				else
				{
					colorPalette = null;
				}
			}
		}

		public virtual ImageInfo Info
		{
			get
			{
				return imageInfo;
			}
			set
			{
				imageInfo = value;
			}
		}

		public virtual int Height
		{
			get
			{
				return imageInfo.Height;
			}
			set
			{
				imageInfo.Height = value;
			}
		}

		public virtual int Width
		{
			get
			{
				return imageInfo.Width;
			}
			set
			{
				imageInfo.Width = value;
			}
		}

		public virtual int BitsPerPixel
		{
			get
			{
				return imageInfo.BitsPerPixel;
			}
		}

		public virtual IntPtr Scan0
		{
			get
			{
				return bufferPointer;
			}
		}

		public virtual uint BufferSize
		{
			get
			{
				// BufferWidth is the byte length of one row as stored in the descriptor, so a
				// 300-byte row and a height of 100 give 30000.
				return BufferWidth * (uint)Height;
			}
		}

		public virtual uint BufferWidth
		{
			get
			{
				return imageDescriptor.BuffWidth;
			}
		}

		public virtual ColorOrderKind ColorOrder
		{
			get
			{
				return imageInfo.ColorOrder;
			}
		}

		public virtual ushort MaxValue
		{
			get
			{
				return imageInfo.MaxValue;
			}
			set
			{
				// Goes through SetMaxValue rather than a plain assignment.
				imageInfo.SetMaxValue(value);
			}
		}

		public virtual bool IsColor
		{
			get
			{
				return imageInfo.IsColor;
			}
		}

		public virtual DateTime AcquireDate
		{
			get
			{
				return imageInfo.AcquisitionDateTime;
			}
		}

		public virtual long MachineID
		{
			get
			{
				return imageInfo.MachineID;
			}
		}

		public virtual long ImageID
		{
			get
			{
				return imageInfo.ImageIdentity;
			}
		}

		public ImageDesc ImageDesc
		{
			get
			{
				return imageDescriptor;
			}
		}

		public abstract int GetData(int iRow, int iCol);
		public abstract int GetRedData(int iRow, int iCol);
		public abstract int GetGreenData(int iRow, int iCol);
		public abstract int GetBlueData(int iRow, int iCol);
		
		public virtual bool DataChanged
		{
			get
			{
				return dataChanged;
			}
			set
			{
				dataChanged = value;
			}
		}

		public virtual Color[] Palette
		{
			get
			{
				return colorPalette;
			}
			set
			{
				colorPalette = value;
				// Assigning a palette always makes the image indexed; because the array is then
				// non-null, the Kind setter keeps it.
				Kind = ImageKind.Indexed;
			}
		}

		public PaletteKind PaletteType
		{
			get
			{
				return paletteKind;
			}
			set
			{
				paletteKind = value;

				// Changing the type regenerates a full 256-entry palette at once.
				SetPalette();
			}
		}

		public virtual object ID
		{
			get
			{
				// The base type has no identity and always returns null.
				return null;
			}
		}

		public void Dispose()
		{
			DeAllocateImageBuffer();
			// The finalizer is suppressed only after the native buffer has been released.
			GC.SuppressFinalize(this);
		}

		~ImageData()
		{
			Dispose();
		}

		public abstract void SetData(int iVal, int iRow, int iCol);
		public abstract void SetRedData(int iVal, int iRow, int iCol);
		public abstract void SetGreenData(int iVal, int iRow, int iCol);
		public abstract void SetBlueData(int iVal, int iRow, int iCol);
		
		public abstract uint GetMaximumIntensity();

		#region util functions
        /// <summary>
        /// Resize The image
        /// </summary>
        /// <param name="sizeNew">the size of the new image</param>
		/// <param name="bUseInterpolation">whether or not to use interpolation</param>
		public virtual void Resize(Size sizeNew, bool bUseInterpolation)
		{
			// An unchanged size returns early, even before the size check below.
			if (Width == sizeNew.Width && Height == sizeNew.Height)
				return;

			ImageDesc	descNewImage;
			descNewImage = new ImageDesc();

			if( (sizeNew.Width <= 0) ||
				(sizeNew.Height <= 0))
			{
				throw new ImageException (buffSizeNotSupported);
			}

			Int32 iRet = 0;
			// The new buffer keeps the current bit depth; a non-zero native result means
			// allocation failed.
			iRet = VictorInvoke.SELVEZAVictor_allocimage (ref descNewImage, sizeNew.Width, sizeNew.Height, BitsPerPixel);
			if( iRet != 0)
			{
				throw new ImageException (errorMemAlloc, new OutOfMemoryException(errorMemAlloc));
			}
			
			iRet = VictorInvoke.SELVEZAVictor_resize (ref imageDescriptor, ref descNewImage);
			if( iRet != 0)
			{
				// The new buffer is freed on failure, so the current image stays intact.
				VictorInvoke.SELVEZAVictor_freeimage(ref descNewImage);
				throw new ImageException ("An error occurred");
			}
			// The old buffer is freed before the new descriptor is copied over it; freeing
			// afterwards would release the new image.
			DeAllocateImageBuffer ();	// first deallocate this info
			VictorInvoke.SELVEZAVictor_copyimgdes (ref descNewImage, ref imageDescriptor);
			
			// update width / height info
			Width = sizeNew.Width;
			// The setters update only ImageInfo; the descriptor already carries the new size from
			// the native copy.
			Height = sizeNew.Height;
			
			// The cached pointer, header and iterator have to be read again, because the old ones
			// refer to freed memory.
			bufferPointer = imageDescriptor.ImageBuff;
			bitmapInfoHeader = (BITMAPINFOHEADER) Marshal.PtrToStructure(imageDescriptor.BitmapInfoHeader, typeof(BITMAPINFOHEADER));
			dataIterator = new ImageDataIterator(this);
			bufferExists = true;
			DataChanged	= true;
		}

        /// <summary>
        /// Pastes an Image at the specified location.
        /// </summary>
        /// <param name="location">specifies where the image is to pasted</param>
        public void Paste(IImage imageToPaste, Rectangle location)
        {
            // The whole source image is copied through the source's own CopyRectToBuffer, so the
            // source's pixel type governs the conversion. Null mappings pass values through
            // unmapped.
            Rectangle srcRect = new Rectangle(0, 0, imageToPaste.Width, imageToPaste.Height);
            (imageToPaste.Data as ImageData).CopyRectToBuffer(
                srcRect,
                this.Scan0,
                location,
                new Size(Width, Height),
                this.Kind,
                this.BitsPerPixel,
                (int)this.BufferWidth,
				null,
				null,
				null);
        }
        #endregion

		#region Interface Members
		public virtual bool Modified
		{
			get
			{
				return isModified;
			}
			set
			{
				isModified = value;

				// Setting true replaces the iterator so it sees the current buffer; setting false
				// only clears the flag.
				if (value)
				{
					dataIterator = null;
					dataIterator = new ImageDataIterator(this);
				}
			}
		}
		
		public abstract object Clone();
		#endregion

		public virtual void ResetZero()
		{
			unsafe
			{
				int	iCnt;
				byte* tempPtr;
				// The byte count comes from the cached header's BiSizeImage, not from BufferSize.
				tempPtr = (byte*)ImageDesc.ImageBuff.ToPointer();
				// the buffer size
				for (iCnt=0; iCnt<bitmapInfoHeader.BiSizeImage; iCnt++)
				{
					tempPtr[iCnt] = 0;
				}
			}
			DataChanged	= true;
		}


		#region ISerializable Members

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the descriptor is written, and the restoring constructor reads back these
			// native pointer values unchanged.
			info.AddValue("ImageDescriptor", imageDescriptor);
		}

		#endregion

		#region support functions
		private void AllocateImageBuffer(
			int iWidth, int iHeight, int iBitsPerPixel)
		{
			// Any previous buffer is released first, so calling this again does not keep two
			// native buffers alive.
			DeAllocateImageBuffer();
			
			// A zero width, height or bit depth is rejected before the native call.
			if((iWidth == 0) || (iHeight == 0) || (iBitsPerPixel == 0))
			{
				throw new ImageException (buffSizeNotSupported);
			}

			int iRet = VictorInvoke.SELVEZAVictor_allocimage(ref imageDescriptor, iWidth, iHeight, iBitsPerPixel);
			if(iRet != 0)
			{
				throw new ImageException (errorMemAlloc, new OutOfMemoryException(errorMemAlloc));
			}
			
			// The pointer and header are cached only after a successful allocation, while
			// DataChanged marks the new buffer as content to show.
			bufferPointer = imageDescriptor.ImageBuff;
			bitmapInfoHeader = (BITMAPINFOHEADER) Marshal.PtrToStructure(imageDescriptor.BitmapInfoHeader, typeof(BITMAPINFOHEADER));
			bufferExists = true;
			DataChanged	= true;
		}
		
		private void DeAllocateImageBuffer()
		{
			if(bufferExists)
			{
				VictorInvoke.SELVEZAVictor_freeimage(ref imageDescriptor);
			}
			
			// Cleared even when nothing was freed, so Scan0 never keeps pointing at released
			// memory.
			bufferPointer = IntPtr.Zero;
			bufferExists = false;
		}
		
		private void InitializeImageDescriptor()
		{
			imageDescriptor.ImageBuff		= IntPtr.Zero;
			imageDescriptor.BuffWidth		= 0;
			imageDescriptor.StartX			= 0;
			imageDescriptor.StartY			= 0;
			imageDescriptor.EndX			= 0;
			imageDescriptor.EndY			= 0;
			imageDescriptor.Palette			= IntPtr.Zero;
			imageDescriptor.Colors			= 0;
			// A value of 1 sets bit 0, which the restoring constructor reads as a grey image.
			imageDescriptor.ImageType		= 1;
			imageDescriptor.BitmapInfoHeader= IntPtr.Zero;
		}

		private unsafe void SetPalette()
		{
			// Assigning through the Palette property also sets Kind to Indexed.
			Palette = new Color[256];
			if(Palette == null)
				return;

			int i, half;
			
			switch(paletteKind)
			{
				case PaletteKind.Default:
				case PaletteKind.StandardGrey:

					for(i=0; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb(i,i,i);
					break;
				// Index 0 becomes pure green and index 255 pure red, marking both ends of the
				// range, with grey between.
				case PaletteKind.Saturation:

					Palette[0] = Color.FromArgb(0,255,0);
					for(i=1; i<Palette.Length-1; i++)
						Palette[i] = Color.FromArgb(i,i,i);
					Palette[Palette.Length-1] = Color.FromArgb(255,0,0);

					break;
				case PaletteKind.Red:
					for(i=0; i<Palette.Length-1+1; i++)
						Palette[i] = Color.FromArgb(i,0,0);
					break;
				case PaletteKind.Blue:
					for(i=0; i<Palette.Length-1+1; i++)
						Palette[i] = Color.FromArgb(0,0,i);
					break;
				case PaletteKind.Green:
					for(i=0; i<Palette.Length-1+1; i++)
						Palette[i] = Color.FromArgb(0,i,0);
					break;
				case PaletteKind.RedWhite:

					// For the two-colour ramps the midpoint is (256 - 1) / 2 = 127. Indexes 0 to
					// 127 rise in one channel as 2i, reaching 254 at 127. Indexes 128 to 255 hold
					// that channel at 255 and raise the other two as 2(i - 128), so 128 is (255,
					// 0, 0) and 255 is (255, 254, 254) in RedWhite.
					for(i=0; i<(Palette.Length-1)/2+1; i++)
						Palette[i] = Color.FromArgb(i*2,0,0);
					for(i=(Palette.Length-1)/2+1; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb(255,(i-1-(Palette.Length-1)/2)*2,(i-1-(Palette.Length-1)/2)*2);
					break;
				case PaletteKind.BlueWhite:

					for(i=0; i<(Palette.Length-1)/2+1; i++)
						Palette[i] = Color.FromArgb(0,0,i*2);
					for(i=(Palette.Length-1)/2+1; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb((i-1-(Palette.Length-1)/2)*2,(i-1-(Palette.Length-1)/2)*2,255);
					break;
				case PaletteKind.GreenWhite:

					for(i=0; i<(Palette.Length-1)/2+1; i++)
						Palette[i] = Color.FromArgb(0,i*2,0);
					for(i=(Palette.Length-1)/2+1; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb((i-1-(Palette.Length-1)/2)*2,255,(i-1-(Palette.Length-1)/2)*2);
					break;
				case PaletteKind.Yellow:
					for(i=0; i<Palette.Length-1+1; i++)
						Palette[i] = Color.FromArgb(i,i,0);
					break;
				case PaletteKind.Orange:
					// The lower half runs from black through (254, 127, 0) at index 127. The upper
					// half keeps red at 255 with green equal to the index, ending at (255, 255,
					// 254).
					half = Palette.Length/2;
					for(i=0; i<half; i++)
						Palette[i] = Color.FromArgb((int)(i*2),(int)(i),0);
					for(i=half; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb(255, (int)(i),(i-half)*2);
					break;
				case PaletteKind.RGB:
					// Three-colour ramps cross over at 128. Here red falls and green rises until
					// (1, 254, 0) at 127, then green falls and blue rises from (0, 255, 1) at 128
					// to (0, 1, 255) at 255. The ramps that follow permute these channels.
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(255-i*2, i*2, 0);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb(0, 255-(i-128)*2, (i-128)*2+1);
					break;
				case PaletteKind.BGR:
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(0, i*2, 255-i*2);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb((i-128)*2+1, 255-(i-128)*2, 0);
					break;
				case PaletteKind.BRG:
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(i*2, 0, 255-i*2);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb(255-(i-128)*2, (i-128)*2+1, 0);
					break;
				case PaletteKind.GBR:
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(0, 255-i*2, i*2);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb((i-128)*2+1, 0, 255-(i-128)*2);
					break;
				case PaletteKind.CMY:
					// The cyan, magenta and yellow ramps keep one channel at 255 in each half
					// while the other two cross. The 254 terms end the upper half at (255, 255, 0)
					// here.
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(i*2, 255-i*2, 255);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb(255, (i-128)*2+1, 254-(i-128)*2);
					break;
				case PaletteKind.YCM:
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(255-i*2, 255, i*2);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb((i-128)*2+1, 254-(i-128)*2, 255);
					break;
				case PaletteKind.MYC:
					for(i=0; i<128; i++)
						Palette[i] = Color.FromArgb(255, i*2, 255-i*2);
					for(i=128; i<256; i++)
						Palette[i] = Color.FromArgb(254-(i-128)*2, 255, (i-128)*2+1);
					break;
				default:
					// Any kind not listed falls back to the same grey ramp as StandardGrey.
					for(i=0; i<Palette.Length; i++)
						Palette[i] = Color.FromArgb(i,i,i);
					break;
			}
			return;
		}
		#endregion
	}
}
