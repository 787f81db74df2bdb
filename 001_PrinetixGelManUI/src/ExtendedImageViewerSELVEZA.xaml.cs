#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Prinetix.Adorners;
using Prinetix.GelMan.UI.Properties;
using Prinetix.GelMan.ViewModels;

#endregion

namespace Prinetix.GelMan.UI
{
  ///<summary>Interaction logic for ExtendedImageViewerSELVEZA.xaml</summary>
  public partial class ExtendedImageViewerSELVEZA : UserControl
  {
	// Current mouse position

	private Point origin;

	// Starting point of the user's mouse click

	private Point start;

	// Transformation group of the scratch area

	private TransformGroup transformGroup;

	// Transformation performed on the scratch area during panning

	private TranslateTransform translateTransform;

	// Transformation performed on the scratch area during zooming

	private ScaleTransform zoomTransform;

	/// <summary>
	/// Zoom factor last applied to zoomTransform. It is 0 until the first fit or zoom, and crop
	/// placement is skipped while it is 0.
	/// </summary>
	private double lastZoom;

	/// <summary>
	/// Image offset after the last pan or zoom, in canvas units; used to place a new crop
	/// rectangle.
	/// </summary>
	private double oldX, oldY;

	/// <summary>
	/// Last crop rectangle in image coordinates; reused when the adorner is rebuilt after a zoom.
	/// </summary>
	private Rect lastRcInterior;

	// Cropping adorner currently shown on the image
	private CroppingAdorner _clp;

	// Element that currently carries the cropping adorner
	private FrameworkElement _felCur;

	// Annotation label being dragged, the mouse position (canvas) and label position (image) at the
	// press, and whether it has moved yet
	private AnnotationItem _dragItem;
	private Point _dragStart;
	private Point _dragOrigin;
	private bool _dragMoved;

	///<summary>Initializes a new instance of the ExtendedImageViewerSELVEZA class.</summary>
	public ExtendedImageViewerSELVEZA()
	{
		InitializeComponent();
		translateTransform = new TranslateTransform();
		zoomTransform = new ScaleTransform();

		// Create the transform group and add transformations which would be applied on the scratch area
		transformGroup = new TransformGroup();
		// Scale comes before translate, so the offset is applied after scaling and is not itself
		// scaled.
		transformGroup.Children.Add(zoomTransform);
		transformGroup.Children.Add(translateTransform);

		// Apply the transform to the image
		DisplayedImage.RenderTransform = transformGroup;
		// The annotation labels are placed in image pixels and follow the same pan and zoom.
		_AnnotationLayer.RenderTransform = transformGroup;
		//Attach all the events to the image.
		DisplayedImage.MouseWheel += new MouseWheelEventHandler(image_MouseWheel);
		DisplayedImage.MouseLeftButtonDown += new MouseButtonEventHandler(image_MouseLeftButtonDown);
		DisplayedImage.MouseLeftButtonUp += new MouseButtonEventHandler(image_MouseLeftButtonUp);
		DisplayedImage.MouseMove += new MouseEventHandler(image_MouseMove);
	}

