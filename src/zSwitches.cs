/*
 * Switch read from the config; Type selects an onoff or slider row in pageMain.
 */
using System;
using Xamarin.Forms;

namespace ZipaTenant
{
    public class zSwitches
    {
        public string Name { get; set; }
        public string Type { get; set; }

        public bool Status { get; set; }
        public Guid uuid { get; set; }
    }
}
