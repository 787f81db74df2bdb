/*
 * Gives the overview pane the active gallery document's ImageSource. It raises its own ImageSource
 * change both when the gallery switches documents and when the current document re-renders. It
 * stays subscribed to one document at a time and moves that subscription on each ActiveDocument
 * change.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The overview pane: a thumbnail of the gallery's active image.
    /// </summary>
    public class ImageOverviewPaneViewModel : ViewModelBase
    {
        private MainWindowViewModel _Gallery;
        private ImageViewModel _Document;

        public ImageOverviewPaneViewModel(MainWindowViewModel gallery)
        {
            _Gallery = gallery;
            _Gallery.PropertyChanged += Gallery_PropertyChanged;
        }

        public BitmapSource ImageSource
        {
            get
            {
                // This is read fresh on every get, so a change notification is all the view needs,
                // and it is null when no document is active.
                return (_Gallery.ActiveDocument != null) ? _Gallery.ActiveDocument.ImageSource : null;
            }
        }

        private void Gallery_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveDocument")
            {
                // The thumbnail also follows each re-render of the active image (levels, crop).
                if (_Document != null)
                    _Document.PropertyChanged -= Document_PropertyChanged;
                _Document = _Gallery.ActiveDocument;
                if (_Document != null)
                    _Document.PropertyChanged += Document_PropertyChanged;
                // This is raised even when the new document is null, so the view then drops the
                // thumbnail.
                OnPropertyChanged("ImageSource");
            }
        }

        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageSource")
                OnPropertyChanged("ImageSource");
        }
    }
}
