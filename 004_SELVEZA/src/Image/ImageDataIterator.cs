// ImageDataIterator.cs: Implementation of the ImageDataIterator class.
//
//////////////////////////////////////////////////////////////////////

using System;

namespace SELVEZA.Image
{
	#region ImageDataIterator Class

	////////////////////////////////////////////////////////////////////////////////
	// Class name	: ImageDataIterator
	// Description	: Most image information is stored in unmanaged memory.  I dont
	//				: believe it is possible to access all of unmanaged memory sim-
	//				: ultaneously in C#.  Access has to be via pointers.
	//				: 
	//				: Since pixels might actually be a flat array, dot products (or
	//				: vectors) can't be calculated out to the bottom.  In addition
	//				: it wouldnt be veru benficial as we must keep access to rows
	//				: altayed.
	//
	//				: Luckily for BrateRia most of the processing is in small
	//				: chunks, hence not critical processing, because of this we can
	//				: overlook efficiency (in this matter) for ease of use.
	//				:
	//				: The data iterator keeps a managed copy of the information
	//				: from the unmanaged memory to allow iteration in a more friendly
	//				: manner.
	//				:
	//				: Iterators are lazy (only get processed when acced).
	//				:
	//				: The following example gets the value of the 128th pixel value of
	//				: a 10 pixel 16 bit image.
	//				:
	//				:	ImageDataIterator iter = new ImageDataIterator(...);
	//				:	int iValue;
	//				:	iter.SetPosition(0,128);
	//				: 	iValue = *((UInt16 *) iter.CurrentPixelDataRef().ToPointer());
	//				: 	
	//				: THE CURRENT IMPLEMENTATION IS NOT THREAD SAFE.
	#endregion

	
	public class ImageDataIterator
	{
	#region Protected Member Variables

	/// <summary>
	/// Byte offsets of the channels in a BGR pixel: blue 0, green 1, red 2; Reset doubles these
	/// offsets for 2-byte samples.
	/// </summary>
	protected const UInt16 _constBlueIndex = 0;
	protected const UInt16 _constGreenIndex = 1;
	protected const UInt16 _constRedIndex = 2;
	protected const UInt16 _constGrayIndex = 0;

	#region Image Information

	#region Pixel Data
	/// <summary>
	/// Points into memory owned by the ImageData; valid only while that buffer stays at Scan0.
	/// </summary>
	protected unsafe byte *  _theImageDataBuffer;
	#endregion Pixel Data

	#region Pointer to Image Data
	protected ImageData _theImageData;
	#endregion Pointer to Image Data

	#region Image Type Information
	protected bool _bGrayScale;
	protected bool _bIndexColor;
	#endregion Image Type Information

	#region Data Element Promotion Information
	protected bool _bWordPtr;
	#endregion Data Element Promotion Information

	#region Pixel Information
	protected UInt16 _iBytesPerPixel;			
	#endregion Pixel Information
	#region Image Height and Width Information
	protected UInt16 _iHeightInPixels;	
	protected UInt16 _iWidthInPixels;		
	protected UInt16 _iWidthInBytes;		
	protected UInt16 _iPadBytes;			
	#endregion Image Height and Width Information
	#region Element Size
	protected UInt16 _iValueSize;			
	#endregion Element Size

	#region General Truncation
	protected UInt16 _iLastValue;			
	#endregion General Truncation
	#region Color Info
	protected UInt16 _iRedIndex;			
	protected UInt16 _iGreenIndex;			
	protected UInt16 _iBlueIndex;			
	#endregion Color Info

