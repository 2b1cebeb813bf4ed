/*
 * Page listing the configured switches with their live state and sending the user's changes to the
 * hub. Connect logs in through the cloud, tries to move to a local connection at the hub's
 * reported IP, then rebuilds the rows from GlobalVar.ZipatoSwitches with each device's current
 * value. It runs on construction and again on every appWake message. RefreshList updates existing
 * rows in place on pull-to-refresh. The toggle and slider handlers act only once FinishedLoading
 * is set, and send a command only when the hub's value differs from the control's.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZipaTenant.Zipato;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using ZipaTenant.Zipato.Models;
using ZipaTenant.Zipato.Request;

namespace ZipaTenant
{
    public partial class pageMain : ContentPage
    {
        /// <summary>
        /// False while Connect rebuilds the list, so Toggled and ValueChanged events raised as
        /// bound controls take their first values send no commands.
        /// </summary>
        private bool FinishedLoading;
        private Task _refreshList;
        private CancellationTokenSource _cts;
        
        /// <summary>
        /// Bound to lstView; Connect clears and refills it, and RefreshList changes rows in place.
        /// </summary>
        public ObservableCollection<SwitchViewModel> _switchesList { get; set; }
        /// <summary>
        /// Shown in the refresh label; Connect changes it to LOCAL when the local login succeeds.
        /// </summary>
        String strZipabox = "CLOUD";

        public pageMain()
        {
            InitializeComponent();

            _cts = new CancellationTokenSource();

            _switchesList = new ObservableCollection<SwitchViewModel>();
            Title = "ZipaBox Switches";
            // Loading runs on the main thread without blocking it, so the list starts empty and
            // fills as the hub answers.
            Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () => {
                await Connect();
            });
            lstView.ItemsSource = _switchesList;
            lblUpdated.Text = "Refreshed " + strZipabox + " @ " + DateTime.Now;
            // Each resume reruns Connect, which makes new clients and rebuilds the rows from
            // scratch.
            MessagingCenter.Subscribe<App>(this, "appWake", (sender) =>
            {
                try
                {
                    Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () => {
                        await Connect();
                    });
                }
                catch (ObjectDisposedException)
                {

                }

            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void OnRefresh(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () => {
                await RefreshList();
            });
            // The spinner is cleared at once, before the refresh finishes.
            lstView.IsRefreshing = false;
        }

        /// <summary>
        /// Sends an on/off command for the row whose guid matches the switch's DeviceID. The hub is
        /// read first, and a command goes out only if its state differs. If the hub reports true
        /// and the toggle is now true, as after RefreshList set Status, nothing is sent.
        /// </summary>
        public async void SwitchOnItemToggled(object sender, ToggledEventArgs e)
        {
            if (FinishedLoading == true)
            {
                try
                {
                    ZipaTenant.CustomControls.ExtendedSwitch toggledSwitch = (ZipaTenant.CustomControls.ExtendedSwitch)sender;
                    // new Guid throws FormatException for a malformed DeviceID, and the catch
                    // shows its message.
                    var gEndpoint = new Guid(toggledSwitch.DeviceID);

                    // Single throws if the device is missing or listed twice, and the catch below
                    // reports it, so every guid in the list must be unique.
                    SwitchViewModel selSwitch = _switchesList.Single(i => i.uuid == gEndpoint);
                    if (selSwitch != null)
                    {
                        if (selSwitch.Type == "onoff")
                        {
                            AttributeValue oValue = await GlobalVar.globalZipatoClient.GetAttributeValueAsync(gEndpoint);
                            if (oValue != null)
                            {
                                if (selSwitch.Type == "onoff" && Convert.ToBoolean(oValue.Value) != toggledSwitch.IsToggled)
                                {
                                    // Status is set before the command, so the row matches the
                                    // toggle while the call is pending.
                                    selSwitch.Status = toggledSwitch.IsToggled;
                                    await GlobalVar.globalZipatoClient.SetOnOffStateAsync(gEndpoint, toggledSwitch.IsToggled);
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    await DisplayAlert("Alert", err.Message, "OK");
                }

            }
        }

        /// <summary>
        /// Same flow as the toggle handler, for slider rows, comparing whole numbers.
        /// </summary>
        public async void SliderOnValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (FinishedLoading == true)
            {
                try
                {
                    ZipaTenant.CustomControls.ExtendedSlider changedSlider = (ZipaTenant.CustomControls.ExtendedSlider)sender;

                    var gEndpoint = new Guid(changedSlider.DeviceID);

                    SwitchViewModel selSwitch = _switchesList.Single(i => i.uuid == gEndpoint);
                    if (selSwitch != null)
                    {
                        if (selSwitch.Type == "slider")
                        {
                            AttributeValue oValue = await GlobalVar.globalZipatoClient.GetAttributeValueAsync(gEndpoint);
                            if (oValue != null)
                            {
                                // Convert.ToInt32 on a double rounds half to even, so slider
                                // values 42.5 and 43.5 become 42 and 44.
                                if (selSwitch.Type == "slider" && Convert.ToInt32(oValue.Value) != Convert.ToInt32(changedSlider.Value))
                                {
                                    selSwitch.Value = Convert.ToInt32(changedSlider.Value);
                                    // The number is sent as a JSON string: for 42 the body is
                                    // {"value":"42"}.
                                    String strBody = "{\"value\":\"" + selSwitch.Value + "\"}";
                                    await GlobalVar.globalZipatoClient.SetValueStateAsync(gEndpoint, strBody);
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    await DisplayAlert("Alert", err.Message, "OK");
                }
            }

        }

        /// <summary>
        /// Logs in to the cloud first because the local IP comes from the hub info that session
        /// returns. Exceptions from the cloud login or info call are not caught and end the task.
        /// </summary>
        private async Task Connect()
        {
            FinishedLoading = false;
            string username = GlobalVar.zipaUser;
            string password = GlobalVar.zipaPass;
            ICredentials credentials = new NetworkCredential(username, password);

            GlobalVar.globalZipatoClient = new ZipatoClient(disposeClient: true, forceV2: true, forceLocal: false);
            await GlobalVar.globalZipatoClient.LoginAsync(username, password);
            Zipabox oZipaInfo = await GlobalVar.globalZipatoClient.GetZipaboxInfo();

            try {
                // The global client is replaced only after the local login, so if that login fails
                // the later calls still use the cloud client.
                ZipatoClient localClient = new ZipatoClient(disposeClient: true, forceV2: true, forceLocal: true);
                localClient.strIPAddress = oZipaInfo.LocalIp;
                await localClient.LoginAsync(username, password);
                GlobalVar.globalZipatoClient = localClient;
                strZipabox = "LOCAL";
            }
            catch(Exception err)
            {

            }
            // Rows are cleared only after login, so a failed cloud login leaves the previous rows.
            _switchesList.Clear();

            foreach (zSwitches currSwitch in GlobalVar.ZipatoSwitches)
            {
                var gEndpoint = currSwitch.uuid;

                // Values are read one device at a time, each awaited, so rows appear in
                // configuration order.
                AttributeValue oValue = await GlobalVar.globalZipatoClient.GetAttributeValueAsync(gEndpoint);
                // Devices for which the hub returns no value are left out of the list, and
                // RefreshList then skips them.
                if (oValue != null)
                {
                    // Rows are built only for onoff and slider types; any other type gets no row.
                    if (currSwitch.Type == "onoff")
                    {
                        Boolean bStatus = Convert.ToBoolean(oValue.Value);
                        _switchesList.Add(
                            new SwitchViewModel
                            {
                                Name = currSwitch.Name,
                                Type = currSwitch.Type,
                                Status = bStatus,
                                Value = 0,
                                uuid = currSwitch.uuid,
                                uuidString = currSwitch.uuid.ToString(),
                                showTogle = true,
                                showSlider = false
                            }
                        );
                    }
                    else if (oValue != null && currSwitch.Type == "slider")
                    {
                        int iValue = Convert.ToInt32(oValue.Value);
                        _switchesList.Add(
                            new SwitchViewModel
                            {
                                Name = currSwitch.Name,
                                Type = currSwitch.Type,
                                Status = false,
                                Value = iValue,
                                uuid = currSwitch.uuid,
                                uuidString = currSwitch.uuid.ToString(),
                                showTogle = false,
                                showSlider = true
                            }
                        );
                    }
                }
            }

            lstView.ItemsSource = _switchesList;
            // Set last, so the control events raised while adding rows above are ignored.
            FinishedLoading = true;
        }

        /// <summary>
        /// Rereads every configured device and writes only a changed Status or Value to its row, so
        /// unchanged controls raise no events. SingleOrDefault returns null for a device Connect
        /// left out, and that device is skipped.
        /// </summary>
        private async Task RefreshList()
        {
            if (GlobalVar.globalZipatoClient != null)
            {
                foreach (zSwitches currSwitch in GlobalVar.ZipatoSwitches)
                {
                    var gEndpoint = currSwitch.uuid;

                    AttributeValue oValue = await GlobalVar.globalZipatoClient.GetAttributeValueAsync(gEndpoint);
                    if (oValue != null && currSwitch.Type == "onoff")
                    {
                        Boolean bStatus = Convert.ToBoolean(oValue.Value);
                        SwitchViewModel switchtoUpdate = _switchesList.SingleOrDefault(i => i.uuid == gEndpoint);
                        if (switchtoUpdate != null && switchtoUpdate.Status != bStatus)
                        {
                            switchtoUpdate.Status = bStatus;
                        }
                    }
                    else if (oValue != null && currSwitch.Type == "slider")
                    {
                        int iValue = Convert.ToInt32(oValue.Value);
                        SwitchViewModel switchtoUpdate = _switchesList.SingleOrDefault(i => i.uuid == gEndpoint);

                        if (switchtoUpdate != null && switchtoUpdate.Value != iValue)
                        {
                            switchtoUpdate.Value = iValue;
                        }
                    }
                }
                lstView.ItemsSource = _switchesList;
                // The label is set on the UI thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lblUpdated.Text = "Refreshed " + strZipabox + " @ " + DateTime.Now;
                });
            }
        }

        /// <summary>
        /// Fetches user/init from the cloud web API and deserializes it into InitResponse; any
        /// error is swallowed and the result is discarded.
        /// </summary>
        private static async Task Test()
        {
            try
            {
                string initUrl = "https://my.zipato.com:443/zipato-web/v2/";

                HttpClient httpClient = new HttpClient();
                string content = await httpClient.GetStringAsync(initUrl + "user/init");

                InitResponse initRes = JsonConvert.DeserializeObject<InitResponse>(content);
                
            }
            catch (Exception err)
            {

            }

        }

    }
}
