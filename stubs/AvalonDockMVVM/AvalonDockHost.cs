// Stands in for the third-party AvalonDockMVVM library (an MVVM wrapper around the AvalonDock
// DockingManager): shows each document of DocumentsSource in a tab of its DockingManager, keeps
// ActiveDocument in step with the selected tab, and asks through DocumentClosing before a tab is
// closed. The document's content is drawn by a DataTemplate found in the host's resources.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AvalonDock;

namespace AvalonDockMVVM
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(object document)
        {
            Document = document;
        }

        public object Document { get; private set; }

        /// <summary>Set by a handler to keep the document open.</summary>
        public bool Cancel { get; set; }
    }

    public class AvalonDockHost : Control
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            "DocumentsSource", typeof(IEnumerable), typeof(AvalonDockHost),
            new PropertyMetadata(null, (d, e) => ((AvalonDockHost)d).DockingManager.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty ActiveDocumentProperty = DependencyProperty.Register(
            "ActiveDocument", typeof(object), typeof(AvalonDockHost),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((AvalonDockHost)d).DockingManager.SelectedItem = e.NewValue));

        private bool _dockLoaded;

        public AvalonDockHost()
        {
            DockingManager = new DockingManager();
            AddLogicalChild(DockingManager);
            AddVisualChild(DockingManager);
            DockingManager.SelectionChanged += (s, e) =>
            {
                // Selection events of lists inside a document bubble up here too.
                if (e.OriginalSource == DockingManager)
                {
                    ActiveDocument = DockingManager.SelectedItem;
                }
            };
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => OnDocumentClosing(e.Parameter)));
            Loaded += (s, e) =>
            {
                if (!_dockLoaded)
                {
                    _dockLoaded = true;
                    AvalonDockLoaded?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>Raised once, when the host and its DockingManager are first loaded.</summary>
        public event EventHandler AvalonDockLoaded;

        /// <summary>
        /// Raised when the user closes a document's tab. Unless a handler cancels, the handler
        /// removes the document from DocumentsSource, which closes its tab.
        /// </summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public DockingManager DockingManager { get; private set; }

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public object ActiveDocument
        {
            get { return GetValue(ActiveDocumentProperty); }
            set { SetValue(ActiveDocumentProperty, value); }
        }

        /// <summary>Property of a document shown as its tab title.</summary>
        public string DocumentTitlePath
        {
            get { return DockingManager.DocumentTitlePath; }
            set { DockingManager.DocumentTitlePath = value; }
        }

        private void OnDocumentClosing(object document)
        {
            DocumentClosingEventArgs args = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, args);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return DockingManager;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { DockingManager }.GetEnumerator(); }
        }
    }
}