	#region Upper Right Requirements
	/// <summary>
	/// Bytes to step back from the last pixel of a row to the first pixel of the row stored above
	/// it.
	/// </summary>
	protected int _iRowDelta;				
	#endregion Upper Right Requirements
	#endregion Image Information
    #region Pointers to Current Pixel Data
	protected unsafe byte * _theCurrentByte;	
    #endregion Pointers to Current Pixel Data
	#region Tracking Variables
	/// <summary>
	/// Counts stored rows; row 0 in the API is the last stored row, so the image is kept bottom-up.
	/// </summary>
	protected UInt16 _iCurrentRow;		
	protected UInt16 _iCurrentColumn;		
	protected UInt16 _iChannel;			
	#endregion Tracking Variables
	#endregion Protected Member Variables

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::ImageDataIterator
		// Description	    : Constructor
		// Return type		: 
		// Argument         : ImageData* imageData
		////////////////////////////////////////////////////////////////////////////////
		public ImageDataIterator(ImageData imageData)
	{

		//
		// ImageData* will probably get sent to a filter/display class or something.
		//
		_theImageData = imageData;

		//
		// Set channel info to default of BGR
		//
		_iRedIndex = _constRedIndex;
		_iGreenIndex = _constGreenIndex;
		_iBlueIndex = _constBlueIndex;

		//
		// To function correctly the operation requires information from ImageData* or takes
		// in place of ImageData* to get updated.
		//
		Reset();
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::Reset
		// Description	    : 
		// Return type		: void 
		////////////////////////////////////////////////////////////////////////////////
		public unsafe void Reset()
	{
		// Reads Scan0 and sizes once; call Reset again after the image's buffer or dimensions
		// change.
		_theImageDataBuffer = (byte *) _theImageData.Scan0.ToPointer();

		// Initialize
		ImageInfo info = _theImageData.Info;
		// Sizes are cut to UInt16, so dimensions above 65535 wrap and give wrong offsets.
		_iBytesPerPixel = (UInt16) info.PixelSize;
		_iHeightInPixels = (UInt16) info.Height;
		_iWidthInPixels = (UInt16) info.Width;
		_bGrayScale = !info.IsColor;
		_bIndexColor = info.IsIndexed;
		_iWidthInBytes = (UInt16) _theImageData.BufferWidth;

		switch ((UInt16) info.BitsPerPixel)
		{
			case 16:
			case 48:
			case 64:
				_bWordPtr = true;
				_iValueSize = 2;
				// Channel offsets become byte counts for 2-byte samples, doubled from the constants
				// so that another Reset gives the same offsets.
				_iRedIndex = (UInt16) (_constRedIndex * 2);
				_iGreenIndex = (UInt16) (_constGreenIndex * 2);
				_iBlueIndex = (UInt16) (_constBlueIndex * 2);
				break;
			default:
				_bWordPtr = false;
				_iValueSize = 1;
				break;
		}

		// Multiplies bytes by bytes per pixel, so the result wraps for any bytes per pixel above
		// 1; nothing here reads it.
		_iPadBytes = (UInt16) (_iWidthInBytes - _iWidthInBytes * _iBytesPerPixel);
		// E.g. a 10-pixel 8-bit row with stride 12 gives 12 + 9 = 21 bytes back from the row's
		// last pixel.
		_iRowDelta = _iWidthInBytes + (_iWidthInPixels - 1) * _iBytesPerPixel;

		// Set 'start' of row
		_iCurrentRow = (UInt16) (_iHeightInPixels - 1);

		// set current column
		_iCurrentColumn = 0;

		// Set current pointer to pixel data
		_theCurrentByte = _theImageDataBuffer + (int)_iCurrentRow * (int)_iWidthInBytes;

		// set channel
		_iChannel = 0;
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::SetPosition
		// Description	    : 
		// Return type		: void 
		// Argument         : int iRow
		// Argument         : int iCol
		////////////////////////////////////////////////////////////////////////////////
		public unsafe void	SetPosition ( int iRow, int iCol )
	{
		// Out-of-range coordinates are ignored silently and the previous position is kept.
		if ((iRow < 0 || iRow >= _iHeightInPixels) ||
			(iCol < 0 || iCol >= _iWidthInPixels))
			return;

		// set current column
		_iCurrentColumn = (UInt16) iCol;

		// Set 'start' of row
		_iCurrentRow = (UInt16) (_iHeightInPixels - 1 - iRow);

		// Set current pointer to pixel data
		_theCurrentByte = _theImageDataBuffer + (int)_iCurrentRow * (int)_iWidthInBytes + (int)_iCurrentColumn * (int)_iBytesPerPixel;
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::Begin
		// Description	    : 
		// Return type		: void 
		////////////////////////////////////////////////////////////////////////////////
		public unsafe void	Begin()
	{
		// Set 'start' of row
		_iCurrentRow = (UInt16) (_iHeightInPixels - 1);

		// set current column
		_iCurrentColumn = 0;

		// Set current pointer to pixel data
		_theCurrentByte = _theImageDataBuffer + (int)_iCurrentRow * (int)_iWidthInBytes;
	}
		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::Next
		// Description	    : 
		// Return type		: void 
		////////////////////////////////////////////////////////////////////////////////
		public unsafe void	Next()
	{
		//
		// If not the boundary 
		//
		if ( _iCurrentColumn < (_iWidthInPixels - 1))
		{
			//
			// Point to the next 'pixel'
			//
			_iCurrentColumn++;
			// Advances by whole pixels, so the pointer always sits on a pixel's first byte.
			_theCurrentByte += _iBytesPerPixel;
		}
		else
		{
			//
			// Else set to the beginning of the previous row and set to
			// start of new row.
			//
			_iCurrentRow--;
			_iCurrentColumn = 0;
			// Decrementing past stored row 0 wraps the UInt16 to 65535, which IsOver and DataExist
			// read as past the end.
			_theCurrentByte -= _iRowDelta;
		}
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::IsOver
		// Description	    : 
		// Return type		: bool 
		////////////////////////////////////////////////////////////////////////////////
		public bool						IsOver()
	{
		//
		// Once pointer is decremented past row 0 is trash.
		//
		if ( _iCurrentRow < 0 || _iCurrentRow >= _iHeightInPixels)
			return true;

		// The negative tests never hold for UInt16; only the upper bound ends iteration.
		return false;
	}


		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::DataExist
		// Description	    : 
		// Return type		: bool 
		////////////////////////////////////////////////////////////////////////////////
		public bool						DataExist()
	{
		//
		// Test the row to see if its cool
		//
		if ( _iCurrentRow < 0 || _iCurrentRow >= _iHeightInPixels)
			return false;

		//
		// Test the column to see if its cool
		//
		if ( _iCurrentColumn < 0 || _iCurrentColumn >= _iWidthInPixels)
			return false;

		//
		// Huzzah!
		//
		return true;
	}


	#region Protected Member Functions

	////////////////////////////////////////////////////////////////////////////////
	// Function name	: ImageDataIterator::CurrentPixelDataRef
	// Description	    : 
	// Return type		: IntPtr 
	////////////////////////////////////////////////////////////////////////////////
	unsafe protected IntPtr	CurrentPixelDataRef () 
	{
		return new IntPtr(_theCurrentByte);
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::CurrentRedDataRef
		// Description	    : 
		// Return type		: IntPtr 
		////////////////////////////////////////////////////////////////////////////////
		unsafe protected IntPtr	CurrentRedDataRef () 
	{
		return new IntPtr(_theCurrentByte + _iRedIndex);
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::CurrentGreenDataRef
		// Description	    : 
		// Return type		: IntPtr 
		////////////////////////////////////////////////////////////////////////////////
		unsafe protected IntPtr	CurrentGreenDataRef () 
	{
		return new IntPtr(_theCurrentByte + _iGreenIndex);
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::CurrentBlueDataRef
		// Description	    : 
		// Return type		: IntPtr 
		////////////////////////////////////////////////////////////////////////////////
		unsafe protected IntPtr	CurrentBlueDataRef () 
	{
		return new IntPtr(_theCurrentByte + _iBlueIndex);
	}
	#endregion Protected Member Functions

	#region Public Member Functions

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::PixelDataRef
		// Description	    : 
		// Return type		: IntPtr 
		// Argument         : int iRow
		// Argument         : int iCol
		////////////////////////////////////////////////////////////////////////////////
		public IntPtr	PixelDataRef ( int iRow, int iCol ) 
	{
		// Moves the shared position, so calls from separate threads on one iterator interfere.
		SetPosition(iRow, iCol);
		return CurrentPixelDataRef();
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::RedDataRef
		// Description	    : 
		// Return type		: IntPtr 
		// Argument         : int iRow
		// Argument         : int iCol
		////////////////////////////////////////////////////////////////////////////////
		public IntPtr	RedDataRef ( int iRow, int iCol ) 
	{
		SetPosition(iRow, iCol);
		return CurrentRedDataRef();
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::GreenDataRef
		// Description	    : 
		// Return type		: IntPtr 
		// Argument         : int iRow
		// Argument         : int iCol
		////////////////////////////////////////////////////////////////////////////////
		public IntPtr	GreenDataRef ( int iRow, int iCol ) 
	{
		SetPosition(iRow, iCol);
		return CurrentGreenDataRef();
	}

		////////////////////////////////////////////////////////////////////////////////
		// Function name	: ImageDataIterator::BlueDataRef
		// Description	    : 
		// Return type		: IntPtr 
		// Argument         : int iRow
		// Argument         : int iCol
		////////////////////////////////////////////////////////////////////////////////
		public IntPtr	BlueDataRef ( int iRow, int iCol ) 
	{
		SetPosition(iRow, iCol);
		return CurrentBlueDataRef();
	}

	#endregion Public Member Functions
	
}	//end of ImageDataIterator Class

} // namespace SELVEZA.Image
