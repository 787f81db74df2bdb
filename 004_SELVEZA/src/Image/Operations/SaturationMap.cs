/*
 * Keeps a one-bit-per-pixel mask of the pixels in an image with 16-bit samples that reach a
 * threshold. It can paint those pixels with a fixed value, test single pixels, and save or load
 * the mask as a length-prefixed binary file. Each mask row takes (width+7)/8 bytes, with pixel 0
 * in the top bit of the first byte: a 10-pixel row uses 2 bytes, and pixel 9 is bit 64 of byte 1.
 * CreateMap fills the mask and the IsSaturated flag, and the other operations act only when that
 * flag is set and the mask length fits the image given.
 */
namespace SELVEZA.Image.Operations
{
	using System;
	using System.Drawing;
	using System.IO;

	public class SaturationMap
	{
		private byte[] byteArray;
		private bool isSaturated;

		public SaturationMap()
		{
		}
    public byte[] Saturation
    {
      get
      {
        return byteArray;
      }
      set
      {
        byteArray = value;
      }
    }
    public bool IsSaturated
    {
      get
      {
        return isSaturated;
      }
    }
    public SaturationMap(IImage theImage, Int32 iThresh)
		{
			CreateMap(theImage, iThresh);
		}
		/// <summary>
		/// Rows are walked with a stride of BufferWidth/2 samples, which skips row padding in the
		/// image buffer, and each marked pixel is overwritten with pixelValue. Any image that is
		/// not 16-bit, or whose size does not fit the mask, is left untouched.
		/// </summary>
		public unsafe void ApplySaturation(IImage image, Int32 pixelValue)
		{
			UInt16 i,j;
			Byte* p;
			
			if (byteArray==null)
				return;
			if (isSaturated==false)
				return;
			if (image.BitsPerPixel!=16)
				return;

			Int32 iWidth = image.Width;
			Int32 iHeight = image.Height;

			Int32 saturationByteWidth = ( iWidth + 7) / 8;

			if (byteArray.Length != saturationByteWidth * iHeight)
				return;

			Int32 imagePixelWidth = (Int32)(image.Data.BufferWidth / 2);
			UInt16* p16 = (UInt16*)image.Data.Scan0.ToPointer();
 			fixed (Byte*p0 = byteArray)
 			{
 				p = p0;
 				for (j=(UInt16)(iHeight);j-->0;)
 				{
					for (i=0;i<iWidth;i++)
 					{
						if ((p[i>>3]&(128>>(i&7)))!=0)
							p16[i]=(UInt16)pixelValue;
 					}
 					p16+=imagePixelWidth;
 					p+=(UInt16)(saturationByteWidth);
 				}
 			}
		}
    /// <summary>
    /// Changes the table in place and returns it. With 65536 entries, correction is 256. Entries
    /// above blackLevel*65536 that map below 256 are raised to 256, and entries below the white
    /// index that map above 65023 are lowered to 65023.
    /// </summary>
    public static UInt16 [] ProcessMapForSaturation(UInt16 [] mapping, Double blackLevel, Double whiteLevel)
    {
      Int32 mapSize = mapping.Length;
      Int32 mapSizeMinusOne = mapSize-1;
      UInt16 correction = (UInt16)(mapSize/0x100);

      Int32 blackIndex = (Int32)(blackLevel*mapSize);
      Int32 whiteIndex = (Int32)(whiteLevel*mapSize);

      if (whiteIndex>mapSizeMinusOne)
        whiteIndex = mapSizeMinusOne;

      for (Int32 i=0;i<mapSize;i++)
      {
        if (i>blackIndex && mapping[i]<correction)
        {
          mapping[i] = correction;
        }
        else if (i<whiteIndex && mapping[i]>mapSizeMinusOne-(correction<<1))
        {
          mapping[i] = (UInt16)(mapSizeMinusOne-(correction<<1));
        }          
      }
      return mapping;
    }

