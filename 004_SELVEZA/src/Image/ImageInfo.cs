/*
 * Describes one image's format and identity: size, bits per pixel, colour order, kind, channel
 * count, maximum sample value, negative flag, per-channel acquire states and an ImageID. Setting
 * ColorOrder or Kind recomputes the channel count, and ColorOrder and SetBitsPerPixel recompute
 * the maximum value from the bits per channel. Because of this, set the colour order before the
 * bit depth. The copy constructor and NewImageCreated give each instance its own ImageID and
 * cloned acquire states.
 */
using System;
using SELVEZA.Image.Exceptions;
using System.Drawing;
using System.Windows;


namespace SELVEZA.Image
{
	////////////////////////////////////////////////////////////////////////////////
	// Class name	: ImageInfo
	// Description	: Container for image information. for now this will be passed
	//				: around with unmanaged data this way both unmanaged and managed
	//				: code shold have direct access to the container.
	////////////////////////////////////////////////////////////////////////////////
	public class ImageInfo
	{
		private const ColorOrderKind DefaultColorSpace = ColorOrderKind.GrayScale;
		public const int DefaultWidth = 1;
		public const int DefaultHeight = 1;
		public const int DefaultBitsPerPixel = 8;
		private ImageID imageID = null;
		private ColorOrderKind colorOrder;

		private int bitsPerPixel;
		private System.Drawing.Size imageSize;
		private UInt16 maxValue;
		private bool isNegative;
		private ImageKind imageKind = ImageKind.Unknown;

		/// <summary>
		/// The per-channel states are filled by the copy constructor and NewImageCreated only when
		/// Kind is RGB.
		/// </summary>
		private AcquireState acquireState = new AcquireState();
		private AcquireState acquireStateRed = new AcquireState();
		private AcquireState acquireStateGreen = new AcquireState();
		private AcquireState acquireStateBlue = new AcquireState();

		private bool redChannelExists = true;
		private bool greenChannelExists = true;
		private bool blueChannelExists = true;

		/// <summary>
		/// Gives the samples per pixel, 3 for RGB and otherwise 1, and divides bitsPerPixel to get
		/// the bits per channel.
		/// </summary>
		private int channels = 1;

		public ImageInfo()
		{
			imageID = new ImageID();
			DefaultInit();
		}

		public ImageInfo(int iWidth, int iHeight, int iBitsPerPixel, ColorOrderKind colorOrder)
		{
			channels = 1;
			ColorOrder = colorOrder;
			// ColorOrder must already be set so that channels is known. With RGB, 24 bits gives 8
			// per channel, but with grayscale 24 exceeds 16, is clamped to 16 and the constructor
			// throws.
			if(!SetBitsPerPixel(iBitsPerPixel))
			{
				throw new ImageException("Unsupported Bits per pixel", new ArgumentOutOfRangeException("iBitsPerPixel"));	
			}
			// The Width and Height setters reject zero or negative values with
			// ArgumentOutOfRangeException.
			Width = iWidth;
			Height = iHeight;
			imageID = new ImageID();
			isNegative = false;
		}

		public ImageInfo(ImageInfo imageInfo)
		{
			// The ImageID is cloned so that the copy's ID can change without affecting the source.
			imageID = (ImageID) imageInfo.imageID.Clone();
			imageKind = imageInfo.imageKind;
			colorOrder = imageInfo.colorOrder;
			channels = imageInfo.channels;
			bitsPerPixel = imageInfo.bitsPerPixel;
			imageSize = imageInfo.ImageSize;
			maxValue = imageInfo.maxValue;
			isNegative = imageInfo.isNegative;

			// Non-null acquire states are cloned by their setters. The per-channel states and
			// channel flags are copied only for RGB; other kinds keep the defaults.
			AcquireState = imageInfo.AcquireState;
			if(imageKind == ImageKind.RGB)
			{
				AcquireStateRed = imageInfo.acquireStateRed;
				AcquireStateGreen = imageInfo.acquireStateGreen;
				AcquireStateBlue = imageInfo.acquireStateBlue;
				redChannelExists = imageInfo.redChannelExists;
				greenChannelExists = imageInfo.greenChannelExists;
				blueChannelExists = imageInfo.blueChannelExists;
			}
		}
		public void NewImageCreated(AcquireState state)
		{
			// Each new image gets a fresh default ImageID stamped with the current time.
			imageID = new ImageID();
			AcquireState = state;
			if(imageKind == ImageKind.RGB)
			{
				AcquireStateRed = state;
				AcquireStateGreen = state;
				AcquireStateBlue = state;
			}
			// The negative flag follows the state's NegativeDisplay.
			isNegative = state.NegativeDisplay;
		}

