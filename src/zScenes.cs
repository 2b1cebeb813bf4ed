/*
 * Data for one scene from the config: a name and its guid. No setter raises PropertyChanged, so
 * bindings see values only as first set.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ZipaTenant
{
    public class zScenes : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public Guid uuid { get; set; }
        public string uuidString { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string nameOfProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameOfProperty));
        }

    }
}
