/*
 * Base for objects that tell bound views about property changes through INotifyPropertyChanged.
 */
namespace XmlVifEditor
{
    using System.ComponentModel;

    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null name signals that all properties changed.
        /// </summary>
        protected void RaisePropertyChangedEvent(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
