/*
 * Keeps the gallery's open images as ImageViewModel entries in an observable list, with at most
 * one active entry, and moves images into and out of that list. Captures come in through NewFile
 * or NewImage, which may first write them to disk through SaveToCaptureFolder. OpenFile reads a
 * file the user picks, and both routes end in AddDocument, which makes the new entry active.
 * SaveFile writes one document and clears its modified flag. Closing goes through RemoveDocument,
 * which picks the next active entry and disposes the image. Every question goes through
 * DialogProvider: when it is null, closing and exiting proceed without asking, and actions that
 * need a path stop.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

using SELVEZA.Image;
using TaskDialogInterop;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The gallery's document manager: the open images, opening, saving and closing them, and the
    /// auto save of new captures into the user's capture folder.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private GelManSystemViewModel _Owner;
        /// <summary>
        /// The open documents; CollectionChanged raises NumberOfDocuments so the count binding
        /// follows every add and remove.
        /// </summary>
        private ObservableCollection<ImageViewModel> _Documents = new ObservableCollection<ImageViewModel>();
        private ImageViewModel _ActiveDocument;
        private IDialogProvider _DialogProvider;
        private ImageOverviewPaneViewModel _ImageOverviewPane;
        private AnnotationViewModel _Annotation;

        private RelayCommand _OpenFileCommand;
        private RelayCommand _SaveFileCommand;
        private RelayCommand _SaveAllCommand;
        private RelayCommand _PrintCommand;
        private RelayCommand _CropCommand;

        public MainWindowViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
            // Subscribed once for the lifetime of this view model.
            _Documents.CollectionChanged += (s, e) => OnPropertyChanged("NumberOfDocuments");
            _ImageOverviewPane = new ImageOverviewPaneViewModel(this);
            _Annotation = new AnnotationViewModel(this);
        }

        public GelManSystemViewModel Owner
        {
            get { return _Owner; }
        }

        public ObservableCollection<ImageViewModel> Documents
        {
            get { return _Documents; }
        }

        public ImageViewModel ActiveDocument
        {
            get { return _ActiveDocument; }
            set
            {
                if (_ActiveDocument != value)
                {
                    // The field is set before the panel flags are copied, so the toggle setters'
                    // writes and re-render go to the new document rather than the previous one.
                    _ActiveDocument = value;
                    // On the gallery page the display toggles show the state of the image now active.
                    if (value != null && _Owner != null && _Owner.GelManMode == GelManMode.ImageGallerySELVEZA)
                    {
                        _Owner.ImageProcessing.EnableSaturation = value.AcquireState.SaturationEnabled;
                        _Owner.ImageProcessing.EnableNegativeImage = value.AcquireState.NegativeDisplay;
                        _Owner.ImageProcessing.EnableAutoContrast = value.AcquireState.AutoContrast;
                    }
                    OnPropertyChanged("ActiveDocument");
                }
            }
        }

        public int NumberOfDocuments
        {
            get { return _Documents.Count; }
        }

        public IDialogProvider DialogProvider
        {
            get { return _DialogProvider; }
            set { _DialogProvider = value; }
        }

        public AnnotationViewModel Annotation
        {
            get { return _Annotation; }
        }

        public ImageOverviewPaneViewModel ImageOverviewPane
        {
            get { return _ImageOverviewPane; }
        }

        private UserProfileViewModel CurrentUser
        {
            // Null when the owner or its user settings are missing; auto save is then off, and the
            // capture folder falls back to the data folder.
            get { return (_Owner != null && _Owner.UserSettings != null) ? _Owner.UserSettings.CurrentUser : null; }
        }

        #region Opening documents

        /// <summary>
        /// Opens a captured image as a new document, saving it first when the user has auto save.
        /// </summary>
        public void NewFile(IImage image, string prefix)
        {
            // With auto save, the document opens already saved with a path and unmodified;
            // otherwise it has no path and is marked modified, so closing asks. A write failure
            // throws out of NewFile before the document is added.
            string path = null;
            if (CurrentUser != null && CurrentUser.IsAutoSaveEnabled)
                path = SaveToCaptureFolder(image, prefix);
            AddDocument(image, path, DocumentName(image, prefix), path == null);
        }

        /// <summary>
        /// Opens a new image of the given user (simulation and preview frames) like NewFile.
        /// </summary>
        public void NewImage(string userName, IImage image, string prefix)
        {
            NewFile(image, prefix);
        }

        /// <summary>
        /// Saves a captured image into the user's capture folder without opening it.
        /// </summary>
        public void SaveAndCloseFile(IImage image, string prefix)
        {
            // The caller hands the image over; it is disposed once the file has been written.
            SaveToCaptureFolder(image, prefix);
            image.Dispose();
        }

        /// <summary>
        /// Asks for a file and opens it; read errors are shown through the dialog provider.
        /// </summary>
        public void OpenFile()
        {
            string path;
            if (_DialogProvider == null || !_DialogProvider.UserSelectsFileToOpen(out path))
                return;
            try
            {
                // Any exception from reading or adding is shown as a message, and no document is
                // added.
                IImage image = new ImageReader().Load(path);
                AddDocument(image, path, Path.GetFileName(path), false);
            }
            catch (Exception ex)
            {
                _DialogProvider.ErrorMessage("Cannot open " + path + ":\n" + ex.Message);
            }
        }

        private ImageViewModel AddDocument(IImage image, string path, string name, bool modified)
        {
            ImageViewModel document = new ImageViewModel(this, image, path, name);
            document.IsModified = modified;
            // The document is added to the list before it becomes active, so the ActiveDocument
            // setter and bindings find it in Documents.
            _Documents.Add(document);
            ActiveDocument = document;
            return document;
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the document to its file, asking for one when it has none or for save as.
        /// Returns the path, or "" when the user cancelled or the save failed.
        /// </summary>
        public string SaveFile(ImageViewModel document, bool saveAs)
        {
            string path = document.FilePath;
            if (saveAs || string.IsNullOrEmpty(path))
            {
                if (_DialogProvider == null || !_DialogProvider.UserSelectsNewFilePath(document.FileName, out path))
                    return string.Empty;
                // A default extension is added only when none was given: "gel" becomes "gel.tif",
                // while "gel.png" is passed to the writer unchanged.
                if (Path.GetExtension(path) == string.Empty)
                    path += ".tif";
            }
            try
            {
                new ImageWriter().Save(document.iImage, path, false);
            }
            catch (Exception ex)
            {
                if (_DialogProvider != null)
                    _DialogProvider.ErrorMessage("Cannot save " + path + ":\n" + ex.Message);
                return string.Empty;
            }
            // The path and the modified flag change only after a successful write; on failure the
            // document keeps its old path and stays modified.
            document.FilePath = path;
            document.IsModified = false;
            return path;
        }

        /// <summary>
        /// Null when the document has no unsaved change, else the user's answer to save it.
        /// </summary>
        public TaskDialogResult QueryCanSaveFile(ImageViewModel document)
        {
            // Null also when no dialog provider is set, which callers treat the same as nothing to
            // save.
            if (!document.IsModified || _DialogProvider == null)
                return null;
            return _DialogProvider.QuerySaveModifiedDocument(document);
        }

        /// <summary>
        /// Writes the image as a TIFF into the user's capture folder, named from the user's auto
        /// save prefix, the capture prefix and the image name; returns the path.
        /// </summary>
        private string SaveToCaptureFolder(IImage image, string prefix)
        {
            UserProfileViewModel user = CurrentUser;
            // Folder choice: with no user, DataFolderPath\Images; with a user who has no capture
            // path, the per-user default; otherwise the user's path. CreateDirectory does nothing
            // if the folder already exists.
            string folder = (user == null) ? Path.Combine(UserSettingsViewModel.DataFolderPath, "Images")
                : string.IsNullOrEmpty(user.CapturedImgPath) ? UserSettingsViewModel.DefaultCapturedImagePath(user.UserName)
                : user.CapturedImgPath;
            Directory.CreateDirectory(folder);

            string name = DocumentName(image, prefix);
            // Example: auto save prefix "LAB", capture prefix "UV" and image file "gel1.tif" give
            // the name "LAB_UV_gel1".
            if (user != null && !string.IsNullOrEmpty(user.UserAutoSavePrefix))
                name = user.UserAutoSavePrefix + "_" + name;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            string path = Path.Combine(folder, name + ".tif");
            // Finds the first free name: if "LAB_UV_gel1.tif" exists it tries "LAB_UV_gel1
            // (1).tif", then "(2)", and so on.
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, name + " (" + i + ").tif");

            new ImageWriter().Save(image, path, false);
            return path;
        }

        private static string DocumentName(IImage image, string prefix)
        {
            // An image without a file name is called "Image"; the extension is dropped, and a
            // non-empty prefix is joined with '_'.
            string name = string.IsNullOrEmpty(image.FileName) ? "Image" : Path.GetFileNameWithoutExtension(image.FileName);
            return string.IsNullOrEmpty(prefix) ? name : prefix + "_" + name;
        }

        #endregion

        #region Closing

        /// <summary>
        /// Closes every document; with prompt, a modified one stays open unless the user agrees.
        /// </summary>
        public void CloseAllFiles(bool prompt)
        {
            // Iterates over a copy because RemoveDocument changes _Documents, and changing an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            foreach (ImageViewModel document in new ObservableCollection<ImageViewModel>(_Documents))
            {
                // Without a prompt or without a provider, modified documents are closed unsaved.
                if (prompt && document.IsModified && _DialogProvider != null && !_DialogProvider.QueryCloseModifiedDocument(document))
                    continue;
                RemoveDocument(document);
            }
            // Forces a collection after the released images so their memory is reclaimed right
            // away.
            GC.Collect();
        }

        private void RemoveDocument(ImageViewModel document)
        {
            // The document is removed first, so the fallback picks the last remaining one.
            // ReleaseMemory runs last, after the ActiveDocument setter may have read the new
            // active document's state.
            _Documents.Remove(document);
            if (ActiveDocument == document)
                ActiveDocument = (_Documents.Count > 0) ? _Documents[_Documents.Count - 1] : null;
            document.ReleaseMemory();
        }

        /// <summary>
        /// False when documents are unsaved and the user does not want to exit.
        /// </summary>
        public bool OnApplicationClosing()
        {
            // The first modified document triggers one question for all of them; its answer is
            // returned without checking the rest.
            foreach (ImageViewModel document in _Documents)
            {
                if (document.IsModified)
                    return _DialogProvider == null || _DialogProvider.QueryCloseApplicationWhenDocumentsModified();
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Crops the active image to a rectangle in image pixels.
        /// </summary>
        public void Crop(System.Drawing.Rectangle rect)
        {
            ImageViewModel document = ActiveDocument;
            if (document == null)
                return;
            // Clips the rectangle to the image: (-10, 5, 100, 50) on a 64 by 64 image becomes (0,
            // 5, 64, 50). A rectangle fully outside the image leaves zero size and nothing is
            // cropped.
            rect.Intersect(new System.Drawing.Rectangle(0, 0, document.iImage.Width, document.iImage.Height));
            if (rect.Width > 0 && rect.Height > 0)
                document.ReplaceImage(document.iImage.CopyRect(rect));
        }

        private void Print()
        {
            if (ActiveDocument == null)
                return;
            System.Windows.Controls.PrintDialog dlg = new System.Windows.Controls.PrintDialog();
            // ShowDialog returns bool?, and != true treats both false and null as cancel.
            if (dlg.ShowDialog() != true)
                return;
            // A WPF Image control stretches uniformly by default, so laying it out to the
            // printable area scales the picture to fit while keeping its aspect ratio.
            System.Windows.Controls.Image visual = new System.Windows.Controls.Image();
            visual.Source = ActiveDocument.ImageSource;
            System.Windows.Size size = new System.Windows.Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight);
            visual.Measure(size);
            visual.Arrange(new System.Windows.Rect(size));
            dlg.PrintVisual(visual, ActiveDocument.FileName);
        }

        #region Commands

        public ICommand OpenFileCommand
        {
            get
            {
                if (_OpenFileCommand == null)
                    _OpenFileCommand = new RelayCommand(p => OpenFile(), null);
                return _OpenFileCommand;
            }
        }

        public ICommand SaveFileCommand
        {
            get
            {
                if (_SaveFileCommand == null)
                    _SaveFileCommand = new RelayCommand(p => SaveFile(ActiveDocument, false), p => ActiveDocument != null);
                return _SaveFileCommand;
            }
        }

        public ICommand SaveAllCommand
        {
            get
            {
                if (_SaveAllCommand == null)
                    _SaveAllCommand = new RelayCommand(p =>
                    {
                        foreach (ImageViewModel document in _Documents)
                        {
                            // Only modified documents are saved. Each one without a path asks for
                            // one, and cancelling skips that document only.
                            if (document.IsModified)
                                SaveFile(document, false);
                        }
                    }, p => _Documents.Count > 0);
                return _SaveAllCommand;
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                if (_PrintCommand == null)
                    _PrintCommand = new RelayCommand(p => Print(), p => ActiveDocument != null);
                return _PrintCommand;
            }
        }

        public ICommand CropCommand
        {
            get
            {
                if (_CropCommand == null)
                    _CropCommand = new RelayCommand(p =>
                    {
                        // The can-execute check guarantees p is a Rect; the int casts truncate, so
                        // X 10.7 and Width 20.9 become 10 and 20.
                        System.Windows.Rect r = (System.Windows.Rect)p;
                        Crop(new System.Drawing.Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height));
                    }, p => ActiveDocument != null && p is System.Windows.Rect);
                return _CropCommand;
            }
        }

        #endregion
    }
}
