using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Prinetix.Adorners
{
    /// <summary>
    /// Draws over an element either a crop rectangle, which the user moves by dragging inside it
    /// and resizes by its corner thumbs, with the area outside it shaded; or, when isGrid is set,
    /// a fixed grid over the rectangle that takes no mouse input. The rectangle is in the element's
    /// own coordinates, which the adorner layer scales with the element; zoom is that scale, and
    /// lines and thumbs are divided by it so that they keep their size on screen.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        private const double ThumbSize = 10.0;
        private const int GridCells = 4;

        private readonly double _zoom;
        private readonly bool _isGrid;
        private readonly VisualCollection _visuals;
        private readonly Thumb _moveThumb;
        private readonly Thumb _topLeft;
        private readonly Thumb _topRight;
        private readonly Thumb _bottomLeft;
        private readonly Thumb _bottomRight;
        private Rect _rect;

        public CroppingAdorner(FrameworkElement adornedElement, Rect rect, double zoom, bool isGrid)
            : base(adornedElement)
        {
            this._rect = rect;
            // Before the first zoom a viewer may pass 0; the element is then drawn at scale 1.
            this._zoom = zoom > 0 ? zoom : 1.0;
            this._isGrid = isGrid;
            this._visuals = new VisualCollection(this);
            if (isGrid)
            {
                this.IsHitTestVisible = false;
                return;
            }
            this._moveThumb = this.AddThumb(Cursors.SizeAll, Brushes.Transparent, (s, e) => this.Move(e.HorizontalChange, e.VerticalChange));
            this._topLeft = this.AddThumb(Cursors.SizeNWSE, Brushes.White, (s, e) => this.DragEdges(e.HorizontalChange, e.VerticalChange, 0, 0));
            this._topRight = this.AddThumb(Cursors.SizeNESW, Brushes.White, (s, e) => this.DragEdges(0, e.VerticalChange, e.HorizontalChange, 0));
            this._bottomLeft = this.AddThumb(Cursors.SizeNESW, Brushes.White, (s, e) => this.DragEdges(e.HorizontalChange, 0, 0, e.VerticalChange));
            this._bottomRight = this.AddThumb(Cursors.SizeNWSE, Brushes.White, (s, e) => this.DragEdges(0, 0, e.HorizontalChange, e.VerticalChange));
        }

        /// <summary>Raised after the user has moved or resized the rectangle.</summary>
        public event RoutedEventHandler CropChanged;

        /// <summary>The crop rectangle in the element's coordinates.</summary>
        public Rect ClippingRectangle
        {
            get { return this._rect; }
        }

        public int XStart { get; private set; }

        public int YStart { get; private set; }

        public int CropWidth { get; private set; }

        public int CropHeight { get; private set; }

        /// <summary>Takes XStart, YStart, CropWidth and CropHeight from the rectangle, truncated.</summary>
        public void SetRectanglePara()
        {
            this.XStart = (int)this._rect.X;
            this.YStart = (int)this._rect.Y;
            this.CropWidth = (int)this._rect.Width;
            this.CropHeight = (int)this._rect.Height;
        }

        protected override int VisualChildrenCount
        {
            get { return this._visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this._visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (!this._isGrid)
            {
                double half = ThumbSize / this._zoom / 2;
                this._moveThumb.Arrange(this._rect);
                this._topLeft.Arrange(new Rect(this._rect.Left - half, this._rect.Top - half, 2 * half, 2 * half));
                this._topRight.Arrange(new Rect(this._rect.Right - half, this._rect.Top - half, 2 * half, 2 * half));
                this._bottomLeft.Arrange(new Rect(this._rect.Left - half, this._rect.Bottom - half, 2 * half, 2 * half));
                this._bottomRight.Arrange(new Rect(this._rect.Right - half, this._rect.Bottom - half, 2 * half, 2 * half));
            }
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(this._isGrid ? Brushes.Yellow : Brushes.White, 1.0 / this._zoom);
            if (this._isGrid)
            {
                for (int i = 0; i <= GridCells; i++)
                {
                    double x = this._rect.Left + this._rect.Width * i / GridCells;
                    double y = this._rect.Top + this._rect.Height * i / GridCells;
                    drawingContext.DrawLine(pen, new Point(x, this._rect.Top), new Point(x, this._rect.Bottom));
                    drawingContext.DrawLine(pen, new Point(this._rect.Left, y), new Point(this._rect.Right, y));
                }
                return;
            }
            // Shade what the crop leaves out.
            Geometry outside = new CombinedGeometry(GeometryCombineMode.Exclude,
                new RectangleGeometry(new Rect(this.AdornedElement.RenderSize)), new RectangleGeometry(this._rect));
            drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), null, outside);
            drawingContext.DrawRectangle(null, pen, this._rect);
        }

        /// <summary>
        /// Only the thumbs take the mouse; the shading and lines let it through to the element,
        /// so panning and zooming work around the crop.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }

        private Thumb AddThumb(Cursor cursor, Brush fill, DragDeltaEventHandler onDrag)
        {
            FrameworkElementFactory face = new FrameworkElementFactory(typeof(Border));
            face.SetValue(Border.BackgroundProperty, fill);
            face.SetValue(Border.BorderBrushProperty, fill == Brushes.Transparent ? Brushes.Transparent : Brushes.Black);
            face.SetValue(Border.BorderThicknessProperty, new Thickness(1.0 / this._zoom));
            Thumb thumb = new Thumb { Cursor = cursor, Template = new ControlTemplate(typeof(Thumb)) { VisualTree = face } };
            thumb.DragDelta += onDrag;
            this._visuals.Add(thumb);
            return thumb;
        }

        /// <summary>Moves the named edges, keeping them inside the element and at least a thumb apart.</summary>
        private void DragEdges(double dLeft, double dTop, double dRight, double dBottom)
        {
            Size bounds = this.AdornedElement.RenderSize;
            double min = ThumbSize / this._zoom;
            double left = Clamp(this._rect.Left + dLeft, 0, this._rect.Right - min);
            double top = Clamp(this._rect.Top + dTop, 0, this._rect.Bottom - min);
            double right = Clamp(this._rect.Right + dRight, left + min, bounds.Width);
            double bottom = Clamp(this._rect.Bottom + dBottom, top + min, bounds.Height);
            this.SetRect(new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top)));
        }

        /// <summary>Shifts the rectangle, keeping it inside the element.</summary>
        private void Move(double dx, double dy)
        {
            Size bounds = this.AdornedElement.RenderSize;
            double x = Clamp(this._rect.X + dx, 0, bounds.Width - this._rect.Width);
            double y = Clamp(this._rect.Y + dy, 0, bounds.Height - this._rect.Height);
            this.SetRect(new Rect(x, y, this._rect.Width, this._rect.Height));
        }

        private void SetRect(Rect rect)
        {
            this._rect = rect;
            this.InvalidateArrange();
            this.InvalidateVisual();
            this.CropChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>Limits value to low..high; low wins when they cross.</summary>
        private static double Clamp(double value, double low, double high)
        {
            return Math.Max(low, Math.Min(high, value));
        }
    }
}
