/*
 * Drives AnnotationViewModel through MainWindowViewModel on blank 200 × 100 16-bit images. It
 * checks lane and molecular-weight labels, aligning, restyling, deleting and undoing the
 * selection, labels kept per image, and drawing the labels into the pixels on Done. Each test runs
 * inside a DataFolder, and the collection keeps these tests from running in parallel.
 */
using System;
using System.Linq;
using Prinetix.GelMan.ViewModels;
using SELVEZA.Image;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    [Collection("CommonApplicationData")]
    public class AnnotationTests
    {
        private static void OpenImage(MainWindowViewModel gallery, string name)
        {
            // Every pixel starts at 0, so any non-zero value after Done was drawn by the labels.
            IImage image = new ImageReader().CreateImage(200, 100, 16, ImageKind.GrayScale);
            image.FileName = name;
            gallery.NewFile(image, "01022024 1030");
        }

        [Fact]
        public void Labels_AreAddedAlignedRestyledDeletedAndUndoneOnTheActiveImage()
        {
            using (new DataFolder())
            {
                MainWindowViewModel gallery = new MainWindowViewModel(null);
                AnnotationViewModel annotation = gallery.Annotation;
                // With no image open, lane labels cannot be added.
                Assert.False(annotation.LanesCommand.CanExecute(null));
                OpenImage(gallery, "Gel");

                annotation.LaneCount = 4;
                annotation.LanesCommand.Execute(null);
                Assert.True(annotation.IsAnnotating);
                Assert.Equal(new[] { "1", "2", "3", "4" }, annotation.Annotations.Select(a => a.Text));
                // Four lanes over a width of 200 are 50 apart, centred at 25, 75, 125 and 175.
                Assert.Equal(new[] { 25.0, 75, 125, 175 }, annotation.Annotations.Select(a => a.X));

                annotation.MolecularWeight = "50 kDa";
                annotation.MolecularCommand.Execute(null);
                AnnotationItem mw = annotation.Annotations[4];
                Assert.Equal("50 kDa", mw.Text);
                // The molecular-weight label is appended after the lane labels, at index 4, and
                // sits at Y 50 on this 100-high image.
                Assert.Equal(50, mw.Y);

                // Nothing selected: the label commands are off.
                Assert.False(annotation.VAlignCommand.CanExecute(null));
                annotation.Annotations[1].IsSelected = true;
                mw.IsSelected = true;
                annotation.VAlignCommand.Execute(null);
                // Vertical alignment gives the selected weight label the X of selected lane label
                // "2", 75; horizontal alignment then matches its Y.
                Assert.Equal(75, mw.X);
                annotation.HAlignCommand.Execute(null);
                Assert.Equal(annotation.Annotations[1].Y, mw.Y);

                annotation.FontFamily = "Courier New";
                annotation.FontSize = 12;
                annotation.FontCommand.Execute(null);
                Assert.Equal("Courier New", mw.FontFamily);
                // Restyling reaches only selected labels; label "1" keeps the default Arial.
                Assert.Equal("Arial", annotation.Annotations[0].FontFamily);

                annotation.DeleteCommand.Execute(null);
                // Both selected labels, "2" and the weight label, are removed.
                Assert.Equal(new[] { "1", "3", "4" }, annotation.Annotations.Select(a => a.Text));

                // Undo steps back one change at a time: the delete, then the font.
                annotation.UndoCommand.Execute(null);
                Assert.Equal(5, annotation.Annotations.Count);
                Assert.Equal("Courier New", annotation.Annotations[4].FontFamily);
                annotation.UndoCommand.Execute(null);
                Assert.Equal("Arial", annotation.Annotations[4].FontFamily);

                // Another image has its own labels; the first keeps its own.
                ImageViewModel first = gallery.ActiveDocument;
                OpenImage(gallery, "Other");
                // The new image starts with no labels and nothing to undo.
                Assert.Empty(annotation.Annotations);
                Assert.False(annotation.UndoCommand.CanExecute(null));
                gallery.ActiveDocument = first;
                Assert.Equal(5, annotation.Annotations.Count);

                annotation.DoneCommand.Execute(null);
                Assert.False(annotation.IsAnnotating);
                // Done ends annotating and leaves no label selected.
                Assert.DoesNotContain(annotation.Annotations, a => a.IsSelected);
            }
        }

        [Fact]
        public void Done_DrawsTheLabelsIntoTheImageAndMarksItModified()
        {
            using (new DataFolder())
            {
                MainWindowViewModel gallery = new MainWindowViewModel(null);
                AnnotationViewModel annotation = gallery.Annotation;
                OpenImage(gallery, "Gel");
                ImageViewModel document = gallery.ActiveDocument;
                document.IsModified = false;
                IImage image = document.iImage;

                // Labels "1" at (50, 10) and "2" at (150, 10), 20 pixels high.
                annotation.LaneCount = 2;
                annotation.FontSize = 20;
                annotation.LanesCommand.Execute(null);
                annotation.DoneCommand.Execute(null);

                // Looks for any non-zero pixel in the 20 × 20 square whose top-left corner is (x,
                // y): rows y to y + 19, columns x to x + 19.
                Func<int, int, bool> inked = (x, y) => Enumerable.Range(y, 20).Any(r => Enumerable.Range(x, 20).Any(c => image.GetData(r, c) > 0));
                Assert.True(inked(50, 10));
                Assert.True(inked(150, 10));
                // The gap between and below the labels stays blank.
                Assert.False(inked(90, 60));
                Assert.True(document.IsModified);
                // Once drawn into the image, the labels are cleared from the list.
                Assert.Empty(annotation.Annotations);
            }
        }
    }
}
