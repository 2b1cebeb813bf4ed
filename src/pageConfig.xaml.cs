/*
 * Settings page where the user enters the hub user name and password, which are stored through
 * Acr.Settings. On first run, saving also replaces the app's root page with the tab page;
 * otherwise it only stores the values, which the App constructor reads at the next start.
 */
using Acr.Settings;
using System;
using System.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZipaTenant
{
    public partial class pageConfig : ContentPage
    {
        private string strZipaUser;
        private string strZipaPass;
        public pageConfig()
        {
            InitializeComponent();
            // The saved login is put back in the fields, so saving without retyping keeps it.
            strZipaUser = CrossSettings.Current.Get<string>("zipaUser", null);
            strZipaPass = CrossSettings.Current.Get<string>("zipaPass", null);

            if (strZipaUser != null)
            {
                zipaUser.Text = strZipaUser;
            }
            if (strZipaPass != null)
            {
                zipaPass.Text = strZipaPass;
            }

        }

        /// <summary>
        /// Shows the password as plain text while the chkPlain switch is on.
        /// </summary>
        private void Switch_Toggled(object sender, EventArgs e)
        {
            if (chkPlain.IsToggled)
            {
                zipaPass.IsPassword = false;
            }
            else
            {
                zipaPass.IsPassword = true;
            }
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            CrossSettings.Current.Set("zipaUser", zipaUser.Text);
            CrossSettings.Current.Set("zipaPass", zipaPass.Text);

            // firstLoad is not reset here, so each save made while it is true replaces MainPage
            // again.
            if (GlobalVar.firstLoad == true)
            {
                Application.Current.MainPage = new NavigationPage(new pageMainTab())
                {
                    BarBackgroundColor = Color.FromHex("007aff"),
                    BarTextColor = Color.White
                };
            }
        }
    }
}
