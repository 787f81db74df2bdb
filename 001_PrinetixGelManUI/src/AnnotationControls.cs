namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    public partial class AnnotationControls : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; its buttons are bound there to the AnnotationViewModel
        /// commands (DataContext: MainWindowViewModel.Annotation).
        /// </summary>
        public AnnotationControls()
        {
            this.InitializeComponent();
        }
    }
}