	// Event to handle when mouse is unclicked
	private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		DisplayedImage.ReleaseMouseCapture();
		//release the image
		DisplayedImage.Cursor = Cursors.Arrow;
		//Change the cursor to normal

	}
	// Event to handle when the mouse is moved with the left button pressed.
	// This is the event which will be used to pan the image
	private void image_MouseMove(object sender, MouseEventArgs e)
	{
		if (DisplayedImage != null)
		{
			Point mousePosImage = e.MouseDevice.GetPosition(DisplayedImage);
			// The cast truncates, so 12.7 shows as 12.
			int pixelX = (int)(mousePosImage.X);
			int pixelY = (int)(mousePosImage.Y);
			this.pixelX.Text = pixelX.ToString();
			this.pixelY.Text = pixelY.ToString();
		}
		// The pixel readout updates on every move; panning happens only while the mouse is
		// captured.
		if (!DisplayedImage.IsMouseCaptured)
			return;

		// When the mouse is captured and the image is being dragged around this code will be executed
		Point mousePos = e.MouseDevice.GetPosition(canvas);
		ImageViewModel imgVM = (ImageViewModel)this.DataContext;
		double curZoom = imgVM.ZoomLevel;

		// Reset the transformation group of the scratch area
		DisplayedImage.RenderTransform = transformGroup;
		// New offset is the offset at button down plus the drag distance since then.
		translateTransform.X = origin.X + (mousePos.X - start.X);
		translateTransform.Y = origin.Y + (mousePos.Y - start.Y);
		// Find the boundaries of the image.
		Point max = new Point(canvas.ActualWidth / 2, canvas.ActualHeight / 2);
		// Keeps the left edge no further right than the canvas centre and the right edge no
		// further left than it. Example: canvas 800 wide, image 1000 at zoom 0.5 gives max 400 and
		// min_x 800-400-500 = -100.
		double min_x = canvas.ActualWidth - max.X - DisplayedImage.Source.Width * curZoom;
		double min_y = canvas.ActualHeight - max.Y - DisplayedImage.Source.Height * curZoom;
		//Stop panning when the image reaches the boundary
		if (translateTransform.X > max.X)
			translateTransform.X = max.X;
		else if (translateTransform.X < min_x)
			translateTransform.X = min_x;
		if (translateTransform.Y > max.Y)
			translateTransform.Y = max.Y;
		else if (translateTransform.Y < min_y)
			translateTransform.Y = min_y;
		oldX = translateTransform.X;
		oldY = translateTransform.Y;
	}

	// Event to handle when mouse button is clicked
	private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (DisplayedImage.IsMouseCaptured)
			return;

