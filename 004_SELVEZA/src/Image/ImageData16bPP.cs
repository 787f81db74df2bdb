/*
 * Stores a 16-bit grayscale image in an unmanaged buffer whose rows are kept bottom-up, reading
 * and writing single pixels as unsigned 16-bit samples and scanning the buffer for its largest
 * sample. The red, green and blue accessors all throw, so pixel access goes through GetData and
 * SetData. CopyRectToBuffer packs its arguments into a CopyParameter, then either copies samples
 * into an 8, 16 or 24 bit destination or first passes each one through a lookup table built from
 * the red mapping. Clone copies the raw buffer and header state into a new instance of the same
 * size.
 */
using System;
using System.Drawing;
using SELVEZA.SharedLibrary.General.WindowsAPIs;

namespace SELVEZA.Image
{
  internal class ImageData16bPP : ImageData
  {
    public ImageData16bPP(int iWidth, int iHeight)
      : base(iWidth, iHeight, 16)
    {
      // The base constructor runs first, then the grayscale kind, 16 bits per pixel and size are
      // set on imageInfo, and the iterator is created last.
      imageInfo.ColorOrder = ColorOrderKind.GrayScale;
      imageInfo.Kind = ImageKind.GrayScale;
      imageDescriptor.ImageType = 1;
      imageDescriptor.Colors = 0;
      imageInfo.SetBitsPerPixel(16);
      imageInfo.Width = iWidth;
      imageInfo.Height = iHeight;
      dataIterator = new ImageDataIterator(this);
    }

    #region IImageData members

    public ImageInfo GetImageInfo()
    {
      return imageInfo;
    }

    public override int GetRedData(int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }

    public override int GetGreenData(int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }

    public override int GetBlueData(int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }


