using System;
using System.Drawing;
using SELVEZA.SharedLibrary.General.WindowsAPIs;

namespace SELVEZA.Image
{
  // Concrete class implementing an ImageData object for the 
  // 24 bit per pixel color data 
	internal class ImageData24bPP:ImageData
	{
    #region Constructor

    public ImageData24bPP (int iWidth, int iHeight) : base (iWidth, iHeight, 24)
		{
      // The BGR order matches the byte offsets the iterator and the copy loops assume, with blue
      // first.
      imageInfo.ColorOrder = ColorOrderKind.BGR;
      imageInfo.Kind       = ImageKind.RGB;
      imageDescriptor.ImageType = 1;
      imageDescriptor.Colors    = 0;
      imageInfo.SetBitsPerPixel (24);
      imageInfo.Width  = iWidth;
      imageInfo.Height = iHeight;

      // The iterator is created last, after imageInfo has been filled in.
      dataIterator = new ImageDataIterator (this);
    }
		#endregion
		
		#region Implementation of Abstract Methods

    /// <summary>
    /// Copies a block specified by srcRect to the buffer passed in ptrBuffer.
    /// The copy also resizes the image if destination size is different from source size.
    /// The color depth can also be converted while copying.
		/// </summary>
		/// <param name="srcRect">
		/// Specifies the source rectangle of the iamge. 
		/// </param>
    /// <param name="ptrBuffer">The output buffer</param>
    /// <param name="destRect">The destination rectangle</param>
    /// <param name="sizeDest">The destination size</param>
    /// <param name="bufferKind">Whether the buffer is a SINGLE/RGB image</param>
    /// <param name="iBufferBitsPerPixel">Bits per pixel in the buffer</param>
		/// <param name="rMapping">If not null, used to map the red index color channel</param>
		/// <param name="gMapping">If not null, used to map the green index color channel</param>
		/// <param name="bMapping">If not null, used to map the blue index color channel</param>
    public override void CopyRectToBuffer(Rectangle srcRect, IntPtr ptrBuffer, Rectangle destRect, 
      Size sizeDest, ImageKind bufferKind, int iBufferBitsPerPixel, int iBufferStride, 
			ushort[] rMapping, ushort[] gMapping, ushort[] bMapping)
    {
			// Depths below 8 are raised to 8 so the bytes-per-pixel value passed on is at least 1.
			// For example, 1 becomes 8, which is 1 byte.
			if (iBufferBitsPerPixel < 8)
			{
				iBufferBitsPerPixel = 8;
			}

      ImageData.CopyParameter copyParams = new CopyParameter ();
      
			// The source pixel size is 3 bytes for 24-bit BGR data.
			copyParams.InitParameters (Kind, srcRect, bufferPointer, new Size(Width, Height), 
				(int) BufferWidth, 3, bufferKind, destRect, ptrBuffer, sizeDest, iBufferStride, iBufferBitsPerPixel / 8);
			// The lookup path is used only when all three tables are present. If any one is null,
			// a plain copy is done.
			if (rMapping != null && gMapping != null && bMapping != null)
			{
				MapPixels (copyParams, rMapping, gMapping, bMapping);
			}
			else
			{
				CopyPixels (copyParams);
			}
    }


    /// <summary>
    /// Set a blue data point
    /// </summary>
		public override unsafe void SetBlueData (Int32 val, int iRow, int iCol)
		{
			int h = imageInfo.Height;
			// Out-of-range writes are dropped, as in the getters, and the byte cast keeps only the
			// low 8 bits: 300 is stored as 44.
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
      byte * blue = (byte *) dataIterator.BlueDataRef (iRow, iCol).ToPointer ();
      *blue = (byte) (val);
      DataChanged = true;
		}

		/// <summary>
		/// Set a green data point
		/// </summary>
		public override unsafe void SetGreenData (Int32 val, int iRow, int iCol)
		{
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
      byte * green = (byte *) dataIterator.GreenDataRef (iRow, iCol).ToPointer ();
      *green = (byte) (val);
      DataChanged = true;
		}

		/// <summary>
		/// Set a red data point
		/// </summary>
		public override unsafe void SetRedData (Int32 val, int iRow, int iCol)
		{
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
      byte * red = (byte *) dataIterator.RedDataRef (iRow, iCol).ToPointer ();
      *red = (byte) (val);
      DataChanged = true;
		}

