/*
 * Code-behind for a content page that only builds its XAML components.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZipaTenant
{
    public partial class ZipaTenantPage : ContentPage
    {
        public ZipaTenantPage()
        {
            InitializeComponent();
        }
    }
}
