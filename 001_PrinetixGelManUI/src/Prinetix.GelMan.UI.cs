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
    public partial class ManualContrastControl : UserControl
    {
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

        private void _WhiteValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            double num = 0.0;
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
    }
}