		public void NewImageCreated(AcquireState stateRed, AcquireState stateGreen, AcquireState stateBlue)
		{
			imageID = new ImageID();
			// The overall AcquireState takes the first non-null of red, green and blue. If all
			// three are null it keeps its previous value, and null channel states are likewise
			// ignored by their setters.
			if(stateRed != null)
			{
				AcquireState = stateRed;
			}
			else if(stateGreen != null)
			{
				AcquireState = stateGreen;
			}
			else if(stateBlue != null)
			{
				AcquireState = stateBlue;
			}
			if(imageKind == ImageKind.RGB)
			{
				AcquireStateRed = stateRed;
				AcquireStateGreen = stateGreen;
				AcquireStateBlue = stateBlue;
			}
			isNegative = AcquireState.NegativeDisplay;
		}

		#region Properties

		public ImageID ImageID
		{
			get
			{
				// The getter returns a clone, so changing the returned ID does not change this
				// object; the setter, by contrast, stores the given instance itself.
				return imageID==null?null:(ImageID) imageID.Clone();
			}
			set
			{
				imageID = value;
			}
		}

		public ImageKind Kind
		{
			get
			{
				return imageKind;
			}
			set
			{
				// Changing Kind updates channels only, leaving colorOrder, bitsPerPixel and
				// maxValue as they were.
				imageKind = value;
				switch(imageKind)
				{
					case ImageKind.RGB:
						channels = 3;
						break;
					default:
						channels = 1;
						break;
				}
			}
		}
		public System.Drawing.Size ImageSize
		{
			get
			{
				return imageSize;
			}
			set
			{

				// Unlike the Width and Height setters, this one accepts zero; only negative values
				// throw.
				if (value.Height < 0)
				{
					throw new ArgumentOutOfRangeException("Height", value , "Image height cannot be less than 0");
				}
				else if(value.Width < 0)
				{
					throw new ArgumentOutOfRangeException("Width", value, "Image width cannot be less than 0");
				}
				imageSize = value;
			}
		}

