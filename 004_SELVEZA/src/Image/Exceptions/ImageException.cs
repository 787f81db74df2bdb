/*
 * Defines an image-specific application exception, plus a shared message for unsupported image
 * types.
 */
using System;

namespace SELVEZA.Image.Exceptions
{
	public class ImageException : ApplicationException
	{
		public const string UnsupportedImageType = "Unsupported Image Type!";

		public ImageException()
		{
		}

		public ImageException(string Message):
			base(Message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure as InnerException.
		/// </summary>
		public ImageException(string Message,Exception innerException):
			base(Message,innerException)
		{
		}
	}
}
