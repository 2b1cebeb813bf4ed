/*
 * Extends the switch with a DeviceID string, bindable two-way and empty by default, so each switch
 * carries its own identifier.
 */
using Xamarin.Forms;

namespace ZipaTenant.CustomControls
{
    public class ExtendedSwitch : Switch
    {
        public static readonly BindableProperty DeviceIDProperty =
    BindableProperty.Create("DeviceID", typeof(string), typeof(ExtendedSwitch), string.Empty, BindingMode.TwoWay);
        public string DeviceID
        {
            get { return (string)GetValue(DeviceIDProperty); }
            set { SetValue(DeviceIDProperty, value); }
        }


    }

}