		// Enable the dragging action
		// Capture the mouse
		DisplayedImage.CaptureMouse();
		// Set the starting point as the mouse position
		start = e.GetPosition(canvas);
		// Store the current position of the image
		origin = new Point();
		// Scale about the origin followed by translate leaves the matrix offset equal to the
		// current pan.
		origin.X = DisplayedImage.RenderTransform.Value.OffsetX;
		origin.Y = DisplayedImage.RenderTransform.Value.OffsetY;
		// Change the cursor to browse state
		DisplayedImage.Cursor = Cursors.ScrollAll;
	}

	// Event to handle when the mouse wheel was rotated.
	// This is the event which will be used to Zoom the image
	private void image_MouseWheel(object sender, MouseWheelEventArgs e)
	{
		Point newPoint = e.MouseDevice.GetPosition(DisplayedImage);
		ImageViewModel imgVM = (ImageViewModel)this.DataContext;
		double curZoom = 1.0;
		double minZoom = 1.0;
		double maxZoom = 2.0;
		if (imgVM != null)
		{
			curZoom = imgVM.ZoomLevel;
			minZoom = imgVM.MinimumZoom;
			maxZoom = imgVM.MaximumZoom;
		}
		
		// Each wheel event moves zoom by 0.1 whatever the Delta size, clamped to the view model's
		// range. The 1.0 to 2.0 defaults apply only without a view model.
		if (e.Delta > 0)
		{
			curZoom = curZoom + 0.1;
			if (curZoom > maxZoom)
				curZoom = maxZoom;
			// Setting ZoomLevel refreshes the bound ZoomLevelDisplay text, whose TargetUpdated
			// handler applies the transform.
			if (imgVM != null)
				imgVM.ZoomLevel = curZoom;
		}
		else
		{
			curZoom = curZoom - 0.1;
			if (curZoom < minZoom)
				curZoom = minZoom;
			if (imgVM != null)
				imgVM.ZoomLevel = curZoom;
		} 
	}
		
		//Zoom handling function
	private void zoomInOut(double zoomFactor)
	{
		DisplayedImage.RenderTransform = transformGroup;
		if (lastZoom != 0)
		{
			double dx=0; double dy=0;
			// Shifting by half the size change makes the image grow about its centre. Example:
			// width 1000 going from 0.5 to 0.6 adds 100, so X moves left 50. ScaleX equals ScaleY
			// here because both are always set together.
			dx = DisplayedImage.Source.Width * (zoomFactor) - (DisplayedImage.Source.Width * zoomTransform.ScaleX);
			dy = DisplayedImage.Source.Height * (zoomFactor) - (DisplayedImage.Source.Height * zoomTransform.ScaleX);
			dx *= 0.5;
			dy *= 0.5;
			translateTransform.X -= dx;
			translateTransform.Y -= dy;
			//Keep the image within the panning boundaries.
			Point max = new Point(canvas.ActualWidth/2, canvas.ActualHeight/2);
			double min_x = canvas.ActualWidth - max.X - DisplayedImage.Source.Width * zoomFactor;
			double min_y = canvas.ActualHeight - max.Y - DisplayedImage.Source.Height * zoomFactor;
			if (translateTransform.X > max.X)
				translateTransform.X = max.X;
			else if (translateTransform.X < min_x)
				translateTransform.X = min_x;
			if (translateTransform.Y > max.Y)
				translateTransform.Y = max.Y;
			else if (translateTransform.Y < min_y)
				translateTransform.Y = min_y;
		}
		// Set only after the offset step, which reads the old ScaleX.
		zoomTransform.ScaleX = (zoomFactor);
		zoomTransform.ScaleY = (zoomFactor);
		lastZoom = zoomFactor;
		oldX = translateTransform.X;
		oldY = translateTransform.Y;

		// Rebuilds the crop adorner so it follows the new scale.
		if ((_crop.Visibility == Visibility.Visible) && DisplayedImage != null)
		{
			AddCropToElement(true, DisplayedImage); //the boolean means that this is a zoom, not a crop event
		}
	}

	///<summary>Called when  Image is updated due to target update</summary>
	private void OnImageUpdated(object sender, DataTransferEventArgs args)
	{
		// An image not yet fitted (it came after Loaded, or was cropped) is fitted now.
		ImageViewModel imgVM = this.DataContext as ImageViewModel;
		if (imgVM != null && imgVM.IsLoaded == false && DisplayedImage.Source != null)
		{
			_ExtendedViewerSELVEZA_Loaded(sender, null);
		}
	}

	///<summary>Called when the Zoom level is updated due to target update</summary>
	private void OnZoomUpdated(object sender, DataTransferEventArgs args)
	{
		// Before layout the canvas has no size and the centring math has nothing to work with.
		if (canvas.ActualWidth == 0 || canvas.ActualHeight == 0)
			return;

		ImageViewModel imgVM = (ImageViewModel)this.DataContext;
		if (imgVM != null)
		{
			if (DisplayedImage.Source != null)
			{
				// Rounded to 10 places so tiny floating-point differences still count as the
				// minimum.
				if (Math.Round(imgVM.ZoomLevel, 10) == Math.Round(imgVM.MinimumZoom, 10))
				{
					DisplayedImage.RenderTransform = transformGroup;
					double canvasWid = canvas.ActualWidth;
					double canvasHt = canvas.ActualHeight;
					double imageWid = DisplayedImage.Source.Width;
					double imageHt = DisplayedImage.Source.Height;
					double minZoom = imgVM.MinimumZoom;
					lastZoom = minZoom;
					zoomTransform.ScaleX = minZoom;
					zoomTransform.ScaleY = minZoom;
					// At minimum zoom the image is centred on both axes.
					translateTransform.X = (canvasWid - imageWid * minZoom) / 2;
					translateTransform.Y = (canvasHt - imageHt * minZoom) / 2;
					oldX = translateTransform.X;
					oldY = translateTransform.Y;
				}
				else
				{
					// A level up to and including MaximumZoom reaches zoomInOut.
					if (imgVM.ZoomLevel <= imgVM.MaximumZoom && imgVM.ZoomLevel > imgVM.MinimumZoom)
					{
						zoomInOut(imgVM.ZoomLevel);
					}
				}
			}
		}
	}

	private void _ExtendedViewerSELVEZA_Loaded(object sender, RoutedEventArgs e)
	{
		// Runs only after layout has given the canvas a size.
		if (canvas.ActualHeight == 0 || canvas.ActualWidth == 0 || DisplayedImage == null)
			return;
		ImageViewModel imgVM = (ImageViewModel)this.DataContext;
		if (imgVM != null)
		{
			// IsLoaded on the view model limits this first fit to once per view model, not once
			// per Loaded event.
			if (imgVM.IsLoaded == false)
			{
				double canvasWid = canvas.ActualWidth;
				double canvasHt = canvas.ActualHeight;
				double imageWid = DisplayedImage.Source.Width;
				double imageHt = DisplayedImage.Source.Height;
				double minZoom = 0.0;
				imgVM.CanvasWidth = canvasWid;
				imgVM.CanvasHeight = canvasHt;
				// MinimumZoom ends as the smaller of the width and height ratios. Example: canvas
				// 800x600, image 1600x1600 gives 0.5 and 0.375, so 0.375.
				imgVM.MinimumZoom = minZoom = (canvasWid / imageWid);
				//Following two lines need to be done the first time the application is called.It will cancel out future invokes.
				if (((canvasHt / imageHt)) < (imgVM.MinimumZoom))
					imgVM.MinimumZoom = (canvasHt / imageHt);
				//if the below lines are not executed, initial view does not appear correct.
				DisplayedImage.RenderTransform = transformGroup;
				zoomTransform.ScaleX = minZoom;
				zoomTransform.ScaleY = minZoom;
				translateTransform.X = (canvasWid - imageWid * minZoom) / 2;
				//center along horizontal direction
				if((imageHt * minZoom) < canvasHt) {
					translateTransform.Y = (canvasHt - imageHt * minZoom) / 2;
			   } else {
					// When the scaled image is taller than the canvas, its bottom edge aligns with
					// the canvas bottom.
					translateTransform.Y = (canvasHt - imageHt * minZoom);
			   }
				//always align to bottom along vertical dimension since we can only zoom out
				oldX = translateTransform.X;
				oldY = translateTransform.Y;
				imgVM.ZoomLevel = minZoom;
				// A later Loaded event for the same view model skips the fit.
				imgVM.IsLoaded = true;
			}
		}
	}
	private void RemoveCropFromCur()
	{
		if (_felCur == null)
			return;
		AdornerLayer curAdornerLayer = AdornerLayer.GetAdornerLayer(_felCur);
		// A new delegate for the same method and instance removes the one added earlier.
		_clp.CropChanged -= new RoutedEventHandler(CropChanged);
		curAdornerLayer.Remove(_clp);
		_felCur = null;
	}
	private void AddCropToElement(bool isZoom, FrameworkElement fel)
	{
		// The rectangle math divides by lastZoom, so nothing is placed before a zoom has been
		// applied.
		if (lastZoom == 0.0)
			return;
		if (_felCur != null)	//we are adding someplace else, like in response to a zoom.  Remove it from the currently cropped element first.
		{
			RemoveCropFromCur();
		}
		Rect rcInterior;
		if (isZoom)
		{
			rcInterior = lastRcInterior;
		}
		else
		{
			// The default crop covers the middle two thirds of the visible canvas, converted to
			// image coordinates. Example: canvas 900 wide, zoom 0.5, offset 0 gives X 300 and
			// width 1200.
			rcInterior = new Rect((canvas.ActualWidth / (6 * lastZoom)) - (oldX / lastZoom), (canvas.ActualHeight / (6 * lastZoom)) - (oldY / lastZoom), ((canvas.ActualWidth * 2) / (3 * lastZoom)), ((canvas.ActualHeight * 2) / (3 * lastZoom)));
			// Only the width and height are trimmed to the element's edges; X and Y are not
			// clamped.
			if ((rcInterior.Width + rcInterior.X) > fel.ActualWidth)
				rcInterior.Width = fel.ActualWidth - rcInterior.X;
			if ((rcInterior.Height + rcInterior.Y) > fel.ActualHeight)
				rcInterior.Height = fel.ActualHeight - rcInterior.Y;
			lastRcInterior = rcInterior;
		}
		AdornerLayer curAdornerLayer = AdornerLayer.GetAdornerLayer(fel);
		_clp = new Prinetix.Adorners.CroppingAdorner(fel, rcInterior, lastZoom, false);
		curAdornerLayer.Add(_clp);
		// Runs before CropChanged is subscribed, so the first readout comes from the adorner's own
		// values.
		SetValues();
		_clp.CropChanged += new RoutedEventHandler(CropChanged);
		// Records the holder so the next add, or hiding the crop, removes this adorner.
		_felCur = fel;
	}
	private void SetValues()
	{
		_clp.SetRectanglePara();
		_cropStartX.Text = _clp.XStart.ToString();
		_cropStartY.Text = _clp.YStart.ToString();
		_cropWidth.Text = (_clp.CropWidth).ToString();
		_cropHeight.Text = (_clp.CropHeight).ToString();
	}
	///<summary>Event when crop rectangle was changed by user mouse motion.</summary>
	private void CropChanged(object sender, RoutedEventArgs rea)
	{
		RefreshCropImage();
	}
	///<summary>Called when the Crop is updated due to target update</summary>
	private void OnCropUpdated(object sender, DataTransferEventArgs args)
	{
		if ((_crop.Visibility == Visibility.Visible) && DisplayedImage != null)
		{
			AddCropToElement(false, DisplayedImage);
		}
		else 
		{
			// Turning the crop off crops the image to the rectangle shown, converted from image
			// units to pixels. Does nothing if no element holds a crop adorner.
			ImageViewModel imgVM = this.DataContext as ImageViewModel;
			BitmapSource source = DisplayedImage.Source as BitmapSource;
			if (_felCur != null && imgVM != null && source != null)
			{
				double sx = source.PixelWidth / source.Width;
				double sy = source.PixelHeight / source.Height;
				Rect pixels = new Rect(lastRcInterior.X * sx, lastRcInterior.Y * sy, lastRcInterior.Width * sx, lastRcInterior.Height * sy);
				RemoveCropFromCur();
				imgVM.IsLoaded = false;
				imgVM.Owner.CropCommand.Execute(pixels);
				return;
			}
			RemoveCropFromCur();
		}
	}
		//RefreshCropImage updates the text fields displaying the crop rectangle's coordinates
	private void RefreshCropImage()
	{
		if (_clp != null)
		{
			Rect rectNew = _clp.ClippingRectangle;
			lastRcInterior = rectNew;
			// Values are truncated to int. The rectangle is kept in lastRcInterior so a rebuild
			// after zooming keeps the user's edit.
			tblkClippingRectangle.Text = String.Format("Clipping Rectangle: ({0:D}, {1:D}, {2:D}, {3:D})", (int)rectNew.Left, (int)rectNew.Top, (int)(rectNew.Right - rectNew.Left), (int)(rectNew.Bottom - rectNew.Top));

			_cropStartX.Text =	  ((int)rectNew.Left).ToString();
			_cropStartY.Text =	  ((int)rectNew.Top).ToString();
			_cropWidth.Text =  ((int)(rectNew.Right - rectNew.Left)).ToString();
			_cropHeight.Text = ((int)(rectNew.Bottom - rectNew.Top)).ToString();
		}
	}

	///<summary>A click selects or deselects an annotation label; dragging moves it.</summary>
	private void Annotation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		FrameworkElement label = (FrameworkElement)sender;
		_dragItem = (AnnotationItem)label.DataContext;
		_dragItem.IsSelected = !_dragItem.IsSelected;
		_dragStart = e.GetPosition(canvas);
		_dragOrigin = new Point(_dragItem.X, _dragItem.Y);
		_dragMoved = false;
		label.CaptureMouse();
		e.Handled = true;
	}

	private void Annotation_MouseMove(object sender, MouseEventArgs e)
	{
		if (_dragItem == null || !((FrameworkElement)sender).IsMouseCaptured)
			return;
		Vector delta = e.GetPosition(canvas) - _dragStart;
		if (!_dragMoved)
		{
			if (delta.Length < 2)
				return;
			// The labels are recorded once per drag, so Undo puts the label back.
			((ImageViewModel)this.DataContext).Owner.Annotation.BeginMove();
			_dragItem.IsSelected = true;
			_dragMoved = true;
		}
		_dragItem.X = _dragOrigin.X + delta.X / zoomTransform.ScaleX;
		_dragItem.Y = _dragOrigin.Y + delta.Y / zoomTransform.ScaleY;
	}

	private void Annotation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		((FrameworkElement)sender).ReleaseMouseCapture();
		_dragItem = null;
	}

  }
}
