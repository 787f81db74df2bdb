/*
 * Hosts the image gallery: a docking host whose active document is an ImageViewModel, plus a
 * histogram toggle that copies that document's pixels into byte buffers. UpdateImage rebuilds the
 * active image from new bytes of the same size and pixel format. The class also implements
 * IDialogProvider with file pickers, message boxes and a save/don't save/cancel task dialog. The
 * constructor passes this instance to its ImageGalleryViewModel, and the docking handlers use that
 * view model's DialogProvider when asking whether to save a closing document. The dock layout is
 * restored when the host loads and is written back only when window closing goes ahead.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using Microsoft.Win32;
using AvalonDock;
using AvalonDockMVVM;
using Prinetix.CameraLib;
using Prinetix.WPF.Controls;
using Prinetix.LevelsLogic;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
	/// <summary>
	/// Interaction logic for ImageGalleryPanelSELVEZA.xaml
	/// </summary>
	public partial class ImageGalleryPanelSELVEZA : UserControl, IDialogProvider
	{
       #region data members
        /// <summary>
        /// Raw pixel bytes of the active image, filled by getRGB; they keep their old contents when
        /// the active image is null.
        /// </summary>
        private byte[] origRgb;
        /// <summary>
        /// Output buffer for remapped pixels, allocated by LoadHisto at the same length as origRgb.
        /// </summary>
        private byte[] modRgb;
        private HistoRemap histoRemap;

        /// <summary>
        /// Limits used by SetBitmapSize to shrink decoded images; both must be above zero for its
        /// ratios to mean anything.
        /// </summary>
        private int maxGridHeight;  // control the size of the bitmap loaded 
        private int maxGridWidth;

        /// <summary>
        /// Image last read by getRGB; CloneOrigBms takes its size, DPI and format from it, so
        /// getRGB must run first.
        /// </summary>
        private BitmapSource origBitmapSource;
        private byte[] resizedRgb;

        public MainWindowViewModel mainImageViewModel;
        public ImageGalleryViewModel imageGalleryViewModel; 

        /// <summary>
        /// Saved layout kept beside the executable; it is read when the dock host loads and
        /// rewritten when the window closes.
        /// </summary>
        private static readonly string LayoutFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyLayoutFile.xml");
        /// <summary>
        /// Manifest resource name of the built-in layout, used only when no saved layout file
        /// exists.
        /// </summary>
        private static readonly string DefaultLayoutResourceName = "Prinetix.GelMan.UI.Resources.DefaultLayoutFile.xml";

       #endregion

        #region Constructor
        public ImageGalleryPanelSELVEZA()
        {
            this.InitializeComponent();

            // The view model receives this control, which implements IDialogProvider.
            this.imageGalleryViewModel = new ImageGalleryViewModel(this);

            this.histoRemap = new HistoRemap();

        }

        #endregion

        #region Histogram
        private void _HistogramButton_Checked(object sender, RoutedEventArgs e)
        {
            // Toggles ShowHistogram on the active document, loading pixel data only when turning
            // it on.
            if (((ImageViewModel)this.avalonDockHost.ActiveDocument).ShowHistogram == false)
            {
                // With no image the histogram flag is still set, but no pixel buffers are read.
                if (((ImageViewModel)this.avalonDockHost.ActiveDocument).ImageSource != null)
                {
                    LoadHisto();
                }
                ((ImageViewModel)this.avalonDockHost.ActiveDocument).ShowHistogram = true;
            }
            else
            {
                ((ImageViewModel)this.avalonDockHost.ActiveDocument).ShowHistogram = false;
            }
        }

        /// <summary>
        /// Fills origRgb from the active image and allocates an empty modRgb of equal length for
        /// remapped output.
        /// </summary>
        private void LoadHisto()
        {
            this.origRgb = this.getRGB();
            this.modRgb = new byte[origRgb.Length];
        }

        /// <summary>
        /// Also sets origBitmapSource, which becomes null when the document has no image; in that
        /// case the previous origRgb is returned unchanged.
        /// </summary>
        public byte[] getRGB()
        {
            origBitmapSource = ((ImageViewModel)this.avalonDockHost.ActiveDocument).ImageSource;
            if (origBitmapSource != null)
            {
                origRgb = GetRgbData(origBitmapSource);
            }

            return origRgb;
        }

        private static byte[] GetRgbData(BitmapSource bms)
        {
            // Bytes per pixel are rounded up with no row padding; a 100-pixel-wide Bgr32 image
            // gives 100 * 4 = 400 bytes per row, and a 24-bit one gives 300.
            int stride = bms.PixelWidth * ((bms.Format.BitsPerPixel + 7) / 8);
            int byteCount = stride * bms.PixelHeight;
            byte[] rgbBytes = new byte[byteCount];
            bms.CopyPixels(rgbBytes, stride, 0);

            return rgbBytes;
        }

        /// <summary>
        /// Sets only one decode dimension, so the other is scaled to keep the aspect ratio. With
        /// limits of 600 high and 800 wide, a 1200x1000 (height x width) image gives ratios of 2
        /// and 1.25, so DecodePixelHeight becomes 600. Images within both limits are left alone.
        /// </summary>
        private void SetBitmapSize(BitmapImage rbm, double pixHeight, double pixWidth)
        {
            
            double heightDivider = pixHeight / this.maxGridHeight;
            double widthDivider = pixWidth / this.maxGridWidth;

            if (heightDivider > 1 && widthDivider > 1)
            {
                if (heightDivider > widthDivider)
                {
                    rbm.DecodePixelHeight = this.maxGridHeight;
                }
                else
                {
                    rbm.DecodePixelWidth = this.maxGridWidth;
                }
            }
            else
                if (heightDivider > 1 && widthDivider <= 1)
            {
                rbm.DecodePixelHeight = this.maxGridHeight;
            }
            else
                    if (widthDivider > 1 && heightDivider <= 1)
            {
                rbm.DecodePixelWidth = this.maxGridWidth;
            }
        }
         //Set up the background worker to do the remapping
        
        private void BckgrndRemapImageArray(object sender, DoWorkEventArgs args)
        {
            // Worker argument must be a RemapImageArgs; the remap writes into the caller's ModRgb
            // array, which is then handed back as the result.
            RemapImageArgs rmArgs = (RemapImageArgs)args.Argument;
            HistoRemap remap = rmArgs.Remap;
            remap.RemapImageArray(rmArgs.OrigRgb, rmArgs.ModRgb);
            // return result to main thread
            args.Result = rmArgs.ModRgb;
        }

        private void BckgrndRemapImageArrayCompleted(object sender,
           RunWorkerCompletedEventArgs args)
        {
        }
        /// <summary>
        /// Rebuilds the active document's image from new bytes, keeping its width, height, DPI and
        /// pixel format.
        /// </summary>
        public void UpdateImage(byte[] newRgbData)
        {

            BitmapSource b = ((ImageViewModel)this.avalonDockHost.ActiveDocument).ImageSource;
            int stride = b.PixelWidth * ((b.Format.BitsPerPixel + 7) / 8);
            int byteCount = stride * b.PixelHeight;
            int bmwidth = b.PixelWidth;
            int bmheight = b.PixelHeight;
            double dpiX = b.DpiX;
            double dpiY = b.DpiY;
            PixelFormat pf = b.Format;

            // Data whose length does not match stride times height is ignored, for example bytes
            // taken from a differently sized image.
            if (newRgbData.Length != byteCount)
            {
                return;
            }

            BitmapSource newBitmapSource = BitmapSource.Create(
                  bmwidth, bmheight, dpiX, dpiY, pf, null
                  , newRgbData, stride);

            ((ImageViewModel)this.avalonDockHost.ActiveDocument).ImageSource = BitmapSource2BitmapImage(newBitmapSource);
        }

        /// <summary>
        /// Converts the image through JPEG encoding, which is lossy, so the pixels read back can
        /// differ slightly from those passed in.
        /// </summary>
        BitmapImage BitmapSource2BitmapImage(BitmapSource bts)
        {
            JpegBitmapEncoder bje_tmp = new JpegBitmapEncoder();
            MemoryStream ms_tmp = new MemoryStream();
            BitmapImage bim_tmp = new BitmapImage();
            bje_tmp.Frames.Add(BitmapFrame.Create(bts));
            bje_tmp.Save(ms_tmp);

            bim_tmp.BeginInit();
            // ToArray copies the encoded bytes, so the image reads from its own stream and ms_tmp
            // can be closed.
            bim_tmp.StreamSource = new MemoryStream(ms_tmp.ToArray()); ;
            bim_tmp.EndInit();
            ms_tmp.Close();
            return bim_tmp;
        }


        /// <summary>
        /// Builds a bitmap from new bytes using the stored original's geometry and format; it
        /// relies on getRGB having set origBitmapSource.
        /// </summary>
        private BitmapSource CloneOrigBms(byte[] newRgbData)
        {
            int stride = origBitmapSource.PixelWidth * ((origBitmapSource.Format.BitsPerPixel + 7) / 8);
            BitmapSource newBitmapSource = BitmapSource.Create(
                  origBitmapSource.PixelWidth,
                 origBitmapSource.PixelHeight,
                  origBitmapSource.DpiX,
                  origBitmapSource.DpiY,
                  origBitmapSource.Format,
                  null
                  , newRgbData
                  , stride);

            return newBitmapSource;
        }
        #endregion


 
        #region IDialogProvider Implementation

        /// <summary>
        /// Cancelling or closing the dialog gives null, which yields a null path and false.
        /// </summary>
        public bool UserSelectsFileToOpen(out string filePath)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                filePath = dlg.FileName;
                return true;
            }
            else
            {
                filePath = null;
                return false;
            }
        }

        /// <summary>
        /// The dialog opens prefilled with the old path.
        /// </summary>
        public bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = oldFilePath;
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                newFilePath = dlg.FileName;
                return true;
            }
            else
            {
                // On cancel the path is empty rather than null, unlike UserSelectsFileToOpen.
                newFilePath = String.Empty;
                return false;
            }
        }

        public void ErrorMessage(string msg)
        {
            MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Returns true only when the user answers Yes to discarding unsaved changes.
        /// </summary>
        public bool QueryCloseModifiedDocument(ImageViewModel document)
        {
            string msg = document.FileName + " has been modified but not saved.\nDo you really want to close it?";

            MessageBoxResult res = MessageBox.Show(
                msg,
                "File modified but not saved",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            return (res == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Button order fixes CustomButtonResult: 0 is Save, 1 Don't save and 2 Cancel, which
        /// avalonDockHost_DocumentClosing checks.
        /// </summary>
        public TaskDialogInterop.TaskDialogResult QuerySaveModifiedDocument(ImageViewModel document)
        {
            TaskDialogInterop.TaskDialogResult res = TaskDialogInterop.TaskDialog.Show(
                new TaskDialogInterop.TaskDialogOptions
                {
                    Owner = Window.GetWindow(this),
                    Title = "File modified...",
                    MainInstruction = "The file is modified but not saved...",
                    Content = string.Format("Do you want to save changes to {0}?", document.FileName),
                    CustomButtons = new string[] { "&Save", "Do&n't save", "&Cancel" },
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                    AllowDialogCancellation = true,
                });

            return res;
        }

        /// <summary>
        /// Returns true only on Yes; the message does not say which files are modified.
        /// </summary>
        public bool QueryCloseApplicationWhenDocumentsModified()
        {
            string msg = "1 or more open files have been modified but not saved.\nDo you really want to exit?";
            MessageBoxResult res = MessageBox.Show(
                msg, "File(s) modified but not saved", MessageBoxButton.YesNo);

            return (res == MessageBoxResult.Yes);
        }

        #endregion

        #region avalonDockHost Event Handlers
        /// <summary>
        /// The saved file has priority; the embedded default is used only when no file exists.
        /// </summary>
        private void avalonDockHost_AvalonDockLoaded(object sender, EventArgs e)
        {
            // Restore layout from file if it exists
            if (File.Exists(LayoutFileName))
            {
                this.avalonDockHost.DockingManager.RestoreLayout(LayoutFileName);
                Assembly assem = this.GetType().Assembly;

                string[] s = assem.GetManifestResourceNames();
            }
            else
            {
                // Otherwise restore the default docking layout from embedded resource stream
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                using (Stream defaultDockingLayoutStream = currentAssembly.GetManifestResourceStream(DefaultLayoutResourceName))
                {
                    // If the resource is missing, no layout is restored and the host keeps its
                    // markup layout.
                    if (defaultDockingLayoutStream != null)
                        this.avalonDockHost.DockingManager.RestoreLayout(defaultDockingLayoutStream);
                }
            }
        }

        /// <summary>
        /// DataContext must be a MainWindowViewModel, or the cast throws before any prompt is
        /// shown.
        /// </summary>
        private void avalonDockHost_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            ImageViewModel document = (ImageViewModel)e.Document;
            MainWindowViewModel vm = (MainWindowViewModel)this.DataContext;

            // The gallery is given this panel's dialog provider before it is asked about saving.
            vm.Owner.ImageGallerySELVEZA.DialogProvider = imageGalleryViewModel.DialogProvider;

            TaskDialogInterop.TaskDialogResult dResult = vm.Owner.ImageGallerySELVEZA.QueryCanSaveFile( document);
            // A null result skips all prompts and the document is closed and released.
            if (dResult != null)
            {
                // Both a dismissed dialog and the Cancel button keep the document open.
                if (dResult.Result == TaskDialogInterop.TaskDialogSimpleResult.Cancel || dResult.CustomButtonResult == 2)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // if save button pressed then save file.
                    if (dResult.CustomButtonResult == 0)
                    {
                        // Save is treated as failed when no path comes back, for example when the
                        // save dialog was cancelled, and the close is then cancelled.
                        string filePath = vm.SaveFile(document, false);
                        if (string.IsNullOrEmpty(filePath))
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }
            // Remove the document from the list of opened documents
            vm.Owner.ImageGallerySELVEZA.Documents.Remove(document);
            // This is just for memory optimizing demonstration
            document.ReleaseMemory();
            document = null;
            // Forces a collection right after the document's memory is released and it is removed
            // from the gallery.
            GC.Collect();
        }


        /// <summary>
        /// Cancels the close when the gallery's OnApplicationClosing returns false.
        /// </summary>
        public void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.imageGalleryViewModel.Owner.ImageGallerySELVEZA.OnApplicationClosing() == false)
            {
                e.Cancel = true;
                return;
            }
            // Layout is saved only after closing is confirmed, so a cancelled exit leaves the file
            // unchanged.
            this.avalonDockHost.DockingManager.SaveLayout(LayoutFileName);

        }
        #endregion


    }
}
