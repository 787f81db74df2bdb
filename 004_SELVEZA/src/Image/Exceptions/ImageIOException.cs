///////////////////////////////////////////////////////////////////////////////////////////
// This file contains the definition of the ImageIOException class which
// derives from the ImageException class.
///////////////////////////////////////////////////////////////////////////////////////////

using System;

namespace SELVEZA.Image.Exceptions
{
	/// <summary>
	/// Signals an image input/output failure and carries an IOErrorCode saying which kind it was.
	/// The parameterless constructor records UnspecifiedError, while the other two constructors
	/// take the code from the caller, and the last one also wraps an inner exception. Callers read
	/// the code back through the read-only ErrorCode property.
	/// </summary>
	public class ImageIOException : ImageException
	{
		public enum IOErrorCode {BadFileFormat, BadCompression, BadMemory, TiffPageNotFound, PathTooLong, FileCreationError, SaveToBufferError, SaveToFileError, UnspecifiedError};
	
		private IOErrorCode errorCode;
		public IOErrorCode ErrorCode
		{
			get{ return errorCode;}
		}

		public ImageIOException():
			base()
		{
			errorCode = IOErrorCode.UnspecifiedError;
		}

		public ImageIOException(string message, IOErrorCode IOErrorCode):
			base(message)
		{
			errorCode = IOErrorCode;
		}

		public ImageIOException(string message, IOErrorCode IOErrorCode, Exception innerException):
			base(message, innerException)
		{
			errorCode = IOErrorCode;
		}
	}
}
