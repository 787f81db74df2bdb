using System;
using System.Drawing;
using System.Drawing.Imaging;
using SELVEZA.Image.Exceptions;

namespace SELVEZA.Image
{
	/// <summary>
	/// An image: the pixel data (ImageData) with its file name, marker flags and metadata.
	/// </summary>
	public class Image : IImage
	{
		private ImageData data;
		private string fileName = string.Empty;
		private string imageName = string.Empty;
		private string exposureTimeDesc = string.Empty;
		private double expoTime;
		private bool isMarkerImage;
		private bool hasMarkerImage;
		private IImageInfoManager imageInfoManager;
		private SELVEZAImageMetadata imageMetadata = new SELVEZAImageMetadata();

		public event ImageDataChangedDelegate ImageDataChanged;

		/// <summary>
		/// An image without data; ResetData gives it some.
		/// </summary>
		public Image()
		{
		}

		public Image(IImageData imageData)
		{
			if (imageData == null)
				throw new ImageException(ImageException.UnsupportedImageType);
			data = (ImageData)imageData;
		}

		public Image(int iWidth, int iHeight, int iBitsPerPixel, ImageKind imageKind)
		{
			ResetData(iWidth, iHeight, iBitsPerPixel, imageKind);
		}

		#region data

		public IImageData ResetData(int iWidth, int iHeight, int iBitsPerPixel, ImageKind imageKind)
		{
			ImageData newData = (ImageData)ImageData.Create(iWidth, iHeight, iBitsPerPixel, imageKind);
			if (newData == null)
				throw new ImageException(ImageException.UnsupportedImageType);
			if (data != null)
				data.Dispose();
			data = newData;
			OnImageDataChanged();
			return data;
		}

		public void ResetZero()
		{
			data.ResetZero();
		}

		public void Paste(IImage imageToPaste, Rectangle location)
		{
			data.Paste(imageToPaste, location);
		}

		public IImage CopyRect(Rectangle srcRectangle)
		{
			Image copy = new Image(srcRectangle.Width, srcRectangle.Height, BitsPerPixel, Kind);
			data.CopyRectToBuffer(srcRectangle, copy.data.Scan0, new Rectangle(Point.Empty, srcRectangle.Size), srcRectangle.Size,
				Kind, BitsPerPixel, (int)copy.data.BufferWidth, null, null, null);
			if (Kind == ImageKind.Indexed && Palette != null)
				copy.Palette = (Color[])Palette.Clone();
			copy.data.MaxValue = data.MaxValue;
			return copy;
		}

		public void Resize(Size sizeNew, bool bUseInterpolation)
		{
			data.Resize(sizeNew, bUseInterpolation);
			OnImageDataChanged();
		}

		public int GetBlueData(int iRow, int iCol)
		{
			return data.GetBlueData(iRow, iCol);
		}

		public int GetGreenData(int iRow, int iCol)
		{
			return data.GetGreenData(iRow, iCol);
		}

		public int GetRedData(int iRow, int iCol)
		{
			return data.GetRedData(iRow, iCol);
		}

		public int GetData(int iRow, int iCol)
		{
			return data.GetData(iRow, iCol);
		}

		public void SetData(int iValue, int iRow, int iCol)
		{
			data.SetData(iValue, iRow, iCol);
		}

		public void SetRedData(int iValue, int iRow, int iCol)
		{
			data.SetRedData(iValue, iRow, iCol);
		}

		public void SetGreenData(int iValue, int iRow, int iCol)
		{
			data.SetGreenData(iValue, iRow, iCol);
		}

		public void SetBlueData(int iValue, int iRow, int iCol)
		{
			data.SetBlueData(iValue, iRow, iCol);
		}

		public uint GetMaximumIntensity()
		{
			return data.GetMaximumIntensity();
		}

		#endregion

		#region display

		/// <summary>
		/// A 24-bit top-down bitmap of srcRectangle, each channel passed through its lookup table.
		/// </summary>
		public Bitmap CreateSystemImage(Rectangle srcRectangle, ushort[] rMapping, ushort[] gMapping, ushort[] bMapping)
		{
			Bitmap bitmap = new Bitmap(srcRectangle.Width, srcRectangle.Height, PixelFormat.Format24bppRgb);
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			try
			{
				// CopyRectToBuffer writes bottom-up: start at the last row with a negative stride.
				IntPtr lastRow = bits.Scan0 + (bitmap.Height - 1) * bits.Stride;
				data.CopyRectToBuffer(srcRectangle, lastRow, new Rectangle(Point.Empty, srcRectangle.Size), srcRectangle.Size,
					ImageKind.RGB, 24, -bits.Stride, rMapping, gMapping, bMapping);
			}
			finally
			{
				bitmap.UnlockBits(bits);
			}
			return bitmap;
		}

		public Bitmap CreateSystemImage(Rectangle srcRectangle, Size destSize)
		{
			using (Bitmap full = CreateSystemImage(srcRectangle, null, null, null))
			{
				return new Bitmap(full, destSize);
			}
		}

