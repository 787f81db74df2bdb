/*
 * Pans and zooms a single image inside a canvas for the dark-room view model, and optionally lays
 * a grid adorner over the viewer. One scale transform and one translate transform form a shared
 * group on the image. A mouse drag rewrites the translation, and the wheel only changes the view
 * model's zoom factor; the transforms then follow in OnZoomUpdated, and zoom-to-fit runs in
 * OnImageUpdated. Pan and zoom both clamp the translation so the scaled image always overlaps the
 * canvas centre point. Window_Loaded must record the canvas size before zoom-to-fit, which divides
 * that stored width by the image width.
 */
namespace Prinetix.GelMan.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    using Prinetix.Adorners;
    using Prinetix.GelMan.ViewModels;
    using Prinetix.ImagingSystem;

    /// <summary>
    /// Interaction logic for ImageViewer
    /// </summary>
    public partial class BasicImageViewerSELVEZA : UserControl
    {
        #region Private Fields

        /// <summary>
        /// The grid adorner built by AddGridToElement; it is removed through the layer of
        /// _gridBackground.
        /// </summary>
        private CroppingAdorner _clpGrid;

        /// <summary>
        /// Element the grid is attached to; null means no grid is installed, so it also serves as
        /// the "grid shown" flag.
        /// </summary>
        private FrameworkElement _gridBackground;

        /// <summary>
        /// Translate offset of the image when the current drag began.
        /// </summary>
        private Point origin;

        /// <summary>
        /// Mouse position in canvas coordinates when the current drag began; the pan distance is
        /// measured from it.
        /// </summary>
        private Point start;

        /// <summary>
        /// Holds the scale first and then the translation, so translate offsets are in unscaled
        /// canvas pixels.
        /// </summary>
        private TransformGroup transformGroup;

        private TranslateTransform translateTransform;

        private ScaleTransform zoomTransform;

        /// <summary>
        /// Scale most recently applied to the image; a new grid adorner is built with this value.
        /// </summary>
        private double lastZoom;

        #endregion Private Fields

        #region Public Constructors

        public BasicImageViewerSELVEZA()
        {
            this.InitializeComponent();

            this.translateTransform = new TranslateTransform();
            this.zoomTransform = new ScaleTransform();
            this.transformGroup = new TransformGroup();
            this.transformGroup.Children.Add(this.zoomTransform);
            this.transformGroup.Children.Add(this.translateTransform);

            // All pan and zoom code below changes these two transforms in place rather than
            // creating new ones.
            this.DisplayedImage.RenderTransform = this.transformGroup;

            // Event Handlers to Zoom and Pan
            this.DisplayedImage.MouseWheel += this.image_MouseWheel;
            this.DisplayedImage.MouseLeftButtonDown += this.image_MouseLeftButtonDown;
            this.DisplayedImage.MouseLeftButtonUp += this.image_MouseLeftButtonUp;
            this.DisplayedImage.MouseMove += this.image_MouseMove;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Ends a drag; releasing capture makes image_MouseMove ignore later moves.
        /// </summary>
        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DisplayedImage.ReleaseMouseCapture();
            this.DisplayedImage.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Pans by the mouse distance since the drag began, added to the offset recorded at that
        /// moment.
        /// </summary>
        private void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.DisplayedImage.IsMouseCaptured)
            {
                return;
            }

            var pos = e.MouseDevice.GetPosition(this.canvas);

            var vm = (DarkRoomViewModel)this.DataContext;
            // The clamp uses the view model's zoom, not zoomTransform.ScaleX, so the two are
            // expected to match.
            var zoomFactor = vm.BasicViewerZoomFactor;

            // reset the RenderTransform
            this.DisplayedImage.RenderTransform = this.transformGroup;

            this.translateTransform.X = this.origin.X + (pos.X - this.start.X);
            this.translateTransform.Y = this.origin.Y + (pos.Y - this.start.Y);

            // Panning must be limited by the canvas width, height and image width, height.
            var OriginTranslate = new Point(this.canvas.ActualWidth / 2, this.canvas.ActualHeight / 2);
            // The left edge may lie between centre minus scaled width and the centre: canvas 800
            // wide, image 1000 wide at zoom 0.5 gives X in [-100, 400].
            var MaxPosImageZoom = this.canvas.ActualWidth - OriginTranslate.X - (this.DisplayedImage.Source.Width * zoomFactor);
            // Same limit vertically, so the image's bottom edge never rises above the canvas
            // centre.
            var MaxPosImageZoomY = this.canvas.ActualHeight - OriginTranslate.Y - (this.DisplayedImage.Source.Height * zoomFactor);

            if (this.translateTransform.X > OriginTranslate.X)
            {
                this.translateTransform.X = OriginTranslate.X;
            }
            else if (this.translateTransform.X < MaxPosImageZoom)
            {
                this.translateTransform.X = MaxPosImageZoom;
            }

            if (this.translateTransform.Y > OriginTranslate.Y)
            {
                this.translateTransform.Y = OriginTranslate.Y;
            }
            else if (this.translateTransform.Y < MaxPosImageZoomY)
            {
                this.translateTransform.Y = MaxPosImageZoomY;
            }
        }

        /// <summary>
        /// Starts a drag; a second button-down while captured is ignored so the recorded start is
        /// kept.
        /// </summary>
        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DisplayedImage.IsMouseCaptured)
            {
                return;
            }

            this.DisplayedImage.CaptureMouse();

            this.start = e.GetPosition(this.canvas);
            // The scale has centre (0,0), so the composite matrix offset equals the current
            // translation.
            this.origin.X = this.DisplayedImage.RenderTransform.Value.OffsetX;
            this.origin.Y = this.DisplayedImage.RenderTransform.Value.OffsetY;
            this.DisplayedImage.Cursor = Cursors.ScrollAll;
        }

        /// <summary>
        /// Changes only the zoom factor held by the view model, in steps of 0.1; the transforms are
        /// updated by OnZoomUpdated.
        /// </summary>
        private void image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var p = e.MouseDevice.GetPosition(this.DisplayedImage);
            var m = this.DisplayedImage.RenderTransform.Value;

            var vm = (DarkRoomViewModel)this.DataContext;
            var scaleFactor = 1.0d;
            var minZoomFactor = 1.0;
            // Without a view model there is no image, so the step has nothing to apply to.
            var maxZoomFactor = 2.0;
            if (vm != null)
            {
                scaleFactor = vm.BasicViewerZoomFactor;
                minZoomFactor = vm.BasicViewerMinimumZoom;
                maxZoomFactor = vm.BasicViewerMaximumZoom;
            }

            // Any delta of zero or below zooms out; e.g. 1.95 with maximum 2.0 steps to 2.05 and
            // is clamped to 2.0.
            if (e.Delta > 0)
            {
                scaleFactor += 0.1;
                if (scaleFactor > maxZoomFactor)
                {
                    scaleFactor = maxZoomFactor;
                }

                if (vm != null)
                {
                    vm.BasicViewerZoomFactor = scaleFactor;
                }
            }
            else
            {
                scaleFactor -= 0.1;
                if (scaleFactor < minZoomFactor)
                {
                    scaleFactor = minZoomFactor;
                }

                if (vm != null)
                {
                    vm.BasicViewerZoomFactor = scaleFactor;
                }
            }
        }

        /// <summary>
        /// Zooms about the image centre: half the growth of the scaled size is taken off the
        /// translation, then the pan limits are applied for the new zoom.
        /// </summary>
        private void zoomInOut(double zoomFactor)
        {
            this.DisplayedImage.RenderTransform = this.transformGroup;

            double deltaWidth = 0;
            double deltaHeight = 0;
            // Both deltas use ScaleX as the old scale, since the zoom is always uniform. Image
            // 1000x800, scale 1.0 to 1.2: width grows 200, height 160.
            deltaWidth = (this.DisplayedImage.Source.Width * zoomFactor) - (this.DisplayedImage.Source.Width * this.zoomTransform.ScaleX);
            deltaHeight = (this.DisplayedImage.Source.Height * zoomFactor) - (this.DisplayedImage.Source.Height * this.zoomTransform.ScaleX);

            // Halving gives the 100 and 80 pixel shifts that keep the centre where it was.
            deltaWidth *= 0.5;
            deltaHeight *= 0.5;

            this.translateTransform.X -= deltaWidth;
            this.translateTransform.Y -= deltaHeight;

            // Same clamp as in image_MouseMove, applied with the new zoom factor.
            var OriginTranslate = new Point(this.canvas.ActualWidth / 2, this.canvas.ActualHeight / 2);
            var MaxPosImageZoom = this.canvas.ActualWidth - OriginTranslate.X - (this.DisplayedImage.Source.Width * zoomFactor);
            var MaxPosImageZoomY = this.canvas.ActualHeight - OriginTranslate.Y - (this.DisplayedImage.Source.Height * zoomFactor);

            if (this.translateTransform.X > OriginTranslate.X)
            {
                this.translateTransform.X = OriginTranslate.X;
            }
            else if (this.translateTransform.X < MaxPosImageZoom)
            {
                this.translateTransform.X = MaxPosImageZoom;
            }

            if (this.translateTransform.Y > OriginTranslate.Y)
            {
                this.translateTransform.Y = OriginTranslate.Y;
            }
            else if (this.translateTransform.Y < MaxPosImageZoomY)
            {
                this.translateTransform.Y = MaxPosImageZoomY;
            }

            // The scale is set only after the deltas, which need the old ScaleX.
            this.zoomTransform.ScaleX = zoomFactor;
            this.zoomTransform.ScaleY = zoomFactor;

            // - Store lastZoom
            this.lastZoom = zoomFactor;
        }

        /// <summary>
        /// Stores the canvas size in the view model; zoom-to-fit divides the stored width by the
        /// image width.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var _width = this.canvas.ActualWidth;
            var _height = this.canvas.ActualHeight;
            var vm = (DarkRoomViewModel)this.DataContext;
            if (vm != null)
            {
                vm.BasicViewerWidth = _width;
                vm.BasicViewerHeight = _height;
                vm.ProgressBarBorderHeight = this.ProgressBarBorder.ActualHeight;
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Reattaches the shared transform group so the fields still drive the image if it is
            // shown again.
            this.DisplayedImage.RenderTransform = this.transformGroup;
        }

        #endregion Private Methods

        #region DataTransfer

        /// <summary>
        /// Runs when the bound image changes: syncs the grid with the showGrid toggle, then applies
        /// a pending zoom-to-fit.
        /// </summary>
        private void OnImageUpdated(object sender, DataTransferEventArgs args)
        {
            //--- Draw Grid.
            if (this.showGrid.Visibility == Visibility.Visible)
            {
                this.AddGridToElement(this._BasicViewerSELVEZA, true);
            }
            else
            {
                this.AddGridToElement(this._BasicViewerSELVEZA, false);
            }

            var vm = (DarkRoomViewModel)this.DataContext;
            if (vm != null)
            {
                if (((BaseImagingSystemViewModel)vm.Owner).IsSimulationMode)
                {
                    // Clearing the source in simulation mode also stops the zoom-to-fit below,
                    // which needs a source.
                    this.DisplayedImage.Source = null;
                }

                // Zoom-to-fit is one-shot: IsZoomFit is cleared at the end, so later image updates
                // keep the user's zoom.
                // The dark room shows this viewer too; without clearing IsZoomFit there, every new
                // frame would undo the user's zoom.
                if (vm.IsZoomFit && this.DisplayedImage.Source != null && (vm.Owner.GelManMode == GelManMode.Image || vm.Owner.GelManMode == GelManMode.DarkRoom))
                {
                    double _imageWidth = 1.0;
                    if (vm != null)
                    {
                        // Fits the width: stored width 800 and image 1600 wide give scale 0.5.
                        _imageWidth = vm.BasicViewerWidth / this.DisplayedImage.Source.Width;
                        vm.BasicViewerZoomFactor = _imageWidth;
                    }

                    this.DisplayedImage.RenderTransform = this.transformGroup;
                    this.zoomTransform.ScaleX = _imageWidth;
                    this.zoomTransform.ScaleY = _imageWidth;

                    this.translateTransform.Y = 0;
                    // Centres horizontally by splitting the canvas width the scaled image leaves
                    // unused.
                    this.translateTransform.X = (this.canvas.ActualWidth - (this.DisplayedImage.Source.Width * _imageWidth)) / 2;

                    var _cheight = this.canvas.ActualHeight;
                    var _iheight = this.DisplayedImage.Source.Height;
                    // Image 1200 high at scale 0.5 is 600; in a 500 high canvas Y is -100,
                    // aligning the bottom edge. At 400 high, Y is 50, centring it.
                    if ((_iheight * _imageWidth) < _cheight)
                    {
                        this.translateTransform.Y = (_cheight - (_iheight * _imageWidth)) / 2;
                    }
                    else
                    {
                        this.translateTransform.Y = _cheight - (_iheight * _imageWidth);
                    }

                    this.lastZoom = _imageWidth;

                    vm.IsZoomFit = false;
                }
            }
        }

        /// <summary>
        /// Raised by the ZoomFactor TextBlock binding. The minimum zoom recentres the image; values
        /// above it, up to and including the maximum, zoom about the centre.
        /// </summary>
        private void OnZoomUpdated(object sender, DataTransferEventArgs args)
        {
            var vm = (DarkRoomViewModel)this.DataContext;
            if (vm != null && (vm.Owner.GelManMode == GelManMode.Image || vm.Owner.GelManMode == GelManMode.DarkRoom) && this.DisplayedImage.Source != null)
            {
                // Rounding to ten places lets a value built from repeated 0.1 steps match the
                // minimum despite tiny floating-point error.
                if (Math.Round(vm.BasicViewerZoomFactor, 10) == Math.Round(vm.BasicViewerMinimumZoom, 10))
                {
                    // Reset the Render Transform
                    this.DisplayedImage.RenderTransform = this.transformGroup;

                    // Get Constants
                    var canvasWidth = this.canvas.ActualWidth;
                    var canvasHeight = this.canvas.ActualHeight;
                    var imageWidth = this.DisplayedImage.Source.Width;
                    var imageHeight = this.DisplayedImage.Source.Height;

                    // make sure image fits - use minimum zoom
                    var zoomFactor = vm.BasicViewerMinimumZoom;
                    this.zoomTransform.ScaleX = zoomFactor;
                    this.zoomTransform.ScaleY = zoomFactor;
                    this.lastZoom = zoomFactor;

                    // Center image vertically and horizontally
                    this.translateTransform.X = (canvasWidth - (imageWidth * zoomFactor)) / 2;
                    this.translateTransform.Y = (canvasHeight - (imageHeight * zoomFactor)) / 2;
                }
                else if (vm.BasicViewerZoomFactor <= vm.BasicViewerMaximumZoom && vm.BasicViewerZoomFactor > vm.BasicViewerMinimumZoom)
                {
                    this.zoomInOut(vm.BasicViewerZoomFactor);
                }
            }
        }

        #endregion DataTransfer

        #region Grid

        /// <summary>
        /// Removes the current grid; if no adorner layer is found, _gridBackground stays set and
        /// the grid counts as still shown.
        /// </summary>
        private void RemoveGridFromCur()
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(this._gridBackground);
            if (adornerLayer != null)
            {
                adornerLayer.Remove(this._clpGrid);
                this._gridBackground = null;
            }
        }

        /// <summary>
        /// Keeps at most one grid: with a grid already installed, show=true does nothing, so the
        /// adorner keeps the zoom it was built with.
        /// </summary>
        private void AddGridToElement(FrameworkElement fel, bool show)
        {
            // remove grid in case there is one
            if (this._gridBackground != null && !show)
            {
                this.RemoveGridFromCur();
            }

            if (this._gridBackground == null)
            {
                // An element with zero width has not been laid out yet; nothing is added, and a
                // later image update tries again.
                if (show && fel.ActualWidth > 0)
                {
                    // The multipliers make the rectangle cover the whole element, from (0,0) to
                    // its full width and height.
                    var screenRect = new Rect(fel.ActualWidth * 0, fel.ActualHeight * 0, fel.ActualWidth * 1, fel.ActualHeight * 1);

                    // add grid
                    var al = AdornerLayer.GetAdornerLayer(fel);
                    this._clpGrid = new CroppingAdorner(fel, screenRect, this.lastZoom, true);
                    // Without an adorner layer the new adorner is not added, and _gridBackground
                    // stays null.
                    if (al != null)
                    {
                        al.Add(this._clpGrid);
                        this._gridBackground = fel;
                    }
                }
            }
        }

        // System utilities display
        private void SystemUtilities_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The utilities window opens only for the Chemi application; otherwise the click does
            // nothing.
            var vm = (DarkRoomViewModel)this.DataContext;
            if (vm.Owner.IsChemiApplication)
            {
                // Create Window to display util
                var utilWindow = new SystemUtilitiesWindow
                {
                    DataContext = vm.Owner.SystemUtilities,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ImagingSystemViewModel = vm.Owner
                };

                // launch
                _ = utilWindow.ShowDialog();
            }
        }
        #endregion Grid
    }
}
