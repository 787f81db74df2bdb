/*
 * Represents one color channel as one of three shared instances for red, green and blue, each
 * pairing a channel index with its name; the private constructor restricts callers to these
 * instances.
 */
using System;

namespace SELVEZA.Image
{
	/// <summary>
	/// A single color channel of an image.
	/// </summary>
	[Obsolete("Not used anywhere. Determine if existence is required",true)]
	public sealed class ImageChannel
	{
		/// <summary>
		/// Blue, Green and Red take indices 0 to 2; Gray equals OverAll (-1) and All equals
		/// MaxCount (3), so each pair compares equal.
		/// </summary>
		public enum ImageChannelType
		{
			OverAll = -1,  // Gray
			Gray = ImageChannelType.OverAll,
			Blue = 0,
			Green = 1,
			Red = 2,
			MaxCount = 3,
			All = 3
		}
		
		private static ImageChannel _theRedChannel = new ImageChannel(ImageChannelType.Red, 
																					 "Red");
		private static ImageChannel _theBlueChannel = new ImageChannel(ImageChannelType.Blue, 
																					  "Blue");
		private static ImageChannel _theGreenChannel = new ImageChannel(ImageChannelType.Green, 
																					   "Green");
		private string _strChannelName;
		private ImageChannelType _imageChannel;

		private ImageChannel(ImageChannelType channel, string strName)
		{
			_strChannelName = strName;
			_imageChannel = channel;
		}

		public static ImageChannel RED
		{
			get{ return _theRedChannel; }
		}

		public static ImageChannel GREEN
		{
			get{ return _theGreenChannel; }
		}

		public static ImageChannel BLUE
		{
			get{ return _theBlueChannel; }
		}

		/// <summary>
		/// Count matches the three static channels; MaxChannelName 5 is the length of the longest
		/// name, "Green".
		/// </summary>
		public static int Count { get{ return 3; } }
		public static int MaxChannelName { get{ return 5; } }

	}
}
