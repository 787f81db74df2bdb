using Prinetix.GelMan.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.CodeDom.Compiler;
namespace Prinetix.GelMan.UI
{
    public class ManualContrastControl : UserControl, IComponentConnector
    {
        internal Grid BWGSliders;

        internal Label BlackLabel;

        internal TextBox _BlackValueTextBox;

        internal Slider BlackBar;

        internal Label WhiteLabel;

        internal TextBox _WhiteValueTextBox;

        internal Slider WhiteBar;

        internal Label GammaLabel;

        internal Prinetix.WPF.Controls.NumericTextBox _GammaValueTextBox;

        internal Slider GammaBar;

        internal Button _ResetContrastButton;

        private bool _contentLoaded;

        public bool WhiteSliderValueChanged
        {
            get;
            set;
        }

        public bool BlackSliderValueChanged
        {
            get;
            set;
        }

        public bool GammaSliderValueChanged
        {
            get;
            set;
        }

        public ManualContrastControl()
        {
            this.InitializeComponent();
            this.WhiteSliderValueChanged = false;
            this.BlackSliderValueChanged = false;
            this.GammaSliderValueChanged = false;
            this.WhiteBar.PreviewMouseUp += new MouseButtonEventHandler(this.WhiteSlider_MouseUp);
            this.BlackBar.PreviewMouseUp += new MouseButtonEventHandler(this.BlackSlider_MouseUp);
            this.GammaBar.PreviewMouseUp += new MouseButtonEventHandler(this.GammaSlider_MouseUp);
        }

        private void WhiteSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.WhiteSliderValueChanged = true;
        }

        private void BlackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.BlackSliderValueChanged = true;
        }

        private void GammaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.GammaSliderValueChanged = true;
        }

        private void WhiteSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.WhiteSliderValueChanged)
            {
                ImageGalleryViewModel dataContext = (ImageGalleryViewModel)base.DataContext;
                dataContext.Owner.ImageGallerySELVEZA.ActiveDocument.BlackWhiteGammaCommand();
                this.WhiteSliderValueChanged = false;
            }
        }

        private void BlackSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.BlackSliderValueChanged)
            {
                ImageGalleryViewModel dataContext = (ImageGalleryViewModel)base.DataContext;
                dataContext.Owner.ImageGallerySELVEZA.ActiveDocument.BlackWhiteGammaCommand();
                this.BlackSliderValueChanged = false;
            }
        }

        private void GammaSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.GammaSliderValueChanged)
            {
                ImageGalleryViewModel dataContext = (ImageGalleryViewModel)base.DataContext;
                dataContext.Owner.ImageGallerySELVEZA.ActiveDocument.BlackWhiteGammaCommand();
                this.GammaSliderValueChanged = false;
            }
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            double num = 0.0;
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                TextBox textBox = sender as TextBox;
                if ((object)textBox == (object)this._BlackValueTextBox)
                {
                    if (string.IsNullOrEmpty(this._BlackValueTextBox.Text))
                    {
                        this._BlackValueTextBox.Text = "0";
                        this.BlackBar.Value = 0.0;
                    }
                    else
                    {
                        double.TryParse(this._BlackValueTextBox.Text, out num);
                        this.BlackBar.Value = num;
                    }
                    if (this.BlackSliderValueChanged)
                        this.BlackSlider_MouseUp(null, null);
                }
                else if ((object)textBox == (object)this._WhiteValueTextBox)
                {
                    if (string.IsNullOrEmpty(this._WhiteValueTextBox.Text))
                    {
                        this._WhiteValueTextBox.Text = "0";
                        this.WhiteBar.Value = 0.0;
                    }
                    else
                    {
                        double.TryParse(this._WhiteValueTextBox.Text, out num);
                        this.WhiteBar.Value = num;
                    }
                    if (this.WhiteSliderValueChanged)
                        this.WhiteSlider_MouseUp(null, null);
                }
                else if ((object)textBox == (object)this._GammaValueTextBox)
                {
                    if (string.IsNullOrEmpty(((TextBox)this._GammaValueTextBox).Text))
                    {
                        this._GammaValueTextBox.Value = new decimal?(new decimal(1));
                    }
                    if (this.GammaSliderValueChanged)
                        this.GammaSlider_MouseUp(null, null);
                }
            }
        }

        private void _BlackValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            double num = 0.0;
            if (string.IsNullOrEmpty(this._BlackValueTextBox.Text))
            {
                this._BlackValueTextBox.Text = "0";
            }
            else
            {
                double.TryParse(this._BlackValueTextBox.Text, out num);
                this.BlackBar.Value = num;
            }
            if (this.BlackSliderValueChanged)
                this.BlackSlider_MouseUp(null, null);
        }

        private void _WhiteValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            double num = 0.0;
            if (string.IsNullOrEmpty(this._WhiteValueTextBox.Text))
            {
                this._WhiteValueTextBox.Text = "0";
            }
            else
            {
                double.TryParse(this._WhiteValueTextBox.Text, out num);
                this.WhiteBar.Value = num;
            }
            if (this.WhiteSliderValueChanged)
                this.WhiteSlider_MouseUp(null, null);
        }

        private void _GammaValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(((TextBox)this._GammaValueTextBox).Text))
            {
                this._GammaValueTextBox.Value = new decimal?(new decimal(1));
            }
            if (this.GammaSliderValueChanged)
                this.GammaSlider_MouseUp(null, null);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ManualContrastControl.IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Prinetix.GelMan.UI;component/controls/manualcontrastcontrol.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.BWGSliders = (Grid)target;
                    return;
                case 2:
                    this.BlackLabel = (Label)target;
                    return;
                case 3:
                    this._BlackValueTextBox = (TextBox)target;
                    this._BlackValueTextBox.PreviewTextInput += new TextCompositionEventHandler(this.PreviewTextInput);
                    this._BlackValueTextBox.KeyDown += new KeyEventHandler(this.OnKeyDownHandler);
                    this._BlackValueTextBox.LostFocus += new RoutedEventHandler(this._BlackValueTextBox_LostFocus);
                    return;
                case 4:
                    this.BlackBar = (Slider)target;
                    this.BlackBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.BlackSlider_ValueChanged);
                    return;
                case 5:
                    this.WhiteLabel = (Label)target;
                    return;
                case 6:
                    this._WhiteValueTextBox = (TextBox)target;
                    this._WhiteValueTextBox.PreviewTextInput += new TextCompositionEventHandler(this.PreviewTextInput);
                    this._WhiteValueTextBox.KeyDown += new KeyEventHandler(this.OnKeyDownHandler);
                    this._WhiteValueTextBox.LostFocus += new RoutedEventHandler(this._WhiteValueTextBox_LostFocus);
                    return;
                case 7:
                    this.WhiteBar = (Slider)target;
                    this.WhiteBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.WhiteSlider_ValueChanged);
                    return;
                case 8:
                    this.GammaLabel = (Label)target;
                    return;
                case 9:
                    this._GammaValueTextBox = (Prinetix.WPF.Controls.NumericTextBox)target;
                    ((UIElement)this._GammaValueTextBox).KeyDown += new KeyEventHandler(this.OnKeyDownHandler);
                    ((UIElement)this._GammaValueTextBox).LostFocus += new RoutedEventHandler(this._GammaValueTextBox_LostFocus);
                    return;
                case 10:
                    this.GammaBar = (Slider)target;
                    this.GammaBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.GammaSlider_ValueChanged);
                    return;
                case 11:
                    this._ResetContrastButton = (Button)target;
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
