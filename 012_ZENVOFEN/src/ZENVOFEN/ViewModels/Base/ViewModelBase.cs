using System.ComponentModel;

namespace ZENVOFEN.ViewModels.Base
{
    /// <summary>
    /// Base of the editor's view models: raises PropertyChanged by property name.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
