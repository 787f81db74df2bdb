using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;

using SELVEZA.Image;

using Prinetix.Imaging.Processing;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// One text label drawn over an image. X, Y and FontSize are in image pixels.
    /// </summary>
    public class AnnotationItem : ViewModelBase
    {
        private string _Text;
        private double _X;
        private double _Y;
        private string _FontFamily;
        private double _FontSize;
        private bool _IsSelected;

        public string Text
        {
            get { return _Text; }
            set { _Text = value; OnPropertyChanged("Text"); }
        }

        public double X
        {
            get { return _X; }
            set { _X = value; OnPropertyChanged("X"); }
        }

        public double Y
        {
            get { return _Y; }
            set { _Y = value; OnPropertyChanged("Y"); }
        }

        public string FontFamily
        {
            get { return _FontFamily; }
            set { _FontFamily = value; OnPropertyChanged("FontFamily"); }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; OnPropertyChanged("FontSize"); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        internal AnnotationItem Copy()
        {
            return new AnnotationItem { Text = _Text, X = _X, Y = _Y, FontFamily = _FontFamily, FontSize = _FontSize, IsSelected = _IsSelected };
        }
    }

    /// <summary>
    /// Text annotations on the active gallery image: numbered lane labels, molecular-weight labels,
    /// alignment, font, undo and delete. Each document keeps its own labels and undo history.
    /// </summary>
    public class AnnotationViewModel : ViewModelBase
    {
        #region Members

        private readonly MainWindowViewModel _Owner;

        // Weak keys, so a closed document is not kept alive by its labels.
        private readonly ConditionalWeakTable<object, AnnotationSet> _Sets = new ConditionalWeakTable<object, AnnotationSet>();

        private bool _IsAnnotating;
        private int _LaneCount = 10;
        private string _MolecularWeight = "kDa";
        private string _FontFamily = "Arial";
        private double _FontSize = 48;

        private RelayCommand _LanesCommand;
        private RelayCommand _MolecularCommand;
        private RelayCommand _HAlignCommand;
        private RelayCommand _VAlignCommand;
        private RelayCommand _FontCommand;
        private RelayCommand _UndoCommand;
        private RelayCommand _DeleteCommand;
        private RelayCommand _DoneCommand;

        #endregion

        #region Constructor

        public AnnotationViewModel(MainWindowViewModel owner)
        {
            _Owner = owner;
            if (_Owner != null)
            {
                // The labels shown follow the active document.
                _Owner.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActiveDocument")
                    {
                        OnPropertyChanged("Annotations");
                    }
                };
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True from the first added label until Done; labels can be selected and moved only then.
        /// </summary>
        public bool IsAnnotating
        {
            get { return _IsAnnotating; }
            set { _IsAnnotating = value; OnPropertyChanged("IsAnnotating"); }
        }

        /// <summary>Number of lane labels the Lanes command adds.</summary>
        public int LaneCount
        {
            get { return _LaneCount; }
            set { _LaneCount = value; OnPropertyChanged("LaneCount"); }
        }

        /// <summary>Text of the label the Molecular command adds.</summary>
        public string MolecularWeight
        {
            get { return _MolecularWeight; }
            set { _MolecularWeight = value; OnPropertyChanged("MolecularWeight"); }
        }

        /// <summary>Font of new labels; the Font command applies it to the selected ones.</summary>
        public string FontFamily
        {
            get { return _FontFamily; }
            set { _FontFamily = value; OnPropertyChanged("FontFamily"); }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; OnPropertyChanged("FontSize"); }
        }

        /// <summary>Labels of the active document, or null when no document is open.</summary>
        public ObservableCollection<AnnotationItem> Annotations
        {
            get
            {
                AnnotationSet set = CurrentSet();
                return set == null ? null : set.Items;
            }
        }

        #endregion

        #region Commands

        public ICommand LanesCommand
        {
            get { return _LanesCommand ?? (_LanesCommand = new RelayCommand(p => AddLanes(), p => HasDocument())); }
        }

        public ICommand MolecularCommand
        {
            get { return _MolecularCommand ?? (_MolecularCommand = new RelayCommand(p => AddMolecularWeight(), p => HasDocument())); }
        }

        public ICommand HAlignCommand
        {
            get { return _HAlignCommand ?? (_HAlignCommand = new RelayCommand(p => Align(true), p => HasSelection())); }
        }

        public ICommand VAlignCommand
        {
            get { return _VAlignCommand ?? (_VAlignCommand = new RelayCommand(p => Align(false), p => HasSelection())); }
        }

        public ICommand FontCommand
        {
            get { return _FontCommand ?? (_FontCommand = new RelayCommand(p => ApplyFont(), p => HasSelection())); }
        }

        public ICommand UndoCommand
        {
            get { return _UndoCommand ?? (_UndoCommand = new RelayCommand(p => Undo(), p => CurrentSet() != null && CurrentSet().History.Count > 0)); }
        }

        public ICommand DeleteCommand
        {
            get { return _DeleteCommand ?? (_DeleteCommand = new RelayCommand(p => DeleteSelected(), p => HasSelection())); }
        }

        public ICommand DoneCommand
        {
            get { return _DoneCommand ?? (_DoneCommand = new RelayCommand(p => Done(), null)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds LaneCount labels "1".."n" spread evenly across the top of the image.
        /// </summary>
        public void AddLanes()
        {
            AnnotationSet set = CurrentSet();
            if (set == null || _LaneCount < 1)
            {
                return;
            }

            double width = ImageWidth();
            set.Save();
            for (int i = 0; i < _LaneCount; i++)
            {
                set.Items.Add(NewItem((i + 1).ToString(), width * (i + 0.5) / _LaneCount, _FontSize / 2));
            }
            IsAnnotating = true;
        }

        /// <summary>
        /// Adds one molecular-weight label at the left edge, halfway down the image.
        /// </summary>
        public void AddMolecularWeight()
        {
            AnnotationSet set = CurrentSet();
            if (set == null)
            {
                return;
            }

            set.Save();
            set.Items.Add(NewItem(_MolecularWeight, 0, ImageHeight() / 2));
            IsAnnotating = true;
        }

        /// <summary>
        /// Lines the selected labels up with the first selected one: in a row (same Y) when
        /// horizontal, in a column (same X) otherwise.
        /// </summary>
        public void Align(bool horizontal)
        {
            AnnotationSet set = CurrentSet();
            List<AnnotationItem> selected = Selected();
            if (set == null || selected.Count == 0)
            {
                return;
            }

            set.Save();
            foreach (AnnotationItem item in selected)
            {
                if (horizontal)
                {
                    item.Y = selected[0].Y;
                }
                else
                {
                    item.X = selected[0].X;
                }
            }
        }

        public void ApplyFont()
        {
            AnnotationSet set = CurrentSet();
            List<AnnotationItem> selected = Selected();
            if (set == null || selected.Count == 0)
            {
                return;
            }

            set.Save();
            foreach (AnnotationItem item in selected)
            {
                item.FontFamily = _FontFamily;
                item.FontSize = _FontSize;
            }
        }

        public void DeleteSelected()
        {
            AnnotationSet set = CurrentSet();
            List<AnnotationItem> selected = Selected();
            if (set == null || selected.Count == 0)
            {
                return;
            }

            set.Save();
            foreach (AnnotationItem item in selected)
            {
                set.Items.Remove(item);
            }
        }

        /// <summary>
        /// Records the current labels before the view moves one, so the move can be undone.
        /// </summary>
        public void BeginMove()
        {
            AnnotationSet set = CurrentSet();
            if (set != null)
            {
                set.Save();
            }
        }

        /// <summary>Puts the labels back as they were before the last change.</summary>
        public void Undo()
        {
            AnnotationSet set = CurrentSet();
            if (set == null || set.History.Count == 0)
            {
                return;
            }

            List<AnnotationItem> previous = set.History.Pop();
            set.Items.Clear();
            foreach (AnnotationItem item in previous)
            {
                set.Items.Add(item);
            }
        }

        /// <summary>
        /// Draws the labels into the active image at full scale, so they are saved, printed and
        /// mailed with it, marks the document modified, re-renders its display and clears the
        /// labels and their undo history.
        /// </summary>
        public void Done()
        {
            AnnotationSet set = CurrentSet();
            if (set != null && set.Items.Count > 0)
            {
                ImageViewModel document = _Owner.ActiveDocument;
                DrawLabels(document.iImage, set.Items);
                document.IsModified = true;
                document.UpdateImageSource();
                set.Items.Clear();
                set.History.Clear();
            }
            IsAnnotating = false;
        }

        /// <summary>
        /// Renders the labels white on black into a bitmap of the image's size with System.Drawing
        /// (GDI+ on Windows, libgdiplus under Mono) and blends each inked pixel towards the image's
        /// full-scale level by its ink.
        /// </summary>
        private static void DrawLabels(IImage image, IEnumerable<AnnotationItem> items)
        {
            int width = image.Width, height = image.Height;
            int max = ImageProcessingHelper.MaxValue(image);
            using (Bitmap mask = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (Graphics graphics = Graphics.FromImage(mask))
                {
                    graphics.Clear(Color.Black);
                    graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    foreach (AnnotationItem item in items)
                    {
                        using (Font font = new Font(item.FontFamily, (float)item.FontSize, GraphicsUnit.Pixel))
                        {
                            graphics.DrawString(item.Text, font, Brushes.White, (float)item.X, (float)item.Y);
                        }
                    }
                }
                BitmapData data = mask.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] ink = new byte[data.Stride * height];
                Marshal.Copy(data.Scan0, ink, 0, ink.Length);
                mask.UnlockBits(data);
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int a = ink[row * data.Stride + col * 3];
                        if (a > 0)
                        {
                            int v = image.GetData(row, col);
                            image.SetData(v + (max - v) * a / 255, row, col);
                        }
                    }
                }
            }
        }

        private AnnotationItem NewItem(string text, double x, double y)
        {
            return new AnnotationItem { Text = text, X = x, Y = y, FontFamily = _FontFamily, FontSize = _FontSize };
        }

        private AnnotationSet CurrentSet()
        {
            object document = _Owner == null ? null : _Owner.ActiveDocument;
            return document == null ? null : _Sets.GetValue(document, d => new AnnotationSet());
        }

        private bool HasDocument()
        {
            return CurrentSet() != null;
        }

        private bool HasSelection()
        {
            return Selected().Count > 0;
        }

        private List<AnnotationItem> Selected()
        {
            AnnotationSet set = CurrentSet();
            return set == null ? new List<AnnotationItem>() : set.Items.Where(a => a.IsSelected).ToList();
        }

        private double ImageWidth()
        {
            return _Owner.ActiveDocument.iImage.Width;
        }

        private double ImageHeight()
        {
            return _Owner.ActiveDocument.iImage.Height;
        }

        #endregion

        /// <summary>
        /// The labels of one document and the states before each change, latest on top.
        /// </summary>
        private class AnnotationSet
        {
            public readonly ObservableCollection<AnnotationItem> Items = new ObservableCollection<AnnotationItem>();
            public readonly Stack<List<AnnotationItem>> History = new Stack<List<AnnotationItem>>();

            public void Save()
            {
                History.Push(Items.Select(a => a.Copy()).ToList());
            }
        }
    }
}
