// Stands in for the third-party AvalonDock docking library's DockingManager: the documents are
// shown as tabs (each with a close button that raises ApplicationCommands.Close with the document
// as parameter, and its own content view kept while the tab lives), and the layout file records
// the tab strip side, the open documents and the active one.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace AvalonDock
{
    public class DockingManager : TabControl
    {
        private string _documentTitlePath;

        public DockingManager()
        {
            DocumentTitlePath = "Title";
        }

        /// <summary>
        /// Property of a document shown as its tab header and stored as its title in the layout.
        /// </summary>
        public string DocumentTitlePath
        {
            get { return _documentTitlePath; }
            set
            {
                _documentTitlePath = value;
                FrameworkElementFactory header = new FrameworkElementFactory(typeof(StackPanel));
                header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
                title.SetBinding(TextBlock.TextProperty, new Binding(value));
                title.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                header.AppendChild(title);
                FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
                close.SetValue(ContentControl.ContentProperty, "\u00D7");
                close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
                close.SetValue(ButtonBase.CommandProperty, ApplicationCommands.Close);
                close.SetBinding(ButtonBase.CommandParameterProperty, new Binding());
                header.AppendChild(close);
                ItemTemplate = new DataTemplate { VisualTree = header };
            }
        }

        /// <summary>
        /// Gives each document its own view, as the docking library does: the tab's content is a
        /// ContentPresenter of the document, made once per tab, so selecting another tab shows
        /// that tab's view instead of giving one shared view another DataContext.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((TabItem)element).Content = new ContentPresenter { Content = item };
        }

        /// <summary>
        /// Writes the layout: &lt;DockingManager&gt;&lt;DocumentPane TabStripPlacement=".."&gt; with one
        /// &lt;Document Title=".."/&gt; per open document in tab order, the active one marked IsActive.
        /// </summary>
        public void SaveLayout(string fileName)
        {
            XElement pane = new XElement("DocumentPane", new XAttribute("TabStripPlacement", TabStripPlacement));
            foreach (object document in Items)
            {
                XElement element = new XElement("Document", new XAttribute("Title", TitleOf(document)));
                if (document == SelectedItem)
                {
                    element.Add(new XAttribute("IsActive", true));
                }
                pane.Add(element);
            }
            new XDocument(new XElement("DockingManager", pane)).Save(fileName);
        }

        public void RestoreLayout(string fileName)
        {
            using (Stream stream = File.OpenRead(fileName))
            {
                RestoreLayout(stream);
            }
        }

        /// <summary>
        /// Applies a saved layout: the tab strip side, and the active document when a document of
        /// that title is open. Documents are not opened or closed by a layout.
        /// </summary>
        public void RestoreLayout(Stream stream)
        {
            XElement pane = XDocument.Load(stream).Root.Element("DocumentPane");
            if (pane == null)
            {
                return;
            }
            string placement = (string)pane.Attribute("TabStripPlacement");
            if (placement != null)
            {
                TabStripPlacement = (Dock)Enum.Parse(typeof(Dock), placement);
            }
            XElement active = pane.Elements("Document").FirstOrDefault(d => (bool?)d.Attribute("IsActive") == true);
            if (active != null)
            {
                object document = Items.Cast<object>().FirstOrDefault(d => TitleOf(d) == (string)active.Attribute("Title"));
                if (document != null)
                {
                    SelectedItem = document;
                }
            }
        }

        private string TitleOf(object document)
        {
            var property = document.GetType().GetProperty(DocumentTitlePath);
            return Convert.ToString(property != null ? property.GetValue(document, null) : document);
        }
    }
}
