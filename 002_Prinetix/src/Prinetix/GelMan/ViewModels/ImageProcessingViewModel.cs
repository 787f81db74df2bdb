/*
 * Sends each display toggle and zoom step to one of two targets, chosen by reading the owner's
 * mode at every call: the gallery's active document or the dark room. A toggle setter stores its
 * flag and raises change notification. It then hands ApplyDisplayState two delegates, and only the
 * one for the current target runs. For a document, the flag goes into its AcquireState and the
 * cached image is dropped. For the dark room, the flag goes onto the dark room, and a still image
 * is rendered again from those flags. Zoom multiplies the target's level by 1.25 or 0.8 and clamps
 * it to the target's own limits.
 */
using System;
using System.Drawing;
using System.Windows.Input;

using SELVEZA.Image;

using Prinetix.Imaging.Processing;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The side panel's display toggles and buttons. On the gallery page they act on the active
    /// document, elsewhere on the dark room; a toggle re-renders the image it changes.
    /// </summary>
    public class ImageProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// The system view model whose mode, gallery, dark room and live flag are read on every
        /// toggle and zoom; it is used without a null check, so it must be non-null.
        /// </summary>
        private GelManSystemViewModel _Owner;
        /// <summary>
        /// Mirror the panel's check boxes; on the gallery page, switching the active document sets
        /// the three display flags from that document's state.
        /// </summary>
        private bool _EnableSaturation;
        private bool _EnableNegativeImage;
        private bool _EnableAutoContrast;
        private bool _IsLiveEnabled;
        private bool _ShowImageInfo;

        private RelayCommand _LiveCommand;
        private RelayCommand _ZoomInCommand;
        private RelayCommand _ZoomOutCommand;

        public ImageProcessingViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public bool EnableSaturation
        {
            get { return _EnableSaturation; }
            set
            {
                // An equal value stops here, with no notification and no re-render. When the
                // gallery switches documents, a flag that differs passes and writes the new
                // document's own value back into it, which re-renders it once.
                if (_EnableSaturation == value)
                    return;
                _EnableSaturation = value;
                OnPropertyChanged("EnableSaturation");
                // Both lambdas capture value, but ApplyDisplayState invokes only the one that
                // matches the current mode.
                ApplyDisplayState(s => s.SaturationEnabled = value, d => d.IsSaturated = value);
            }
        }

        public bool EnableNegativeImage
        {
            get { return _EnableNegativeImage; }
            set
            {
                if (_EnableNegativeImage == value)
                    return;
                _EnableNegativeImage = value;
                OnPropertyChanged("EnableNegativeImage");
                ApplyDisplayState(s => s.NegativeDisplay = value, d => d.IsNegative = value);
            }
        }

        public bool EnableAutoContrast
        {
            get { return _EnableAutoContrast; }
            set
            {
                if (_EnableAutoContrast == value)
                    return;
                _EnableAutoContrast = value;
                OnPropertyChanged("EnableAutoContrast");
                ApplyDisplayState(s => s.AutoContrast = value, d => d.IsAutoContrast = value);
            }
        }

        /// <summary>
        /// Live and image-info flags only store and notify; unlike the display toggles, they
        /// trigger no rendering.
        /// </summary>
        public bool IsLiveEnabled
        {
            get { return _IsLiveEnabled; }
            set { _IsLiveEnabled = value; OnPropertyChanged("IsLiveEnabled"); }
        }

        public bool ShowImageInfo
        {
            get { return _ShowImageInfo; }
            set { _ShowImageInfo = value; OnPropertyChanged("ShowImageInfo"); }
        }

        /// <summary>
        /// Writes one toggle into the active document's state or the dark room, and re-renders.
        /// </summary>
        private void ApplyDisplayState(Action<AcquireState> toDocument, Action<DarkRoomViewModel> toDarkRoom)
        {
            // In gallery mode with no active document, the toggle is kept only in this view
            // model's field and nothing is rendered.
            if (_Owner.GelManMode == GelManMode.ImageGallerySELVEZA)
            {
                ImageViewModel document = _Owner.ImageGallerySELVEZA.ActiveDocument;
                if (document != null)
                {
                    // The state is written before UpdateImageSource, because that call only drops
                    // the cached bitmap and the next read of ImageSource renders from the state as
                    // it is then.
                    toDocument(document.AcquireState);
                    document.UpdateImageSource();
                }
                return;
            }

            // Every mode other than the gallery, setup included, targets the dark room.
            DarkRoomViewModel darkRoom = _Owner.DarkRoom;
            if (darkRoom == null)
                return;
            toDarkRoom(darkRoom);
            // Live frames pick the toggles up themselves; a still image is rendered again here.
            if (darkRoom.IImage != null && !_Owner.IsLiveMode)
                RenderDarkRoom(darkRoom);
        }

        /// <summary>
        /// Builds a fresh AcquireState holding only the dark room's three flags; every other field
        /// keeps the value AcquireState's constructor gives it, so no levels carry over from a
        /// document.
        /// </summary>
        private static void RenderDarkRoom(DarkRoomViewModel darkRoom)
        {
            AcquireState state = new AcquireState();
            state.SaturationEnabled = darkRoom.IsSaturated;
            state.NegativeDisplay = darkRoom.IsNegative;
            state.AutoContrast = darkRoom.IsAutoContrast;
            // The intermediate bitmap is disposed when the using block ends, after it has been
            // converted for the view.
            using (Bitmap bitmap = new UpdateImage().UpdateDisplayImage(darkRoom.IImage, state))
            {
                darkRoom.ImageSource = Utility.Bitmap2BitmapImage(bitmap);
            }
        }

        /// <summary>
        /// Worked example with the document's default limits 0.1 to 10: level 2.0 zooms in to 2.5;
        /// level 9.0 zooms in to 11.25, which is clamped to 10; level 0.12 zooms out to 0.096,
        /// which is clamped to 0.1.
        /// </summary>
        private void Zoom(double factor)
        {
            if (_Owner.GelManMode == GelManMode.ImageGallerySELVEZA)
            {
                ImageViewModel document = _Owner.ImageGallerySELVEZA.ActiveDocument;
                if (document != null)
                    document.ZoomLevel = Math.Max(document.MinimumZoom, Math.Min(document.MaximumZoom, document.ZoomLevel * factor));
            }
            else if (_Owner.DarkRoom != null)
            {
                DarkRoomViewModel darkRoom = _Owner.DarkRoom;
                darkRoom.BasicViewerZoomFactor = Math.Max(darkRoom.BasicViewerMinimumZoom,
                    Math.Min(darkRoom.BasicViewerMaximumZoom, darkRoom.BasicViewerZoomFactor * factor));
            }
        }

        public ICommand LiveCommand
        {
            get
            {
                // Created once on first read and reused. The action flips the dark room's live
                // mode and reads _Owner.DarkRoom without a null check, so the dark room must exist
                // in the two modes the can-execute check allows.
                if (_LiveCommand == null)
                    _LiveCommand = new RelayCommand(p => _Owner.DarkRoom.EnableLiveMode = !_Owner.DarkRoom.EnableLiveMode,
                        p => _Owner.GelManMode == GelManMode.DarkRoom || _Owner.GelManMode == GelManMode.Setup);
                return _LiveCommand;
            }
        }

        public ICommand ZoomInCommand
        {
            get
            {
                if (_ZoomInCommand == null)
                    _ZoomInCommand = new RelayCommand(p => Zoom(1.25), null);
                return _ZoomInCommand;
            }
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                if (_ZoomOutCommand == null)
                    _ZoomOutCommand = new RelayCommand(p => Zoom(1 / 1.25), null);
                return _ZoomOutCommand;
            }
        }
    }
}
