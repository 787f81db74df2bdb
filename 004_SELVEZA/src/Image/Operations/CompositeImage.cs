using System.Drawing;
using SELVEZA.VictorLibrary;

namespace SELVEZA.Image.Operations
{
	/// <summary>
	/// Composite static class.
	/// </summary>
	public class CompositeImage
	{
		public CompositeImage()
		{
			
		}


		/// <summary>
		/// Creates a composite image.
		/// </summary>
		/// <param name="redImage">Source image for red channel.</param>
		/// <param name="greenImage">Source image for green channel.</param>
		/// <param name="blueImage">Source image for blue channel.</param>
		/// <returns>An image.</returns>
		/// <remarks>Source images must be the same bit depth; 8 or 16 bits per pixel. Source images
		/// are cropped to the same size.</remarks>
		public static IImage Create(IImage redImage, IImage greenImage, IImage blueImage)
		{
			int width;
			int height;
			int bPP;
			// Every non-null source must have the same width, height and bit depth. At least one
			// source must be non-null.
			if(!IsImageSetValid(redImage, greenImage, blueImage, out width, out height, out bPP))
				return null;

			//  take the number of bits per pixel of the source images
			//  (it'll be 16 or 8) and multiply by 3

			//  e.g. if redImge != null, then it'll be 8 or 16.
			//  however, when returning, we must return 48 or 24.
			if (bPP == 16)
				bPP = 48;
			else if (bPP == 8)
				bPP = 24;
			else
				return null;

			IImage newImage = new Image(width, height, bPP, ImageKind.RGB);
			ImageDesc dstDesc = ((ImageData)newImage.Data).ImageDesc;
			// A null source is skipped, so that channel keeps whatever the new image starts with,
			// and its Exists flag is set false.
			if(redImage != null)
			{
				ImageDesc srcDesc = ((ImageData)redImage.Data).ImageDesc;
				// The channel index passed is the enum value: blue 0, green 1, red 2.
				VictorInvoke.SELVEZAVictor_setchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelRed);
			}
			if(greenImage != null)
			{
				ImageDesc srcDesc = ((ImageData)greenImage.Data).ImageDesc;
				VictorInvoke.SELVEZAVictor_setchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelGreen);
			}

