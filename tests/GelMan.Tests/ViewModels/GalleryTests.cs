/*
 * Drives MainWindowViewModel through the whole life of a document, with a scripted IDialogProvider
 * standing in for user answers. It covers open, crop, save to the file's own path and close. It
 * also covers a new unnamed document whose save-as is cancelled. The crop test checks that the
 * saved pixels moved with the crop.
 */
using System.Drawing;
using System.IO;
using Prinetix.GelMan.ViewModels;
using SELVEZA.Image;
using TaskDialogInterop;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    [Collection("CommonApplicationData")]
    public class GalleryTests
    {
        /// <summary>
        /// Open always picks OpenPath and save-as always cancels; ErrorMessage fails the test, so
        /// any error report is a failure.
        /// </summary>
        private class Dialogs : IDialogProvider
        {
            public string OpenPath;
            public TaskDialogResult SaveAnswer;

            public bool UserSelectsFileToOpen(out string filePath) { filePath = OpenPath; return true; }
            public bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath) { newFilePath = null; return false; }
            public void ErrorMessage(string msg) { Assert.Fail(msg); }
            public bool QueryCloseModifiedDocument(ImageViewModel document) { return false; }
            public TaskDialogResult QuerySaveModifiedDocument(ImageViewModel document) { return SaveAnswer; }
            public bool QueryCloseApplicationWhenDocumentsModified() { return false; }
        }

        [Fact]
        public void Document_IsOpenedModifiedSavedAndClosed()
        {
            using (DataFolder data = new DataFolder())
            {
                string path = Path.Combine(data.Root, "gel.tif");
                IImage source = new ImageReader().CreateImage(8, 6, 16, ImageKind.GrayScale);
                source.SetData(1234, 2, 3);
                new ImageWriter().Save(source, path, false);

                Dialogs dialogs = new Dialogs { OpenPath = path };
                MainWindowViewModel gallery = new MainWindowViewModel(null) { DialogProvider = dialogs };
                gallery.OpenFileCommand.Execute(null);
                ImageViewModel doc = gallery.ActiveDocument;
                Assert.Equal("gel.tif", doc.FileName);
                Assert.Equal(1, gallery.NumberOfDocuments);
                Assert.False(doc.IsModified);
                Assert.Equal(1234, doc.iImage.GetData(2, 3));

                // The overview thumbnail follows the cropped image.
                int thumbnailUpdates = 0;
                gallery.ImageOverviewPane.PropertyChanged += (s, e) => thumbnailUpdates += e.PropertyName == "ImageSource" ? 1 : 0;
                // The rectangle starts at x 1, y 1 and is 4 wide, 3 high, so the pixel at row 2,
                // column 3 moves to row 1, column 2.
                gallery.Crop(new Rectangle(1, 1, 4, 3));
                Assert.True(doc.IsModified);
                Assert.Equal(1, thumbnailUpdates);
                // With a modified document open and the dialog answering false, the application
                // refuses to close.
                Assert.False(gallery.OnApplicationClosing());

                // Closing a modified document asks to save it (the gallery view's close handler);
                // "Save" writes it to its file, after which closing asks nothing.
                dialogs.SaveAnswer = new TaskDialogResult(TaskDialogSimpleResult.Custom, 0);
                // A modified document returns the dialog's answer; once saved it returns null,
                // meaning nothing to ask.
                Assert.Same(dialogs.SaveAnswer, gallery.QueryCanSaveFile(doc));
                Assert.Equal(path, gallery.SaveFile(doc, false));
                Assert.Null(gallery.QueryCanSaveFile(doc));
                // The argument is passed as false in both tests.
                gallery.CloseAllFiles(false);
                Assert.Null(gallery.ActiveDocument);

                IImage saved = new ImageReader().Load(path);
                Assert.Equal(4, saved.Width);
                Assert.Equal(3, saved.Height);
                Assert.Equal(1234, saved.GetData(1, 2));
            }
        }

        [Fact]
        public void SaveFile_WithoutAPathAsksAndCancelLeavesItUnsaved()
        {
            using (new DataFolder())
            {
                MainWindowViewModel gallery = new MainWindowViewModel(null) { DialogProvider = new Dialogs() };
                IImage image = new ImageReader().CreateImage(4, 4, 16, ImageKind.GrayScale);
                image.FileName = "Standard";
                gallery.NewFile(image, "01022024 1030");
                ImageViewModel doc = gallery.ActiveDocument;
                // A new document's name is the given time string, an underscore, and the image's
                // FileName.
                Assert.Equal("01022024 1030_Standard", doc.FileName);
                Assert.True(doc.IsModified);
                // With no path, save-as is asked for, and the cancelled answer gives an empty
                // string and leaves the document modified.
                Assert.Equal(string.Empty, gallery.SaveFile(doc, false));
                Assert.True(doc.IsModified);

                gallery.CloseAllFiles(false);
                Assert.Equal(0, gallery.NumberOfDocuments);
            }
        }
    }
}