    public Boolean CreateMap(IImage theImage, Int32 iThresh)
    {
      return CreateMap(theImage, iThresh, true);
    }
    public unsafe Boolean CreateMap(IImage theImage, Int32 iThresh, Boolean reset)
		{
			UInt16 i,j;
			Byte* p;
			Boolean bSaturated;

			// Only 9- to 16-bit images are scanned, because samples are read as 16-bit values;
			// others return false and leave the mask unchanged.
			if (theImage.BitsPerPixel<=8 || theImage.BitsPerPixel>16)
				return false;

			Int32 iWidth = theImage.Width;
			Int32 iHeight = theImage.Height;

			Int32 saturationByteWidth = ( iWidth + 7) / 8;

      // With reset false and an existing mask of this image's size, new hits are ORed into the old
      // bits and IsSaturated keeps its previous value.
      if (reset || byteArray == null || byteArray.Length != saturationByteWidth*iHeight)
      {
        this.isSaturated = false;

			  if (byteArray==null || byteArray.Length!=saturationByteWidth*iHeight)
				  byteArray = new Byte[saturationByteWidth*iHeight];
			
				Array.Clear(byteArray, 0, byteArray.Length);
      }

			Int32 imagePixelWidth = (Int32)(theImage.Data.BufferWidth / 2);
			bSaturated = false;
			UInt16* p16 = (UInt16*)theImage.Data.Scan0.ToPointer();
 			fixed (Byte*p0 = byteArray)
 			{
 				p = p0;
 				for (j=(UInt16)(iHeight);j-->0;)
 				{
					for (i=0;i<iWidth;i++)
 					{
 						// The threshold is inclusive: with iThresh 4095, a sample of 4095 is
 						// marked.
 						if (p16[i]>=iThresh)
 						{
 							p[i>>3]|=(Byte)(128>>(i&7));
 							bSaturated = true;
 						}
 					}
 					p16+=imagePixelWidth;
 					p+=(UInt16)(saturationByteWidth);
 				}
 				if (bSaturated)
 				{
 					this.isSaturated = true;
 				}
 			}
			// Reports only this call's hits, which can differ from IsSaturated when earlier bits
			// were kept.
			return bSaturated;
		}

		public Boolean IsPixelSaturated(IImage image, Int32 xPos, Int32 yPos)
		{
      if ( this.isSaturated == false )
				return false;

			Int32 widthInPixels = image.Width;
			Int32 heightInPixels = image.Height;

			Int32 widthInBytes = ( widthInPixels + 7) / 8;

			if ( this.byteArray.Length != widthInBytes*heightInPixels )
				return false;

			if ( xPos >= widthInPixels || yPos >= heightInPixels)
				return false;

			// Row y starts at byte widthInBytes*y; for x 13 the bit is in byte 1 of that row, with
			// mask 128>>5 = 4.
			return !((this.byteArray[widthInBytes*yPos+xPos/8]&(128>>(xPos&7)))==0);
		}

    /// <summary>
    /// Expects a 4-byte length followed by that many mask bytes, as Save writes them. A zero
    /// length, or one above the fixed limit, returns true without touching the current mask. A
    /// short read clears the mask and returns false. A full read sets IsSaturated even if every bit
    /// is zero.
    /// </summary>
    public bool Load(string fullPath)
    {
      //Double check the existence of the saturation file
      if ( File.Exists(fullPath) == false )
        return false;

      //Open and read the binary file
      FileStream fs = File.Open(fullPath,FileMode.Open);
      // Closing the reader also closes the file stream.
      BinaryReader br = new BinaryReader(fs);
      Int32 arraySize = br.ReadInt32();

      //Make sure the size is reasonable or return true
      if ( arraySize == 0 )
      {
        br.Close();
        return true;
      }
      else if ( arraySize > 28125000 )
      {
        br.Close();
        return true;
      }

      //Create an array and read it
      this.byteArray = new Byte[arraySize];
      Int32 result = br.Read(this.byteArray, 0, arraySize);
      br.Close();

      if ( result != arraySize )
      {
        this.byteArray = null;
        this.isSaturated = false;
        return false;
      }

      this.isSaturated = true;
      return true;
    }

    public bool Save(string fullPath)
    {
      // Nothing to do if the array does not exist.
      if ( this.byteArray == null )
        return false;

     // FileMode.Create replaces any existing file. The length is written as a 4-byte unsigned
     // value, and Load reads it back as a signed Int32.
     FileStream fs = File.Open(fullPath,FileMode.Create);
      BinaryWriter bw = new BinaryWriter(fs);
      try
      {
        bw.Write((UInt32)byteArray.Length);
        bw.Write(byteArray);
      }
      finally
      {
        bw.Close();
      }

      return true;
    }
	}
}
