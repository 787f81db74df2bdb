namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    public partial class AnnotationControls : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; none of the buttons get handlers here.
        /// </summary>
        public AnnotationControls()
        {
            this.InitializeComponent();
        }
    }
}