    public override int GetData(int iRow, int iCol)
    {
      //Calculate row offset
      int iHeight = imageInfo.Height;

      // Any out-of-range coordinate, including a negative one, returns 0 instead of throwing.
      if (iRow >= iHeight || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
        return 0;

      unsafe
      {
        // Row iRow sits at byte offset (Height - iRow - 1) * BufferWidth, so with Height 100 row 0
        // is at 99 * BufferWidth. iCol is then added to a 16-bit pointer, which moves 2 bytes per
        // column.
        return (int)*((UInt16*)((Int16*)((byte*)bufferPointer.ToPointer() + ((iHeight - iRow - 1) * BufferWidth)) + iCol));
      }
    }

    public override void SetData(int iVal, int iRow, int iCol)
    {
      //Calculate row offset
      int iHeight = imageInfo.Height;

      // Out-of-range writes do nothing and leave DataChanged unchanged.
      if (iRow >= iHeight || iCol >= imageInfo.Width || iRow < 0 || iCol < 0)
        return;

      // The same bottom-up offset as GetData is used. The cast keeps only the low 16 bits, so
      // 70000 is stored as 4464.
      unsafe
      {
        *((UInt16*)((Int16*)((byte*)bufferPointer.ToPointer() + ((iHeight - iRow - 1) * BufferWidth)) + iCol)) = (UInt16)iVal;
        // DataChanged is set only after a write has landed in the buffer.
        DataChanged = true;
      }
    }

    public override void SetRedData(int iVal, int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }

    public override void SetGreenData(int iVal, int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }

    public override void SetBlueData(int iVal, int iRow, int iCol)
    {
      throw new Exception("This operation is not implemented");
    }

    public override uint GetMaximumIntensity()
    {
      uint iMax = 0;
      uint dVal = 0;
      // With no buffer allocated the maximum is reported as 0.
      if (bufferPointer == IntPtr.Zero)
        return 0;

      unsafe
      {
        UInt16* dataPtr;
        // Rows are walked in memory order, which doesn't affect a maximum. Samples are read
        // unsigned, so the result lies in 0..65535.
        for (int row = 0; row < Height; row++)
        {
          dataPtr = (UInt16*)((Int16*)((byte*)bufferPointer.ToPointer() + row * BufferWidth));
          for (int col = 0; col < Width; col++, dataPtr++)
          {
            dVal = *dataPtr;
            iMax = (dVal > iMax) ? dVal : iMax;
          }
        }
      }
      return iMax;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Bytes per source sample, passed to InitParameters as the word size.
    /// </summary>
    const int POINTER_WORDSIZE = 2;

    unsafe private void CopyPixels(ImageData.CopyParameter parameters)
    {
      int x0 = parameters.srcRect.Left;
      int y0 = parameters.srcRect.Top;

      int iWidth = parameters.srcRect.Width;
      int iHeight = parameters.srcRect.Height;

      int destRowIncrement = parameters.rowIncrement;
      int srcRowIncrement = parameters.srcScanLineWidth;

      int bitsPerDestPixel = parameters.destBytesPerPixel * 8;

      // srcRow steps back by srcScanLineWidth after each row, following the bottom-up storage,
      // while destRow steps forward by rowIncrement.
      byte* srcRow = (byte*)parameters.srcStart.ToPointer();
      byte* destRow = (byte*)parameters.destStart.ToPointer();

      //Normal copy process
      for (int row = 0; row < iHeight; destRow += destRowIncrement, srcRow -= srcRowIncrement, row++)
      {
        UInt16* srcDataPtr = (UInt16*)srcRow;
        byte* destDataPtr = destRow;
        UInt16* destDataUPtr16 = (UInt16*)destRow;  //we may use UInt16 pointer to write when we need 8 bit and 16 bit images

        switch (bitsPerDestPixel)
        {
          // 8-bit output keeps the high byte of each sample, so 0xABCD becomes 0xAB.
          case 8:
            for (int col = 0; col < iWidth; col++)
            {
              *destDataPtr++ = (byte)(*srcDataPtr++ >> 8);
            }
            break;
          case 16:
            for (int col = 0; col < iWidth; col++)
            {
              *destDataUPtr16++ = *srcDataPtr++;
            }
            break;
          // The same high byte is written three times, giving equal channels, and the source
          // pointer advances only on the third write.
          case 24:
            for (int col = 0; col < iWidth; col++)
            {
              *destDataPtr++ = (byte)(*srcDataPtr >> 8);
              *destDataPtr++ = (byte)(*srcDataPtr >> 8);
              *destDataPtr++ = (byte)(*srcDataPtr++ >> 8);
            }
            break;

        }
      }
    }

    unsafe private void MapPixels(ImageData.CopyParameter parameters, UInt16[] rMapping, UInt16[] gMapping, UInt16[] bMapping)
    {
      int x0 = parameters.srcRect.Left;
      int y0 = parameters.srcRect.Top;

      int iWidth = parameters.srcRect.Width;
      int iHeight = parameters.srcRect.Height;

      int destRowIncrement = parameters.rowIncrement;
      int srcRowIncrement = parameters.srcScanLineWidth;

      ushort maxGray = MaxValue;

      byte* srcRow = (byte*)parameters.srcStart.ToPointer();
      byte* destRow = (byte*)parameters.destStart.ToPointer();

      // The table covers every 16-bit sample value. Entries up to MaxValue come from rMapping, so
      // rMapping needs at least MaxValue + 1 entries, and higher entries repeat
      // rMapping[MaxValue]. With MaxValue 4095, entries 4096..65535 all equal rMapping[4095].
      UInt16[] tempMap = new UInt16[0x10000];


      for (int count = 0; count < 0x10000; count++)
      {
        if (count <= maxGray)
          tempMap[count] = rMapping[count];
        else
          tempMap[count] = rMapping[(int)maxGray];
      }

      // Pinning tempMap keeps mapPtr valid while the rows are walked.
      fixed (UInt16* mapPtr = tempMap)
      {
        //Normal copy process followed by mapping process
        for (int row = 0; row < iHeight; destRow += destRowIncrement, srcRow -= srcRowIncrement, row++)
        {
          UInt16* srcDataPtr16 = (UInt16*)srcRow;
          byte* destDataPtr8 = destRow;
          UInt16* destDataPtr16 = (UInt16*)destRow;
          switch (parameters.destBytesPerPixel * 8)
          {
            case 8:
              // The shift is log2 of (MaxValue + 1) / 256 using integer division. With MaxValue
              // 4095 this is log2(16) = 4, which turns a 12-bit mapped value into 8 bits.
              UInt16 shift8 = (UInt16)Math.Log((maxGray + 1) / 256, 2);

              for (int col = 0; col < iWidth; col++)
              {
                *destDataPtr8++ = (byte)(mapPtr[*srcDataPtr16++] >> shift8);
              }
              break;
            case 16:
              UInt16 shift16 = (UInt16)Math.Log((maxGray + 1) / 65536, 2);

              for (int col = 0; col < iWidth; col++)
              {
                *destDataPtr16++ = (UInt16)(mapPtr[*srcDataPtr16++] >> shift16);
              }
              break;
            case 24:
              // The 24-bit case scales like the 8-bit case and writes the result to all three
              // channels.
              UInt16 shift24 = (UInt16)Math.Log((maxGray + 1) / 256, 2);

              for (int col = 0; col < iWidth; col++)
              {
                byte newPixel = (byte)(mapPtr[*srcDataPtr16++] >> shift24);
                *destDataPtr8++ = newPixel;
                *destDataPtr8++ = newPixel;
                *destDataPtr8++ = newPixel;
              }
              break;
          }
        }
      }
    }
    #endregion

    #region ICloneable members
    public override object Clone()
    {
      // An image without a buffer clones to null.
      if (Scan0 == IntPtr.Zero)
        return null;
      ImageData newData = new ImageData16bPP(Width, Height);

      newData.MaxValue = MaxValue;
      // The new instance is built with the same width and height, and BufferSize raw bytes are
      // copied into its buffer.
      WindowsInvoke.memcpy(newData.Scan0, Scan0, BufferSize);
      newData.PaletteType = PaletteType;
      ((ImageData16bPP)newData).imageInfo = new ImageInfo(imageInfo);
      ((ImageData16bPP)newData).bufferExists = bufferExists;
      ((ImageData16bPP)newData).bitmapInfoHeader = bitmapInfoHeader;
      // The change flags are carried over, so the clone reports the same state as the source.
      newData.DataChanged = dataChanged;
      newData.Modified = isModified;

      return newData;
    }
    #endregion
    public override void CopyRectToBuffer(Rectangle srcRect, IntPtr ptrBuffer, Rectangle destRect, System.Drawing.Size sizeDest, ImageKind bufferKind, int iBufferBitsPerPixel, int iBufferStride, UInt16[] rMapping, UInt16[] gMapping, UInt16[] bMapping)
    {
      // Depths below 8 are raised to 8, so at least one destination byte per pixel is passed to
      // InitParameters.
      if (iBufferBitsPerPixel < 8)
        iBufferBitsPerPixel = 8;

      CopyParameter parameters = new CopyParameter();
      parameters.InitParameters(Kind, srcRect, bufferPointer, new System.Drawing.Size(Width, Height), (int)BufferWidth, POINTER_WORDSIZE, bufferKind, destRect, ptrBuffer, sizeDest, iBufferStride, (iBufferBitsPerPixel / 8));
      // A non-null rMapping selects the lookup path, and a null one selects the plain copy.
      if (rMapping != null)
        MapPixels(parameters, rMapping, gMapping, bMapping);
      else
        CopyPixels(parameters);
    }
  }
}
