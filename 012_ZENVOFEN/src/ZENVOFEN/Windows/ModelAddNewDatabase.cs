/*
 * Holds an IModel and a name, raising PropertyChanged when name is set so bindings refresh;
 * setting data raises nothing.
 */
using System.ComponentModel;
using Infrastructure.Services;

namespace ZENVOFEN.Windows
{
    public class ModelAddNewDatabase : INotifyPropertyChanged
    {
        public IModel data { get; set; }
        public  string  _name;
        public string name
        {
            get => _name;
            set
            {
                _name = value;
                // Fires on every set, even with an unchanged value; assigning _name directly skips
                // it.
                OnPropertyChanged("name");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string namex)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(namex));
        }
    }
}
