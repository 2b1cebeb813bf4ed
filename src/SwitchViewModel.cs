/*
 * Row model for one device in the switch list. Status and Value raise PropertyChanged, so a bound
 * toggle or slider follows changes made by pageMain's refresh. The other properties do not notify,
 * so they are set once when the row is created. showTogle and showSlider choose which of the two
 * controls a row shows.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ZipaTenant
{
    public class SwitchViewModel : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Type { get; set; }
        private bool _Status;
        public bool Status
        {
            set
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
            get
            {
                return _Status;
            }
        }

        public Guid uuid { get; set; }
        public string uuidString { get; set; }

        /// <summary>
        /// Public backing store for Value; assigning it directly skips the change notification.
        /// </summary>
        public int _Value { get; set; }
        public int Value
        {
            set
            {
                _Value = value;
                OnPropertyChanged("Value");
            }
            get
            {
                return _Value;
            }
        }
        
        public bool showTogle { get; set; }
        public bool showSlider { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string nameOfProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameOfProperty));
        }
    }
}
