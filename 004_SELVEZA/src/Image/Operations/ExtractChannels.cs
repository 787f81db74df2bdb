/*
 * Builds a grayscale image from one color channel of an RGB image. ExtractChannel allocates the
 * destination, has the native getchannel routine copy the chosen channel into it using the indexes
 * from ColorTonalAdjustment.Channels, and carries over that channel's acquire state.
 */
using System;
using System.Windows.Forms;
using SELVEZA.VictorLibrary;

namespace SELVEZA.Image.Operations
{
	/// <summary>
	/// Extract color channels from an RGB image.
	/// </summary>
	public class ExtractChannels
	{
		public ExtractChannels()
		{
			
		}

		/// <summary>
		/// Extract a single channel from an RGB image.
		/// </summary>
		/// <param name="rgbImage">Source image.</param>
		/// <param name="extractionChannel">Channel to extract.</param>
		/// <returns>Returns extracted image.</returns>
		public static IImage ExtractChannel(IImage rgbImage, ExtractionChannel extractionChannel)
		{
			try
			{
				// The destination depth is one third of the source depth, so 48 becomes 16 and 24
				// becomes 8, the reverse of the tripling in CompositeImage.Create.
				IImage newImage = new Image(rgbImage.Width, rgbImage.Height, rgbImage.BitsPerPixel/3, ImageKind.GrayScale);
				ImageDesc dstDesc = ((ImageData)newImage.Data).ImageDesc;
				ImageDesc srcDesc = ((ImageData)rgbImage.Data).ImageDesc;
				switch(extractionChannel)
				{
					case ExtractionChannel.Red:
						VictorInvoke.SELVEZAVictor_getchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelRed);
						((ImageData)newImage.Data).Info.AcquireState = ((ImageData)rgbImage.Data).Info.AcquireStateRed;
						break;
					case ExtractionChannel.Green:
						VictorInvoke.SELVEZAVictor_getchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelGreen);
						((ImageData)newImage.Data).Info.AcquireState = ((ImageData)rgbImage.Data).Info.AcquireStateGreen;
						break;
					case ExtractionChannel.Blue:
						VictorInvoke.SELVEZAVictor_getchannel(ref srcDesc, ref dstDesc, (int)ColorTonalAdjustment.Channels.ImageChannelBlue);
						((ImageData)newImage.Data).Info.AcquireState = ((ImageData)rgbImage.Data).Info.AcquireStateBlue;
						break;
				}
				return newImage;
			}
			catch(Exception e)
			{
				// Any exception, including one raised by a null rgbImage, is shown to the user and
				// turned into a null result, so callers must check for null.
				MessageBox.Show(e.Message);
				return null;
			}
		}
	} // class ExtractChannels
} // namespace SELVEZA.Image.Operations
