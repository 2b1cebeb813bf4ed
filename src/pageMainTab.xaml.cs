/*
 * Root tab page holding the switches and scenes tabs; its title follows the selected tab, and its
 * Config_Clicked handler opens the config page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZipaTenant.Zipato;

namespace ZipaTenant
{
    public partial class pageMainTab : TabbedPage
    {
        public pageMainTab()
        {
            InitializeComponent();
            Title = "Zipato Switches";
            
            // Respond to the CurrentPageChanged event.
            this.CurrentPageChanged += OnCurrentPageChanged;
        }

        /// <summary>
        /// Any tab other than these two keeps the current title.
        /// </summary>
        void OnCurrentPageChanged(object sender, EventArgs eventArgs)
        {
            if (this.CurrentPage == pageSwitches)
            {
                Title = "Zipato Switches";
            }
            else if (this.CurrentPage == pageScenes)
            {
                Title = "Zipato Scenes";
            }
        }

        /// <summary>
        /// The config page is wrapped in its own NavigationPage with that page's bar hidden, then
        /// pushed on this page's stack, so the outer bar's back button returns here.
        /// </summary>
        void Config_Clicked(object sender, EventArgs eventArgs)
        {
            pageConfig cfgPage = new pageConfig();
            NavigationPage.SetHasNavigationBar(cfgPage, false);
            NavigationPage.SetBackButtonTitle(cfgPage, "Return");
            Navigation.PushAsync(new NavigationPage(cfgPage));
        }
    }
}
