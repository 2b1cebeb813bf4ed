/*
 * Extends the slider with a two-way bindable DeviceID and a one-way bindable text SliderValue,
 * both defaulting to empty, plus a StopedDraging event that fires only when OnStopedDrag is
 * called.
 */
using System;
using Xamarin.Forms;

namespace ZipaTenant.CustomControls
{
    public class ExtendedSlider : Slider
    {
        public static readonly BindableProperty DeviceIDProperty =
    BindableProperty.Create("DeviceID", typeof(string), typeof(ExtendedSlider), string.Empty, BindingMode.TwoWay);
        public string DeviceID
        {
            get { return (string)GetValue(DeviceIDProperty); }
            set { SetValue(DeviceIDProperty, value); }
        }

        public event EventHandler StopedDraging;
        public static readonly BindableProperty SliderValueProperty =
BindableProperty.Create("SliderValue", typeof(string), typeof(ExtendedSlider), string.Empty, BindingMode.OneWay);
        public string SliderValue
        {
            get { return (string)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }


        /// <summary>
        /// Stores the passed text before raising StopedDraging, so handlers already read the new
        /// SliderValue.
        /// </summary>
        public void OnStopedDrag(string sliderVal)
        {
            SliderValue = sliderVal;
            StopedDraging?.Invoke(this, EventArgs.Empty);
        }


    }

}
