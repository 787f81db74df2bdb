/*
 * Backs the apply-marker panel: the user picks a marker name from ItemList into SelectedItem.
 * Applying it looks up the owner's marker images with the same file name, ignoring case. The
 * active gallery image is inverted and averaged with each matching marker of equal size. Each
 * result opens as a new gallery document flagged as marker-applied; a size mismatch shows an error
 * instead. The close command only hides the panel on the active document.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Every command reads _Owner, so only the constructor taking a GelManSystemViewModel gives a
    /// working instance.
    /// </summary>
    public class ApplyMarkerViewModel : ViewModelBase
    {
        #region Members

        private GelManSystemViewModel _Owner;

        #region RelayCommands

        private RelayCommand _CloseApplyMarkerCtrlCommand;
        private RelayCommand _ApplyMarkerCommand;
        #endregion

        #endregion Members

        #region Properties
        string _SelectedItem = String.Empty;
        /// <summary>
        /// Starts as an empty collection so bindings never see null until replaced through
        /// ItemList.
        /// </summary>
        ObservableCollection<string> _ItemList = new ObservableCollection<string>();

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyMarkerViewModel"/> class.
        /// </summary>
        public ApplyMarkerViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
           
        }

        public ApplyMarkerViewModel()
        {
    
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the owner  of this view model
        /// </summary>
        public GelManSystemViewModel Owner
        {
            get
            {
                return _Owner;
            }
        }

        public string SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                if (_SelectedItem != value)
                {
                    _SelectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public ObservableCollection<string> ItemList
        {
            get { return _ItemList; }
            set
            {
                if (_ItemList != value)
                {
                    _ItemList = value;
                    OnPropertyChanged("ItemList");
                }
            }
        }

        public ICommand CloseApplyMarkerCtrlCommand
        {
            get
            {
                if (_CloseApplyMarkerCtrlCommand == null)
                {
                    _CloseApplyMarkerCtrlCommand = new RelayCommand(ExecuteCloseApplyMarkerCtrlCommand, null);
                }
                return _CloseApplyMarkerCtrlCommand;
            }
        }

        private void ExecuteCloseApplyMarkerCtrlCommand(Object Parameter)
        {
            // Only hides the panel; no image or marker state is changed.
            _Owner.ImageGallerySELVEZA.ActiveDocument.ShowApplyMarkerControl = false;
        }
        #endregion

        #region Commands
        public ICommand ApplyMarkerCommand
        {
            get
            {
                if (_ApplyMarkerCommand == null)
                {
                    _ApplyMarkerCommand = new RelayCommand(ExecuteApplyMarkerCommand, CanExecuteApplyMarkerCommand);
                }
                return _ApplyMarkerCommand;
            }
        }

        /// <summary>
        /// Applies the selected marker image to the active image
        /// </summary>
        /// <param name="parameter"></param>
        protected void ExecuteApplyMarkerCommand(Object parameter)
        {           
            
            // A null or empty selection makes the command do nothing.
            if (!String.IsNullOrEmpty(SelectedItem))
            {
                // Taken once: each applied marker opens a new active document, and every match is
                // applied to the original image, not to an earlier result.
                SELVEZA.Image.IImage img = this.Owner.ImageGallerySELVEZA.ActiveDocument.iImage;
                for (int i=0; i < _Owner.MarkerImageList.Count; i++)
                {
                    // File names match case-insensitively, so "Ladder.tif" and "ladder.TIF" are
                    // the same marker; the loop does not stop at the first match.
                    if (String.Equals(SelectedItem, _Owner.MarkerImageList[i].FileName, StringComparison.OrdinalIgnoreCase))
                    {
                        SELVEZA.Image.IImage marker = _Owner.MarkerImageList[i];
                        
                        // Dimensions must match exactly, for example a 1024×768 marker on a
                        // 1024×768 image; a 1024×1024 marker gives the error box instead.
                        if (marker.Width == img.Width && marker.Height == img.Height)
                        {
                            SELVEZA.Image.IImage invertedImg = Imaging.Processing.ImageProcessingHelper.InvertImagePixels(img);
                            Imaging.Processing.ImageArithmetic arith = new Imaging.Processing.ImageArithmetic();
                            // The inverted image, not the original, is averaged with the marker
                            // pixel by pixel.
                            SELVEZA.Image.IImage averageImg = arith.Average(ref marker, ref invertedImg);

                            // The result takes a clone of the source image's metadata.
                            SELVEZA.Image.SELVEZAImageMetadata md = img.ImageMetadata.Clone() as SELVEZA.Image.SELVEZAImageMetadata;
                            averageImg.ImageMetadata = md;

                            // Hidden before NewFile, because after NewFile ActiveDocument refers
                            // to the new result document, which the next line flags.
                            _Owner.ImageGallerySELVEZA.ActiveDocument.ShowApplyMarkerControl = false;
                            _Owner.ImageGallerySELVEZA.NewFile(averageImg,String.Empty);
                            _Owner.ImageGallerySELVEZA.ActiveDocument.IsMarkerApplied = true;
                            _Owner.ImageGallery.IsMarkerApplied = true;
                        }
                        else
                        {
                            string messageBoxCaption = "Apply marker error...";
                            string messageBoxText = "Cannot apply marker on the selected image." + Environment.NewLine +
                                          "The current selected image and the selected marker image are of different size.";

                            System.Windows.MessageBox.Show(messageBoxText,messageBoxCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                }           
               
            }
        }

        /// <summary>
        /// Check if ApplyMarker Command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected bool CanExecuteApplyMarkerCommand(Object parameter)
        {
            // Enabled whenever the owner has at least one marker image, even if nothing is
            // selected yet.
            if (_Owner.MarkerImageList.Count > 0)
                return true;
            else
                return false;
        }
        #endregion
    }
}