		/// <summary>
		/// Crops to roi (when it is not the whole image), then inverts against IMAX and turns the
		/// image by 180 degrees as asked. Returns false when the roi lies outside the image.
		/// </summary>
		public bool ChangeImage(Rectangle roi, int IMAX, bool invert, bool rotate)
		{
			Rectangle whole = new Rectangle(0, 0, Width, Height);
			if (roi.IsEmpty)
				roi = whole;
			if (!whole.Contains(roi))
				return false;
			if (roi != whole)
			{
				Image cropped = (Image)CopyRect(roi);
				data.Dispose();
				data = cropped.data;
			}
			if (invert)
				Invert(IMAX);
			if (rotate)
			{
				for (int row = 0; row < (Height + 1) / 2; row++)
				{
					int lastCol = (row == Height - 1 - row) ? Width / 2 : Width;
					for (int col = 0; col < lastCol; col++)
						SwapPixel(row, col, Height - 1 - row, Width - 1 - col);
				}
			}
			Modified = true;
			OnImageDataChanged();
			return true;
		}

		private void SwapPixel(int r1, int c1, int r2, int c2)
		{
			if (Channels == 1)
			{
				int v = GetData(r1, c1);
				SetData(GetData(r2, c2), r1, c1);
				SetData(v, r2, c2);
				return;
			}
			int r = GetRedData(r1, c1), g = GetGreenData(r1, c1), b = GetBlueData(r1, c1);
			SetRedData(GetRedData(r2, c2), r1, c1);
			SetGreenData(GetGreenData(r2, c2), r1, c1);
			SetBlueData(GetBlueData(r2, c2), r1, c1);
			SetRedData(r, r2, c2);
			SetGreenData(g, r2, c2);
			SetBlueData(b, r2, c2);
		}

		/// <summary>
		/// Every value v becomes IMAX - v (0 when v exceeds IMAX).
		/// </summary>
		public void Invert(int IMAX)
		{
			for (int row = 0; row < Height; row++)
			{
				for (int col = 0; col < Width; col++)
				{
					if (Channels == 1)
					{
						SetData(Math.Max(0, IMAX - GetData(row, col)), row, col);
					}
					else
					{
						SetRedData(Math.Max(0, IMAX - GetRedData(row, col)), row, col);
						SetGreenData(Math.Max(0, IMAX - GetGreenData(row, col)), row, col);
						SetBlueData(Math.Max(0, IMAX - GetBlueData(row, col)), row, col);
					}
				}
			}
			data.DataChanged = true;
		}

		private void OnImageDataChanged()
		{
			if (ImageDataChanged != null)
				ImageDataChanged(this, EventArgs.Empty);
		}

		#endregion

		#region properties

		public int BitsPerPixel
		{
			get { return data.BitsPerPixel; }
		}

		public ImageKind Kind
		{
			get { return data.Kind; }
		}

		public int Height
		{
			get { return data.Height; }
		}

		public int Width
		{
			get { return data.Width; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string ImageName
		{
			get { return imageName; }
			set { imageName = value; }
		}

		public string ExposureTimeDesc
		{
			get { return exposureTimeDesc; }
			set { exposureTimeDesc = value; }
		}

		public Color[] Palette
		{
			get { return data.Palette; }
			set { data.Palette = value; }
		}

		public PaletteKind PaletteType
		{
			get { return data.PaletteType; }
			set { data.PaletteType = value; }
		}

		public IImageData Data
		{
			get { return data; }
		}

		public int Channels
		{
			get { return data.Info.Channels; }
		}

		public bool Modified
		{
			get { return data.Modified; }
			set { data.Modified = value; }
		}

		public bool IsMarkerImage
		{
			get { return isMarkerImage; }
			set { isMarkerImage = value; }
		}

		public bool HasMarkerImage
		{
			get { return hasMarkerImage; }
			set { hasMarkerImage = value; }
		}

		public bool RedChannelExists
		{
			get { return data.Info.RedChannelExists; }
		}

		public bool GreenChannelExists
		{
			get { return data.Info.GreenChannelExists; }
		}

		public bool BlueChannelExists
		{
			get { return data.Info.BlueChannelExists; }
		}

		public double ExpoTime
		{
			get { return expoTime; }
			set { expoTime = value; }
		}

		public DateTime CreationDateTime
		{
			get { return data.Info.AcquisitionDateTime; }
		}

		public SELVEZAImageMetadata ImageMetadata
		{
			get { return imageMetadata; }
			set { imageMetadata = value; }
		}

		#endregion

		#region image information file

		/// <summary>
		/// The sidecar .xml next to FileName, read when first asked for.
		/// </summary>
		public IImageInfoManager ImageInfoManager
		{
			get
			{
				if (imageInfoManager == null)
					LoadImageInfo();
				return imageInfoManager;
			}
		}

		public void LoadImageInfo()
		{
			imageInfoManager = new ImageInfoManager(FileName);
		}

		public void SaveImageInfo()
		{
			ImageInfoManager.Save();
		}

		#endregion

		public object Clone()
		{
			ImageData clonedData = (ImageData)data.Clone();
			Image copy = clonedData == null ? new Image() : new Image(clonedData);
			copy.fileName = fileName;
			copy.imageName = imageName;
			copy.exposureTimeDesc = exposureTimeDesc;
			copy.expoTime = expoTime;
			copy.isMarkerImage = isMarkerImage;
			copy.hasMarkerImage = hasMarkerImage;
			copy.imageMetadata = imageMetadata == null ? null : (SELVEZAImageMetadata)imageMetadata.Clone();
			return copy;
		}

		public void Dispose()
		{
			if (data != null)
				data.Dispose();
		}
	}
}
