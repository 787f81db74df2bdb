using System.ComponentModel;

namespace Prinetix.WPF.Framework.Patterns
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Drops the listeners, for a memberwise copy that must not notify the original's.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }
    }
}
