/*
 * Wraps one gallery image together with its display state, which is read from the image's own data
 * each time AcquireState is used. ImageSource is a render cache: the getter renders from the image
 * and that state when the cache is empty. UpdateImageSource, ReplaceImage, BlackWhiteGammaCommand
 * and ReleaseMemory all empty it. The manual black, white and gamma values are parsed from the
 * state once, in the constructor. The view then edits them as fields, and only
 * BlackWhiteGammaCommand writes them back. After ReleaseMemory the image is null, so AcquireState
 * and the constructor's kind of reads throw, and ImageSource returns null.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using SELVEZA.Image;

using Prinetix.Imaging.Processing;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// One open gallery document: the image, its display state (AcquireState) and the view's zoom
    /// and levels. The display image is rendered when first read after a change.
    /// </summary>
    public class ImageViewModel : ViewModelBase
    {
        /// <summary>
        /// The document manager that created this document; exposed through Owner.
        /// </summary>
        private MainWindowViewModel _Owner;
        private IImage _iImage;
        private string _FilePath;
        private string _DocumentName;
        private bool _IsModified;

        // Holds a BitmapSource; typed object so the class loads where WPF is absent.
        private object _ImageSource;

        /// <summary>
        /// Zoom starts at 1.0 between limits of 0.1 and 10.0; ImageProcessingViewModel.Zoom clamps
        /// to MinimumZoom and MaximumZoom.
        /// </summary>
        private double _ZoomLevel = 1.0;
        private double _MinimumZoom = 0.1;
        private double _MaximumZoom = 10.0;
        private double _CanvasWidth;
        private double _CanvasHeight;
        private bool _IsLoaded;
        private bool _ShowHistogram;
        private bool _IsMarkerApplied;
        private bool _ShowApplyMarkerControl;
        private bool _IsCropEnabled;
        private bool _ShowManualContrast;
        /// <summary>
        /// Working values bound to the manual-contrast controls; they reach AcquireState only
        /// through BlackWhiteGammaCommand.
        /// </summary>
        private int _BlackValue;
        private int _WhiteValue;
        private double _GammaValue = 1.0;
        private double[] _Histogram;

        private RelayCommand _ResetContrastCommand;

        public ImageViewModel(MainWindowViewModel owner, IImage image, string filePath, string documentName)
        {
            _Owner = owner;
            _iImage = image;
            _FilePath = filePath;
            _DocumentName = documentName;

            // Reading AcquireState casts the image's Data to ImageData, so the image must be
            // non-null and carry ImageData, or construction throws.
            AcquireState state = AcquireState;
            // A missing or non-numeric black value becomes 0. The white value defaults to
            // MaximumLevel and is capped there, so "70000" on 16-bit data becomes 65535, and "300"
            // on 8-bit data becomes 255.
            _BlackValue = ParseInt(state.BlackValue, 0);
            _WhiteValue = Math.Min(ParseInt(state.WhiteValue, MaximumLevel), MaximumLevel);
            double gamma;
            // Parsed with the invariant culture to match how BlackWhiteGammaCommand writes it:
            // "1.5" reads as 1.5 under any system culture, and unparsable text falls back to 1.0.
            _GammaValue = double.TryParse(state.GammaValue, NumberStyles.Float, CultureInfo.InvariantCulture, out gamma) ? gamma : 1.0;
        }

        public MainWindowViewModel Owner
        {
            get { return _Owner; }
        }

        public IImage iImage
        {
            get { return _iImage; }
        }

        /// <summary>
        /// The file the document was opened from or last saved to; null while never saved.
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                _FilePath = value;
                OnPropertyChanged("FilePath");
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// The name shown on the document's tab.
        /// </summary>
        public string FileName
        {
            // An unsaved document shows the name it was given, and a saved one shows its file name
            // with extension; the FilePath setter raises FileName for this reason.
            get { return string.IsNullOrEmpty(_FilePath) ? _DocumentName : Path.GetFileName(_FilePath); }
        }

        public bool IsModified
        {
            get { return _IsModified; }
            set { _IsModified = value; OnPropertyChanged("IsModified"); }
        }

        /// <summary>
        /// The display state kept with the image: auto contrast, negative, saturation and levels.
        /// </summary>
        public AcquireState AcquireState
        {
            get { return ((ImageData)_iImage.Data).Info.AcquireState; }
        }

        public BitmapSource ImageSource
        {
            get
            {
                // Lazy render on first read after a reset; once the image has been released, the
                // getter keeps returning null.
                if (_ImageSource == null && _iImage != null)
                    _ImageSource = Render();
                return (BitmapSource)_ImageSource;
            }
            set
            {
                _ImageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        private BitmapSource Render()
        {
            // The GDI bitmap exists only for the conversion and is disposed when the using block
            // ends.
            using (Bitmap bitmap = new UpdateImage().UpdateDisplayImage(_iImage, AcquireState))
            {
                return Utility.Bitmap2BitmapImage(bitmap);
            }
        }

        /// <summary>
        /// Drops the rendered image so that the next read renders it from the current state.
        /// </summary>
        public void UpdateImageSource()
        {
            // The notification makes bindings read ImageSource again, and that read performs the
            // render; without it the view would keep showing the old bitmap.
            _ImageSource = null;
            OnPropertyChanged("ImageSource");
        }

        /// <summary>
        /// Replaces the image (after a crop), keeping the display state.
        /// </summary>
        public void ReplaceImage(IImage image)
        {
            ((ImageData)image.Data).Info.AcquireState = AcquireState;
            // The state is copied onto the new image first, because AcquireState reads it from
            // whichever image is current. The old image is then disposed, so the caller must not
            // use it afterwards.
            _iImage.Dispose();
            _iImage = image;
            // Marking the document modified makes closing and exiting ask before the crop is lost.
            IsModified = true;
            UpdateImageSource();
        }

        /// <summary>
        /// Applies the manual black, white and gamma values to the display (the pixels stay).
        /// </summary>
        public void BlackWhiteGammaCommand()
        {
            AcquireState state = AcquireState;
            // Manual levels switch auto contrast off in the state; the side panel's
            // EnableAutoContrast flag is not touched here.
            state.AutoContrast = false;
            state.BlackValue = _BlackValue.ToString(CultureInfo.InvariantCulture);
            state.WhiteValue = _WhiteValue.ToString(CultureInfo.InvariantCulture);
            // Stored as invariant strings, e.g. gamma 0.8 as "0.8", so the constructor's parsing
            // reads them back under any culture.
            state.GammaValue = _GammaValue.ToString(CultureInfo.InvariantCulture);
            UpdateImageSource();
        }

        /// <summary>
        /// Puts black, white and gamma back to the image's full range (0, MaximumLevel, 1) and re-renders.
        /// </summary>
        public ICommand ResetContrastCommand
        {
            get
            {
                if (_ResetContrastCommand == null)
                    _ResetContrastCommand = new RelayCommand(p =>
                    {
                        // Going through the setters notifies the controls before the values are
                        // applied; on 16-bit data the values become 0, 65535 and 1.0.
                        BlackValue = 0;
                        WhiteValue = MaximumLevel;
                        GammaValue = 1.0;
                        BlackWhiteGammaCommand();
                    }, null);
                return _ResetContrastCommand;
            }
        }

        public void ReleaseMemory()
        {
            // Clears the cache without notification and disposes the image; the document must
            // already be out of the list, since any later read of AcquireState throws.
            _ImageSource = null;
            if (_iImage != null)
            {
                _iImage.Dispose();
                _iImage = null;
            }
        }

        /// <summary>
        /// The image's full-scale level: 255 for 8-bit, 65535 for 16-bit data.
        /// </summary>
        public int MaximumLevel
        {
            // Computed from the current image on each read, so it follows the image after
            // ReplaceImage.
            get { return ImageProcessingHelper.MaxValue(_iImage); }
        }

        public int BlackValue
        {
            get { return _BlackValue; }
            set { _BlackValue = value; OnPropertyChanged("BlackValue"); }
        }

        public int WhiteValue
        {
            get { return _WhiteValue; }
            set { _WhiteValue = value; OnPropertyChanged("WhiteValue"); }
        }

        public double GammaValue
        {
            get { return _GammaValue; }
            set { _GammaValue = value; OnPropertyChanged("GammaValue"); }
        }

        public double ZoomLevel
        {
            get { return _ZoomLevel; }
            set
            {
                // Notifies only on an actual change, so setting the same clamped zoom again raises
                // nothing.
                if (_ZoomLevel != value)
                {
                    _ZoomLevel = value;
                    OnPropertyChanged("ZoomLevel");
                }
            }
        }

        public double MinimumZoom
        {
            get { return _MinimumZoom; }
            set { _MinimumZoom = value; OnPropertyChanged("MinimumZoom"); }
        }

        public double MaximumZoom
        {
            get { return _MaximumZoom; }
            set { _MaximumZoom = value; OnPropertyChanged("MaximumZoom"); }
        }

        public double CanvasWidth
        {
            get { return _CanvasWidth; }
            set { _CanvasWidth = value; OnPropertyChanged("CanvasWidth"); }
        }

        public double CanvasHeight
        {
            get { return _CanvasHeight; }
            set { _CanvasHeight = value; OnPropertyChanged("CanvasHeight"); }
        }

        public bool IsLoaded
        {
            get { return _IsLoaded; }
            set { _IsLoaded = value; OnPropertyChanged("IsLoaded"); }
        }

        public bool ShowHistogram
        {
            get { return _ShowHistogram; }
            set
            {
                _ShowHistogram = value;
                // The histogram is computed only when the flag is turned on; it is not refreshed
                // when the image changes, and turning the flag off keeps the old array.
                if (value && _iImage != null)
                    Histogram = ComputeHistogram();
                OnPropertyChanged("ShowHistogram");
            }
        }

        /// <summary>
        /// The image's levels in 256 bins, each as a percentage of the fullest bin; filled when
        /// ShowHistogram turns on.
        /// </summary>
        public double[] Histogram
        {
            get { return _Histogram; }
            private set { _Histogram = value; OnPropertyChanged("Histogram"); }
        }

        private double[] ComputeHistogram()
        {
            // Folds the level counts into 256 bins with bin = v * 256 / counts.Length: 256 levels
            // map one to one, while 65536 levels put 256 consecutive levels in each bin (levels
            // 256 to 511 land in bin 1). The product is computed in long so it cannot overflow
            // int.
            int[] counts = UpdateImage.LevelCounts(_iImage);
            double[] bins = new double[256];
            for (int v = 0; v < counts.Length; v++)
                bins[(long)v * bins.Length / counts.Length] += counts[v];
            // The floor of 1.0 avoids dividing by zero when every bin is empty. Otherwise the
            // fullest bin becomes 100, so bins of 50 and 200 become 25 and 100.
            double top = Math.Max(1.0, bins.Max());
            return bins.Select(b => 100.0 * b / top).ToArray();
        }

        public bool IsMarkerApplied
        {
            get { return _IsMarkerApplied; }
            set { _IsMarkerApplied = value; OnPropertyChanged("IsMarkerApplied"); }
        }

        public bool ShowApplyMarkerControl
        {
            get { return _ShowApplyMarkerControl; }
            set { _ShowApplyMarkerControl = value; OnPropertyChanged("ShowApplyMarkerControl"); }
        }

        public bool IsCropEnabled
        {
            get { return _IsCropEnabled; }
            set { _IsCropEnabled = value; OnPropertyChanged("IsCropEnabled"); }
        }

        public bool ShowManualContrast
        {
            get { return _ShowManualContrast; }
            set { _ShowManualContrast = value; OnPropertyChanged("ShowManualContrast"); }
        }

        private static int ParseInt(string text, int defaultValue)
        {
            int value;
            // Parses with the invariant culture; null, empty or non-numeric text returns the
            // default.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
