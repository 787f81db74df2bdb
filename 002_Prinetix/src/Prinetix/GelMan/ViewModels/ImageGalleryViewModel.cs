using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The gallery page's view model. The system builds one with itself as owner; the gallery view
    /// builds one with itself as dialog provider, which reaches the system built last.
    /// </summary>
    public class ImageGalleryViewModel : ViewModelBase
    {
        private static GelManSystemViewModel _DefaultOwner;

        private GelManSystemViewModel _Owner;
        private IDialogProvider _DialogProvider;
        private bool _IsMarkerApplied;

        public ImageGalleryViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
            _DefaultOwner = owner;
        }

        public ImageGalleryViewModel(IDialogProvider dialogProvider)
        {
            _Owner = _DefaultOwner;
            _DialogProvider = dialogProvider;
            if (_Owner != null && _Owner.ImageGallerySELVEZA != null)
                _Owner.ImageGallerySELVEZA.DialogProvider = dialogProvider;
        }

        public GelManSystemViewModel Owner
        {
            get
            {
                return _Owner;
            }
        }

        public IDialogProvider DialogProvider
        {
            get
            {
                return _DialogProvider;
            }
        }

        public bool IsMarkerApplied
        {
            get
            {
                return _IsMarkerApplied;
            }
            set
            {
                _IsMarkerApplied = value;
                OnPropertyChanged("IsMarkerApplied");
            }
        }
    }
}