			if(blueImage != null)
			{
				ImageDesc srcDesc = ((ImageData)blueImage.Data).ImageDesc;
				VictorInvoke.SELVEZAVictor_setchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelBlue);
			}

			((ImageData)newImage.Data).Info.RedChannelExists = (redImage != null);
			((ImageData)newImage.Data).Info.GreenChannelExists = (greenImage != null);
			((ImageData)newImage.Data).Info.BlueChannelExists = (blueImage != null);
			if(redImage != null)
				((ImageData)newImage.Data).Info.AcquireStateRed = ((ImageData)redImage.Data).Info.AcquireState;
			if(greenImage != null)
				((ImageData)newImage.Data).Info.AcquireStateGreen = ((ImageData)greenImage.Data).Info.AcquireState;
			if(blueImage != null)
				((ImageData)newImage.Data).Info.AcquireStateBlue = ((ImageData)blueImage.Data).Info.AcquireState;
			return newImage;
		}

		/// <summary>
		/// Create a composite image.
		/// </summary>
		/// <param name="redImage">Source image, red channel.</param>
		/// <param name="redOffset">Red Offset.</param>
		/// <param name="greenImage">Source image, green channel.</param>
		/// <param name="greenOffset">Green Offset.</param>
		/// <param name="blueImage">Source image, blue channel.</param>
		/// <param name="blueOffset">Blue Offset.</param>
		/// <remarks>Source images must be the same bit depth; 8 or 16 bits per pixel. Source images
		/// are offset and cropped to th same size.</remarks>
		public static IImage Create(IImage redImage, Point redOffset, 
			IImage greenImage, Point greenOffset, 
			IImage blueImage, Point blueOffset)
		{
			// Rectangles of absent images stay empty. They are offset but never intersected, since
			// each crop only uses the images that are present.
			if(redImage == null && greenImage == null && blueImage == null)
				return null;

			Rectangle redRect = new Rectangle(); 
			if(redImage != null)
				redRect = new Rectangle(0, 0, redImage.Width, redImage.Height);
			redRect.Offset(redOffset);

			Rectangle greenRect = new Rectangle();
			if(greenImage != null)
				greenRect = new Rectangle(0, 0, greenImage.Width, greenImage.Height);
			greenRect.Offset(greenOffset);

			Rectangle blueRect = new Rectangle();
			if(blueImage != null)
				blueRect = new Rectangle(0, 0, blueImage.Width, blueImage.Height);
			blueRect.Offset(blueOffset);

			// Each crop is the overlap of all present rectangles, moved back into that image's own
			// coordinates. Example: red 100x80 at (0,0) and green 100x80 at (10,5) overlap at
			// (10,5)-(100,80). Red then copies (10,5,90,75) and green copies (0,0,90,75).
			Rectangle redCrop = redRect;
			if(greenImage != null)
				redCrop = GetCropRectangle(redRect, greenRect);
			if(blueImage != null)
				redCrop = GetCropRectangle(redCrop, blueRect);
			redCrop.Offset(-redOffset.X, -redOffset.Y);

			Rectangle greenCrop = greenRect;
			if(redImage != null)
				greenCrop = GetCropRectangle(greenRect, redRect);
			if(blueImage != null)
				greenCrop = GetCropRectangle(greenCrop, blueRect);
			greenCrop.Offset(-greenOffset.X, -greenOffset.Y);

			Rectangle blueCrop = blueRect;
			if(redImage != null)
				blueCrop = GetCropRectangle(blueRect, redRect);
			if(greenImage != null)
				blueCrop = GetCropRectangle(blueCrop, greenRect);
			blueCrop.Offset(-blueOffset.X, -blueOffset.Y);

			IImage croppedRedImage = null;
			IImage cropppedGreenImage = null;
			IImage cropppedBlueImage = null;

			if(redImage != null)
			{
				// The acquire state is copied onto each cropped copy so that the three-image
				// Create can carry it into the composite.
				croppedRedImage = redImage.CopyRect(redCrop);
				((ImageData)croppedRedImage.Data).Info.AcquireState = ((ImageData)redImage.Data).Info.AcquireState;
			}
			if(greenImage != null)
			{
				cropppedGreenImage = greenImage.CopyRect(greenCrop);
				((ImageData)cropppedGreenImage.Data).Info.AcquireState = ((ImageData)greenImage.Data).Info.AcquireState;
			}
			if(blueImage != null)
			{	
				cropppedBlueImage = blueImage.CopyRect(blueCrop);
				((ImageData)cropppedBlueImage.Data).Info.AcquireState = ((ImageData)blueImage.Data).Info.AcquireState;
			}


			IImage newImage = Create(croppedRedImage, cropppedGreenImage, cropppedBlueImage);
			// The cropped copies are only intermediates and are disposed once the composite holds
			// their pixels.
			if(croppedRedImage != null)
				croppedRedImage.Dispose();
			if(cropppedGreenImage != null)
				cropppedGreenImage.Dispose();
			if(cropppedBlueImage != null)
				cropppedBlueImage.Dispose();
			return newImage;
		}

		/// <summary>
		/// Return crop rectangle
		/// </summary>
		/// <param name="rectangle">Source rectangle.</param>
		/// <param name="offsetRect">Offset rectangle.</param>
		private static Rectangle GetCropRectangle(Rectangle rectangle, Rectangle offsetRect)
		{
			int left;
			int right;

			//	Establish the left and right boundaries of the cropped rectangle.
			left = rectangle.Left;
			right = rectangle.Right;
			if(left < offsetRect.X)
				left = offsetRect.X;
			if(right > offsetRect.Right)
				right = offsetRect.Right;

			//	Establish the top and bottom boundaries of the cropped rectangle.
			int top = rectangle.Top;
			int bottom = rectangle.Bottom;
			if(top < offsetRect.Y)
				top = offsetRect.Y;
			if(bottom > offsetRect.Bottom)
				bottom = offsetRect.Bottom;

			// This is the intersection of the two rectangles. When they do not overlap, right or
			// bottom ends up below left or top.
			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// Validate the image set.
		/// </summary>
		private static bool IsImageSetValid(IImage redImage, IImage greenImage, IImage blueImage, out int width, out int height, out int bPP)
		{
			width = height = bPP = 0;
			if(redImage == null && greenImage == null && blueImage == null)
				return false;

			// The first non-null image sets the reference size and depth. The later images must
			// match it exactly.
			bool first = true;
			if(redImage != null)
			{
				width = redImage.Width;
				height = redImage.Height;
				bPP = redImage.BitsPerPixel;
				first = false;
			}
			if(greenImage != null)
			{
				if(first)
				{
					width = greenImage.Width;
					height = greenImage.Height;
					bPP = greenImage.BitsPerPixel;
					first = false;
				}
				else if((width != greenImage.Width) || (height != greenImage.Height) || (bPP != greenImage.BitsPerPixel))		
					return false;
			}
			if(blueImage != null)
			{
				if(first)
				{
					width = blueImage.Width;
					height = blueImage.Height;
					bPP = blueImage.BitsPerPixel;
				}
				else if((width != blueImage.Width) || (height != blueImage.Height) || (bPP != blueImage.BitsPerPixel))		
					return false;
			}
			return true;
		}


	} // class CompositeImage
} // namespace
