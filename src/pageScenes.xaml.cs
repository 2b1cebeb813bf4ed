/*
 * Shows the scenes from the shared GlobalVar.ZipatoScenes as zScenes items bound to sceneView,
 * rebuilds that list on pull-to-refresh, and runs a tapped scene through the global client in the
 * background.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Threading.Tasks;


namespace ZipaTenant
{
    public partial class pageScenes : ContentPage
    {
        public ObservableCollection<zScenes> _scenesList { get; set; }

        public pageScenes()
        {
            InitializeComponent();

            _scenesList = new ObservableCollection<zScenes>();

            foreach (var scene in GlobalVar.ZipatoScenes)
            {
                _scenesList.Add(new zScenes { Name = scene.Name, uuid = scene.uuid, uuidString = scene.uuid.ToString() });

            }

            sceneView.ItemsSource = _scenesList;

        }

        void OnRefresh(object sender, EventArgs e)
        {

            // Clearing and refilling the same collection lets the bound list update in place, and
            // IsRefreshing is reset afterwards to stop the refresh indicator.
            _scenesList.Clear();

            foreach (var scene in GlobalVar.ZipatoScenes)
            {
                _scenesList.Add(new zScenes { Name = scene.Name, uuid = scene.uuid, uuidString = scene.uuid.ToString() });

            }

            sceneView.ItemsSource = _scenesList;
            sceneView.IsRefreshing = false;
        }

        void OnTap(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as zScenes;

            Guid gEndpoint = item.uuid;

            // The scene runs on a thread-pool task that is not awaited, so the alert below appears
            // at once, before the scene finishes or even if it fails.
            Task.Run(async () =>
            {

                await GlobalVar.globalZipatoClient.RunScene(gEndpoint);
            });


            DisplayAlert("Triggred scene", item.Name, "Ok");
        }
    }


}