		public int Height
		{
			get
			{
				return imageSize.Height;
			}
			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Height", value, "Image height cannot be less than or equal to 0");
				}
				imageSize.Height = value;
			}
		}

		public int Width
		{
			get
			{
				return imageSize.Width;
			}
			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Width", value, "Image width cannot be less than or equal to 0");
				}
				imageSize.Width = value;
			}
		}

		public bool IsColor
		{
			get
			{
				// Indexed images count as colour here, since only GrayScale returns false.
				return(!(colorOrder == ColorOrderKind.GrayScale));
			}
		}

		public bool IsRGBColor
		{
			get
			{
				return imageKind == ImageKind.RGB;
			}
		}
		public bool IsIndexed
		{
			get
			{
				return colorOrder == ColorOrderKind.Indexed;
			}
		}

		public bool Negative
		{
			get
			{
				return isNegative;
			}
			set
			{
				isNegative = value;
			}
		}

		public UInt16 MaxValue
		{
			get { return maxValue;}
		}

		public bool SetMaxValue(UInt16 iVal)
		{
			// Computes the largest value a channel can hold; for example, 24-bit RGB gives 255. A
			// request above that is clamped to it, and false is returned.
			UInt16 maxBits = (UInt16) ((1<<(bitsPerPixel/channels))-1);
		
			if(maxBits < iVal)
			{
				maxValue = maxBits;				
				return false;
			}

			maxValue = iVal;
			return true;
		}

		public int PixelSize
		{
			get
			{
				// Rounds up to whole bytes: 1 bit gives 1, 12 bits give 2 and 24 bits give 3.
				return (bitsPerPixel+7)/8;
			}
		}


		public bool SetBitsPerPixel(int iBitsPerPixel)
		{
			bool result = false;
			// The per-channel depth is capped at 16, so 64-bit RGB becomes 48, and a depth below 1
			// becomes 1. Either correction stores the corrected value but returns false.
			if(iBitsPerPixel/channels > 16)
			{
				iBitsPerPixel = 16*channels;
			}
			else if (iBitsPerPixel < 1)
			{
				iBitsPerPixel = 1;
			}
			else
			{
				result = true;
			}
			bitsPerPixel = iBitsPerPixel;
			// The maximum is worked out from the bits per channel: 12-bit grayscale gives 4095 and
			// 48-bit RGB gives 65535.
			maxValue = (UInt16) ((1<<(bitsPerPixel/channels))-1);
		
			return result;
		}

		public int BitsPerPixel
		{
			get
			{
				return bitsPerPixel;
			}
		}

		public int Channels
		{
			get{ return channels;}
			// The setter does nothing; channels follows ColorOrder and Kind.
			set{}
		}

		public ColorOrderKind ColorOrder
		{
			get
			{
				return colorOrder;
			}
			set
			{
				colorOrder = value;
				switch (colorOrder)
				{
					case ColorOrderKind.GrayScale:
						channels = 1;
						imageKind = ImageKind.GrayScale;
						break;
					case ColorOrderKind.Indexed:
						channels = 1;
						imageKind = ImageKind.Indexed;
						break;
					default:
						channels = 3;
						imageKind = ImageKind.RGB;
						break;
				}
				// Switching to fewer channels can exceed the 16-bit cap: 48-bit RGB changed to
				// grayscale becomes 16 bits.
				if(bitsPerPixel/channels > 16)
				{
					bitsPerPixel = 16*channels;
				}
				maxValue = (UInt16) ((1<<(bitsPerPixel/channels))-1);
			}
		}

		public long MachineID
		{
			// Reads through the stored ImageID directly, without cloning it.
			get{ return imageID.MachineID;}
		}

		public long ImageIdentity
		{
			get{ return imageID.ImageIdentity;}
		}

		public DateTime AcquisitionDateTime
		{
			get{ return imageID.CreationDateTime;}
			// The setter changes the stored ImageID in place, and that object is the one passed to
			// the ImageID setter, if that was used.
			set{ imageID.CreationDateTime = value;}
		}

		public AcquireState AcquireState
		{
			get{ return acquireState;}
			// Null assignments are ignored, and non-null values are cloned so that later changes
			// to the caller's object do not reach this one.
			set{ if(value != null) acquireState = value.Clone();}
		}
		
		public AcquireState AcquireStateRed
		{
			get{return acquireStateRed;}
			set{ if(value != null) acquireStateRed = value.Clone();}
		}
		
		public AcquireState AcquireStateGreen
		{
			get{return acquireStateGreen;}
			set{ if(value != null) acquireStateGreen = value.Clone();}
		}
		
		public AcquireState AcquireStateBlue
		{
			get{return acquireStateBlue;}
			set{ if(value != null) acquireStateBlue = value.Clone();}
		}
		public bool RedChannelExists
		{
			get{ return redChannelExists;}
			set{ redChannelExists = value;}
		}
		public bool GreenChannelExists
		{
			get{ return greenChannelExists;}
			set{ greenChannelExists = value;}
		}
		public bool BlueChannelExists
		{
			get{ return blueChannelExists;}
			set{ blueChannelExists = value;}
		}

		#endregion

		#region Member Functions
		//////////////////////////////////////////////////////////////////////
		void DefaultInit()
		{
			channels = 1;
			bitsPerPixel = 8;
			// ColorOrder is set after bitsPerPixel is 8, so maxValue becomes 255 and the kind
			// becomes GrayScale.
			ColorOrder = ColorOrderKind.GrayScale;

			imageSize.Width = 1;
			imageSize.Height = 1;
			
			isNegative = false;
		}
		#endregion
	}
}