    /// <summary>
    /// Since this is an RGB image, this operation is NOT SUPPORTED by this object.
    /// Use the SetRedData, SetGreenData, SetBlueData  Methods
    /// </summary>
    public override void SetData (int val, int iRow, int iCol)
    {
      throw new System.Exception ("This operation is not implemented");
    }
		/// <summary>
		/// Returns green data
		/// </summary>
    public override unsafe int GetGreenData(int iRow, int iCol)
		{
			int h = imageInfo.Height;
			// Out-of-range coordinates return 0 instead of reading outside the buffer.
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return 0;
			}
			return *(byte *) dataIterator.GreenDataRef(iRow, iCol).ToPointer();
		}

    public override unsafe int GetRedData(int iRow, int iCol)
    {
      int h = imageInfo.Height;
      if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
      {
        return 0;
      }
      return *(byte *) dataIterator.RedDataRef(iRow, iCol).ToPointer();
    }

		public override unsafe int GetBlueData(int iRow, int iCol)
		{
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return 0;
			}
			return *(byte *) dataIterator.BlueDataRef(iRow, iCol).ToPointer();
		}

		//We'll take the simple average
		public override int GetData(int iRow, int iCol)
		{
			// Integer division truncates: 1 + 1 + 2 gives 4 / 3 = 1.
			return (GetRedData(iRow, iCol) + GetGreenData(iRow, iCol) + GetBlueData(iRow, iCol)) / 3;
		}
		
		/// <summary>
		/// This operation is NOT SUPPORTED by this ImageData.
		/// </summary>
		public override uint GetMaximumIntensity()
		{
      throw new System.Exception ("This operation is not implemented");
		}

    /// <summary>
    /// Decent implmentation of clone for the 24 bit per pixel image data
    /// </summary>
    public override Object Clone()
    {
      // An image without a buffer clones to null, so callers must check the result.
      if (Scan0 == IntPtr.Zero)
      {
        return null;
      }
      ImageData newImage = new ImageData24bPP (this.Width, this.Height);
      // The whole BufferSize is copied, including any padding at the end of each row.
      WindowsInvoke.memcpy (newImage.Scan0, Scan0, BufferSize);

      // imageInfo is replaced with a new copy so that the clone does not share it with this image.
      newImage.PaletteType      = this.PaletteType;
      ((ImageData24bPP) newImage).imageInfo = new ImageInfo (this.imageInfo);
      ((ImageData24bPP) newImage).bufferExists = this.bufferExists;
      ((ImageData24bPP) newImage).bitmapInfoHeader = this.bitmapInfoHeader;

      // The change flags are copied so the clone reports the same state as the source.
      newImage.DataChanged = this.dataChanged;
      newImage.Modified    = this.isModified;
      return newImage;
    }
		#endregion
		
		#region Properties

		/// <summary>
    /// Color palette. Image has no meaning to this member.
		/// </summary>
		public override System.Drawing.Color[] Palette
		{
			get { return colorPalette; }
			set { colorPalette = value;}
		}
		#endregion

    #region Helper Methods

    /// <summary>
    /// Copies the data from a buffer to the destination buffer, converting
    /// the color depth as needed
    /// </summary>
    /// <param name="parameters"></param>
    private unsafe void CopyPixels (CopyParameter parameters)
    {
      byte * outputPtr    = null;
      byte * inputPtr     = null;
      byte * destRowStart = null;
      byte * destColPtr   = null;
      byte * srcRowStart  = null;

      int srcWidth = parameters.srcRect.Width;
      int srcHeight = parameters.srcRect.Height;
      int colIncrement = parameters.colIncrement;
      int rowIncrement = parameters.rowIncrement;
      int temp1 = parameters.srcScanLineWidth;

      int destBitsPerPixel = parameters.destBytesPerPixel * 8;

      srcRowStart = (byte*) parameters.srcStart.ToPointer ();
      destRowStart = (byte *) parameters.destStart.ToPointer ();
      
      for (int i = 0; i < srcHeight; i++)
      {
        inputPtr   = srcRowStart;
        destColPtr = destRowStart;
        for (int j = 0; j < srcWidth; j++, destColPtr += colIncrement)
        {
          outputPtr = destColPtr;
          // The ushort view and outputPtr are reset from destColPtr for every pixel. Their
          // increments inside the switch never carry over, and the next pixel starts at destColPtr
          // + colIncrement.
          ushort * temp = (ushort *) outputPtr;
          // Depths other than 8, 16, 24 and 48 match no case, and nothing is written for that
          // pixel.
          switch (destBitsPerPixel)
          {
            // The weights apply to blue, green and red in that order because the buffer is BGR.
            // Pure green (0,255,0) gives 0.59 * 255 = 150.45, stored as 150.
            case 8:
              *outputPtr++ = (byte) (0.11 * inputPtr[0] + 0.59 * inputPtr[1] + 0.3 * inputPtr[2]);
              inputPtr += 3;
              break;
            case 16:
              *temp++ = (ushort) ((ushort) (0.11 * inputPtr[0] + 0.59 * inputPtr[1] + 0.3 * inputPtr[2]) << 8);
              inputPtr += 3;
              break;
            case 24:
              *outputPtr++ = *inputPtr++;
              *outputPtr++ = *inputPtr++;
              *outputPtr++ = *inputPtr++;
              break;
            case 48:
              *temp++ = (ushort) (*inputPtr++ << 8);
              *temp++ = (ushort) (*inputPtr++ << 8);
              *temp++ = (ushort) (*inputPtr++ << 8);
              break;
          }
        }
        destRowStart += rowIncrement;
        // The source moves back one scan line per row, matching the bottom-up row order, while the
        // destination moves forward by rowIncrement.
        srcRowStart -= temp1;
      }
    }

    /// <summary>
    /// Maps the 8 bit input data to the 8, 16, 24 and 48 bit output
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="rMapping">
    /// array used to set Red Mapping
    /// </param>
    /// <param name="gMapping">
    /// array used to set Green Mapping
    /// </param>
    /// <param name="bMapping">
    /// array used to set Blue Mapping
    /// </param>
    private unsafe void MapPixels (CopyParameter parameters, 
      ushort [] rMapping, ushort [] gMapping, ushort [] bMapping)
    {
      byte * outputPtr    = null;
      byte * inputPtr     = null;
      byte * destRowStart = null;
      byte * destColPtr   = null;
      byte * srcRowStart  = null;

      int srcWidth = parameters.srcRect.Width;
      int srcHeight = parameters.srcRect.Height;
      int rowIncrement = parameters.rowIncrement;
      int colIncrement = parameters.colIncrement;
      int temp1 = parameters.srcScanLineWidth;
      int maxValue = MaxValue;

      int destBitsPerPixel = parameters.destBytesPerPixel * 8;

      srcRowStart = (byte *) parameters.srcStart.ToPointer ();
      destRowStart = (byte *) parameters.destStart.ToPointer ();

      for (int i = 0; i < srcHeight; i++, destRowStart += rowIncrement, 
        srcRowStart -= temp1)
      {
        inputPtr   = srcRowStart;
        destColPtr = destRowStart;
        for (int j = 0; j < srcWidth; j++, destColPtr += colIncrement)
        {
          outputPtr = destColPtr;
          ushort * temp = (ushort *) outputPtr;
          switch (destBitsPerPixel)
          {
            case 8:
              *outputPtr++ = (byte) (((0.11 * bMapping[inputPtr[0]] + 0.59 *
                gMapping[inputPtr[1]] + 0.3 * rMapping[inputPtr[2]]) *
                255) / maxValue + .5); // Round it
              inputPtr += 3;
              break;

            case 16:
              *temp++ = (ushort) ((0.11 * (bMapping[inputPtr[0]] * 65535 / maxValue)) +
                (0.59 * (gMapping[inputPtr[1]] * 65535 / maxValue)) +
                (0.3 * (rMapping[inputPtr[2]] * 65535 / maxValue)));
              inputPtr += 3;
              break;

            case 24:
              *outputPtr++ = (byte) bMapping[*inputPtr++];
              *outputPtr++ = (byte) gMapping[*inputPtr++];
              *outputPtr++ = (byte) rMapping[*inputPtr++];
              break;

            case 48:
              //Be careful if pointer is cast as byte before we want an ushort 
              *temp++ = (ushort) (bMapping[*inputPtr++] * 65535 / maxValue);
              *temp++ = (ushort) (gMapping[*inputPtr++] * 65535 / maxValue);
              *temp++ = (ushort) (rMapping[*inputPtr++] * 65535 / maxValue);
              break;

          }
        }
      }
    }
    #endregion
  }

  // Concrete class implementing an ImageData object for
  // the 48 bit per pixel color data 
  internal unsafe class ImageData48bPP:ImageData
  {
    #region Helper Methods

    /// <summary>
    /// Map the 16 bit input data to the 8, 16, 24 and 48 bit output
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="rMapping">
    /// an array for the Red Mapping indices
    /// </param>
    /// <param name="gMapping">
    /// an array for the Green Mapping indices
    /// </param>
    /// <param name="bMapping">
    /// an array for the Blue Mapping indices
    /// </param>
    private unsafe void MapPixels (CopyParameter parameters, 
      ushort[] rMapping, ushort[] gMapping, ushort[] bMapping)
    {
      byte * outputPtr = null;

      byte * destRowStart = null;
      byte * srcRowStart  = null;

      int srcWidth      = parameters.srcRect.Width;
      int srcHeight     = parameters.srcRect.Height;
      int rowIncrement  = parameters.rowIncrement;
      int temp1         = parameters.srcScanLineWidth;
      int maxValue      = MaxValue;

      srcRowStart   = (byte *) parameters.srcStart.ToPointer ();
      destRowStart  = (byte *) parameters.destStart.ToPointer ();

      ushort [] tempRedMap    = null;
      ushort [] tempBlueMap   = null;
      ushort [] tempGreenMap  = null;

      // The tables are built only when all three mappings are given. Otherwise they stay null, and
      // the null pointers from the fixed statement below pick the unmapped loops.
      if (rMapping != null && gMapping != null && bMapping != null)
      {
        // Each table has 0x10000 entries so that any 16-bit sample can index it directly without a
        // range check in the pixel loops.
        tempRedMap      = new ushort[0x10000];
        tempBlueMap     = new ushort[0x10000];
        tempGreenMap    = new ushort[0x10000];

        for (int i = 0; i < 0x10000; i++)
        {
          if (i <= maxValue)
          {
            // storing the values
            tempRedMap[i] = rMapping[i];
            tempGreenMap[i] = gMapping[i];
            tempBlueMap[i] = bMapping[i];
          }
          else
          {
            // Samples above maxValue reuse the entry at maxValue. With maxValue 4095, a sample of
            // 5000 maps like 4095. The caller's arrays need at least maxValue + 1 entries.
            tempRedMap[i] = rMapping[maxValue];
            tempGreenMap[i] = gMapping[maxValue];
            tempBlueMap[i] = bMapping[maxValue];
          }
        }
      }

      fixed (ushort * tempRedPtr = tempRedMap, 
        tempGreenPtr = tempGreenMap, tempBluePtr = tempBlueMap)
      {
        // The source pointer moves down by srcScanLineWidth each row, so the source is walked from
        // higher to lower addresses. This matches the bottom-up row order used by the getters.
        for (int i = 0; i < srcHeight; i++, destRowStart += rowIncrement, 
          srcRowStart -= temp1)
        {
          ushort * inputPtr = (ushort *) srcRowStart;
          outputPtr = destRowStart;
          ushort * temp = (ushort *) outputPtr;
          switch (parameters.destBytesPerPixel * 8)
          {
            case 8:
              // This is the shift that brings maxValue down to 8 bits. Integer division comes
              // first: maxValue 65535 gives log2(256) = 8, and maxValue 4095 gives log2(16) = 4.
              ushort temp0 = (ushort) Math.Log ((maxValue + 1)
                / 256, 2);

              if (tempRedPtr != null)
              {
                // Pixels within a row are written contiguously. colIncrement is not used here,
                // unlike the 24-bit copy.
                for (int j = 0; j < srcWidth; j++)
                {
                  *outputPtr++ = (byte) (((tempBluePtr[*inputPtr++] + 
                    tempGreenPtr[*inputPtr++] + tempRedPtr[*inputPtr++]) / 3) >> temp0);
                }
              }
              else
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *outputPtr++ = (byte) (((*inputPtr++ + *inputPtr++ +
                    *inputPtr++) / 3) >> temp0);
                }
              }

              break;

            case 16:
              // For maxValue 65535 this is log2(1) = 0, so samples pass through unshifted.
              ushort temp2 = (ushort) Math.Log ((maxValue + 1)
                / 65536, 2);

              if (tempRedPtr != null)
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *temp++ = (ushort) (((tempBluePtr[*inputPtr++] +
                    tempGreenPtr[*inputPtr++] + tempRedPtr[*inputPtr++]) / 3) >> temp2);
                }
              }
              else
              {
                // We don't have any color mapping
                for (int j = 0; j < srcWidth; j++)
                {
                  *temp++ = (ushort) (((*inputPtr++ + *inputPtr++ +
                    *inputPtr++) / 3) >> temp2);
                }
              }

              break;

            case 24:
              ushort temp3 = (ushort) Math.Log ((maxValue + 1) / 256, 2);
              if (tempRedPtr != null)
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *outputPtr++ = (byte) (tempBluePtr[*inputPtr++] >> temp3);
                  *outputPtr++ = (byte) (tempGreenPtr[*inputPtr++] >> temp3);
                  *outputPtr++ = (byte) (tempRedPtr[*inputPtr++] >> temp3);
                }
              }
              else
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *outputPtr++ = (byte) (*inputPtr++ >> temp3);
                  *outputPtr++ = (byte) (*inputPtr++ >> temp3);
                  *outputPtr++ = (byte) (*inputPtr++ >> temp3);
                }
              }
              break;

            case 48:
              ushort temp4 = (ushort) Math.Log ((maxValue + 1)
                / 65536, 2);
              if (tempRedPtr != null)
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *temp++ = (ushort) (tempBluePtr[*inputPtr++] >> temp4);
                  *temp++ = (ushort) (tempGreenPtr[*inputPtr++] >> temp4);
                  *temp++ = (ushort) (tempRedPtr[*inputPtr++] >> temp4);
                }
              }
              else
              {
                for (int j = 0; j < srcWidth; j++)
                {
                  *temp++ = (ushort) (*inputPtr++ >> temp4);
                  *temp++ = (ushort) (*inputPtr++ >> temp4);
                  *temp++ = (ushort) (*inputPtr++ >> temp4);
                }
              }
              break;
          }
        }
      }
    }
    #endregion

    #region Constructor

    public ImageData48bPP (int iWidth, int iHeight) : base (iWidth, iHeight, 48)
		{
      // The channel offsets 0, 2 and 4 used below rely on this BGR order.
      imageInfo.ColorOrder = ColorOrderKind.BGR;
      imageInfo.Kind      = ImageKind.RGB;
      imageDescriptor.ImageType = 1;
      imageDescriptor.Colors = 0;
      imageInfo.SetBitsPerPixel (48);
      imageInfo.Width  = iWidth;
      imageInfo.Height = iHeight;
      dataIterator = new ImageDataIterator (this);
		}
		#endregion

		#region Implementation of Abstract Methods
		
    /// <summary>
		/// Copies a block to the buffer, mapping the colors with rMapping, gMapping and bMapping
		/// </summary>
		public override void CopyRectToBuffer(Rectangle srcRect, IntPtr ptrBuffer, Rectangle destRect, 
			Size sizeDest, ImageKind bufferKind, int bitsPerPixel, int bufferStride, 
			ushort[] rMapping, ushort[] gMapping, ushort[] bMapping)
		{
			if (bitsPerPixel < 8)
			{
				bitsPerPixel = 8;
			}

			CopyParameter copyParams = new CopyParameter ();

      // The source pixel size is 6 bytes: three 16-bit channels.
      copyParams.InitParameters (this.Kind, srcRect, bufferPointer, 
        new System.Drawing.Size(Width, Height), (int) BufferWidth, 6,
        bufferKind, destRect, ptrBuffer, sizeDest, bufferStride, bitsPerPixel/8);
      
			// MapPixels handles null mappings itself, so no plain copy path is needed here.
			MapPixels (copyParams, rMapping, gMapping, bMapping);
		}
		
		/// <summary>
		/// Returns blue data
		/// </summary>
		public override unsafe int GetBlueData(int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			// Out-of-range coordinates return 0 instead of reading outside the buffer, so callers
			// cannot tell a black sample from a miss.
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return 0;
			}
			// Each 48-bit pixel is 6 bytes, stored as blue at offset 0, green at 2 and red at 4.
			// For example, with h = 100, row 0 reads scan line 99.
			return *(ushort *) ((byte *) bufferPointer.ToPointer() + 
                (h - iRow - 1) * BufferWidth + (iCol * 6));
		}

    /// <summary>
		/// Gets green data
		/// </summary>
    public override unsafe int GetGreenData(int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return 0;
			}
			return *(ushort *) ((byte *) bufferPointer.ToPointer() + 
                (h - iRow - 1) * BufferWidth + (iCol * 6) + 2);
		}

		/// <summary>
		/// Returns red data
		/// </summary>
		public override unsafe int GetRedData(int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return 0;
			}
			return *(ushort *) ((byte *) bufferPointer.ToPointer() + 
                (h - iRow - 1) * BufferWidth + (iCol * 6) + 4);
		}
		
		/// <summary>
    /// Returns data value, red, blue and green averaged
		/// </summary>
		public override int GetData (int iRow, int iCol)
		{
			//We'll take the simple average
			return (GetRedData(iRow, iCol)
				+GetGreenData(iRow, iCol)
				+GetBlueData(iRow, iCol))/3;
		}

		/// <summary>
		/// Blue Data
		/// </summary>
		public override unsafe void SetBlueData(Int32 iVal, int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			// Out-of-range writes are dropped silently and DataChanged stays untouched.
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
			*(ushort *) ((byte *) bufferPointer.ToPointer() + 
                (h - iRow - 1) * BufferWidth + (iCol * 6)) = (ushort) iVal;
      
      DataChanged = true;

		}
		/// <summary>
		/// Set value of the green data
		/// </summary>
		public override unsafe void SetGreenData (Int32 iVal, int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
			*(ushort *) ((byte *) bufferPointer.ToPointer() + 
                (h - iRow - 1) * BufferWidth + (iCol * 6) + 2) = (ushort) iVal;

      DataChanged = true;
		}

		/// <summary>
		/// Red
		/// </summary>
		public override unsafe void SetRedData (Int32 iVal, int iRow, int iCol)
		{
			//BITMAP is inverted, must calculate value using height - row - 1
			int h = imageInfo.Height;
			if (iRow >= h || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
			{
				return;
			}
      
			*(ushort *) ((byte *) bufferPointer.ToPointer() + 
        (h - iRow - 1) * BufferWidth + (iCol * 6) + 4) = (ushort) iVal;
      
      DataChanged = true;
		}
		/// <summary>
    /// Operation not supported
		/// </summary>
    public override void SetData (int iVal, int iRow, int iCol)
    {
      throw new System.Exception ("This operation is not implemented");
    }
    
    /// <summary>
    /// Not supported
    /// </summary>
    public override uint GetMaximumIntensity()
		{
      throw new System.Exception ("This operation is not implemented");
		}

		public override Object Clone()
		{
      if (Scan0 == IntPtr.Zero)
      {
        return null;
      }
      // Copies the data
      ImageData newImage = new ImageData48bPP (this.Width, this.Height);
      // The new image has the same size, so its buffer has the same BufferSize as this one.
      WindowsInvoke.memcpy (newImage.Scan0, this.Scan0, BufferSize);

      // Copies the properties
      newImage.PaletteType      = this.PaletteType;
      ((ImageData48bPP) newImage).imageInfo        = new ImageInfo (this.imageInfo);
      ((ImageData48bPP) newImage).bufferExists     = bufferExists;
      ((ImageData48bPP) newImage).bitmapInfoHeader = bitmapInfoHeader;

      newImage.DataChanged = this.dataChanged;
      newImage.Modified    = this.isModified;

      return newImage;
		}

		#endregion

    #region Properties
		
		/// <summary>
		/// Image has no meaning to this
		/// </summary>
		public override System.Drawing.Color[] Palette
		{
			get { return colorPalette; }
			set { colorPalette = value;}
		}
    #endregion
  }
}
