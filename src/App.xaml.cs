/*
 * Starts the app, holds the shared switch and scene lists, and fills them from an XML
 * configuration. At startup the constructor reads saved credentials from settings. With both
 * present, it fills the lists from the stored config file on a background task and shows the main
 * tab page; with neither, it shows the config page. A config file handed in through IncomingFile
 * is parsed into the same lists. If every entry parses, the file is saved to local storage for the
 * next start and the app asks the platform to close. Sleep and resume are broadcast through
 * MessagingCenter so pages can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZipaTenant.Zipato;
using System.Xml;
using System.Xml.Linq;
using PCLStorage;
using Acr.Settings;
using System.Threading.Tasks;

namespace ZipaTenant
{
    /// <summary>
    /// Process-wide state shared by the app and its pages through static properties.
    /// </summary>
    public static class GlobalVar
    {
        /// <summary>
        /// Client used for hub calls. pageMain's Connect replaces it, first with a cloud client and
        /// then, if the local login works, with a local one.
        /// </summary>
        public static ZipatoClient globalZipatoClient { get; set; }
        public static int someVar { get; set; }
        /// <summary>
        /// Copied from settings by the App constructor; pageMain's Connect logs in with these.
        /// </summary>
        public static string zipaUser { get; set; }
        public static string zipaPass { get; set; }
        /// <summary>
        /// True when the app started with no saved user name and password; pageConfig then swaps
        /// MainPage to the tab page on save.
        /// </summary>
        public static bool firstLoad { get; set; }
        /// <summary>
        /// Created empty in the App constructor and refilled in place by the XML loaders, so pages
        /// reading them see the same instances; LoadDataManually instead assigns new lists.
        /// </summary>
        public static System.Collections.Generic.List<zSwitches> ZipatoSwitches { get; set; }
        public static System.Collections.Generic.List<zScenes> ZipatoScenes { get; set; }
    }

    /// <summary>
    /// File contents passed to the app, as a name and its full text.
    /// </summary>
    public class IncomingFile
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }

    public partial class App : Application
    {
        private IncomingFile _incomingFile;
        /// <summary>
        /// Setting this parses Content at once and replaces the shared lists' contents through
        /// ParseFromXML.
        /// </summary>
        public IncomingFile IncomingFile
        {
            get { return _incomingFile; }
            set
            {
                _incomingFile = value;
                ParseFromXML(_incomingFile.Content);
            }
        }
        /// <summary>
        /// Document last read from the stored config file by LoadDataFromLocal.
        /// </summary>
        private XDocument cfgXML;

        public App()
        {
            InitializeComponent();
            
            // The lists must exist before the background load below or any page touches them.
            GlobalVar.ZipatoSwitches = new System.Collections.Generic.List<zSwitches>();
            GlobalVar.ZipatoScenes = new System.Collections.Generic.List<zScenes>();

            // Each read returns null when the key was never set.
            string strZipUser = CrossSettings.Current.Get<string>("zipaUser", null);
            string strZipPass = CrossSettings.Current.Get<string>("zipaPass", null);
            
            if (strZipUser != null && strZipPass != null)
            {
                GlobalVar.zipaUser = strZipUser;
                GlobalVar.zipaPass = strZipPass;

                // The load is started and not awaited, so the page below is built while the lists
                // may still be empty; the load clears and refills them once the file is read.
                Task.Run(async () => {
                    await LoadDataFromLocal();
                });
            }
            
            // Worked cases: both null shows the config page with firstLoad true; both set shows
            // the tab page. If only one is set, neither the load above nor this branch runs, and
            // the tab page opens with empty lists.
            if (strZipUser == null && strZipPass == null)
            {
                GlobalVar.firstLoad = true;
                MainPage = new NavigationPage(new pageConfig())
                {
                    BarBackgroundColor = Color.FromHex("007aff"),
                    BarTextColor = Color.White
                };
            }
            else
            {
                GlobalVar.firstLoad = false;

                MainPage = new NavigationPage(new pageMainTab())
                {
                    BarBackgroundColor = Color.FromHex("007aff"),
                    BarTextColor = Color.White
                };
            }
        }

        protected override void OnStart()
        {
        }

        /// <summary>
        /// Subscribers get these messages through MessagingCenter; pageMain reconnects on appWake.
        /// </summary>
        protected override void OnSleep()
        {
            MessagingCenter.Send(this, "appSleep");
        }

        protected override async void OnResume()
        {
            MessagingCenter.Send(this, "appWake");
        }

        /// <summary>
        /// Parses config XML of switch and scene elements into the shared lists and alerts once per
        /// bad entry. Only when every entry parses does it save the text and close the app.
        /// </summary>
        private void ParseFromXML(string filecontent)
        {
            bool errorLoading = false;
            XDocument xmlDoc;
            // DTDs are rejected, so a document with a DOCTYPE makes the reader throw, and
            // whitespace-only text nodes are dropped.
            XmlReaderSettings readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                IgnoreWhitespace = true
            };
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(filecontent), readerSettings))
            {
                xmlDoc = XDocument.Load(reader);
            }

            // Clearing happens after the document loads, so XML that fails to load leaves the old
            // lists in place, while a bad entry later leaves only the good ones.
            GlobalVar.ZipatoSwitches.Clear();
            GlobalVar.ZipatoScenes.Clear();

            // Descendants finds elements at any depth, so a switch element inside a wrapper counts
            // as well as a top-level one. Each needs name, type and guid attributes: a missing one
            // throws NullReferenceException from .Value and a malformed guid throws
            // FormatException, both caught below.
            foreach (XElement XMLswitch in xmlDoc.Descendants("switch"))
            {
                try
                {
                    zSwitches zSwitch = new zSwitches();
                    zSwitch.Name = XMLswitch.Attribute("name").Value;
                    zSwitch.Type = XMLswitch.Attribute("type").Value;
                    zSwitch.uuid = Guid.Parse(XMLswitch.Attribute("guid").Value);
                    // Status starts off; pageMain reads the live value from the hub.
                    zSwitch.Status = false;
                    GlobalVar.ZipatoSwitches.Add(zSwitch);
                }
                catch (Exception err)
                {
                    errorLoading = true;
                    // An entry without a name is shown as its XML.
                    string strErrMessage = "Error processing switch " + (XMLswitch.Attribute("name")?.Value ?? XMLswitch.ToString());
                    // The alert is not awaited, so several bad entries queue several alerts while
                    // the loop goes on.
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", strErrMessage, "OK");
                    continue;
                }
            }

            foreach (XElement XMLscene in xmlDoc.Descendants("scene"))
            {
                try
                {
                    zScenes zScene = new zScenes();
                    zScene.Name = XMLscene.Attribute("name").Value;
                    zScene.uuid = Guid.Parse(XMLscene.Attribute("guid").Value);
                    GlobalVar.ZipatoScenes.Add(zScene);
                }
                catch (Exception err)
                {
                    errorLoading = true;
                    string strErrMessage = "Error processing scene " + (XMLscene.Attribute("name")?.Value ?? XMLscene.ToString());
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", strErrMessage, "OK");
                    continue;
                }
            }

            // Any bad entry skips both saving and closing, so the previously stored file is kept.
            if (errorLoading == false)
            {
                // Wait blocks until the file is written, so closing the app below cannot happen
                // first. OpenIfExists reuses the existing file.
                Task.Run(async () => {
                    IFile file1 = await FileSystem.Current.LocalStorage.CreateFileAsync("ZipaTenant.zcfg", CreationCollisionOption.OpenIfExists);
                    await file1.WriteAllTextAsync(filecontent);
                }).Wait();

                // DependencyService returns null when no platform registers ICloseApplication; the
                // app then stays open with the new lists.
                ICloseApplication closeApplication = DependencyService.Get<ICloseApplication>();

                if (closeApplication != null)
                {
                    closeApplication.closeApplication();
                }
            }


        }

        /// <summary>
        /// Reads the saved config file, if any, into the shared lists with the same attribute rules
        /// as ParseFromXML, awaiting each alert. When no file exists the lists stay empty.
        /// </summary>
        private async Task LoadDataFromLocal()
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;

            ExistenceCheckResult iExistResult = await rootFolder.CheckExistsAsync("ZipaTenant.zcfg");

            // Any result other than NotFound, including a folder, counts as present.
            if (iExistResult != ExistenceCheckResult.NotFound)
            {
                IFile file = await rootFolder.GetFileAsync("ZipaTenant.zcfg");
                System.IO.Stream fileStrm = await file.OpenAsync(PCLStorage.FileAccess.Read);

                // XDocument.Load reads the whole stream before it is disposed on the next line.
                cfgXML = XDocument.Load(fileStrm);
                fileStrm.Dispose();

                GlobalVar.ZipatoSwitches.Clear();
                GlobalVar.ZipatoScenes.Clear();

                foreach (XElement XMLswitch in cfgXML.Descendants("switch"))
                {
                    try
                    {
                        zSwitches newSwitch = new zSwitches();
                        newSwitch.Name = XMLswitch.Attribute("name").Value;
                        newSwitch.Type = XMLswitch.Attribute("type").Value;
                        newSwitch.uuid = Guid.Parse(XMLswitch.Attribute("guid").Value);
                        newSwitch.Status = false;
                        GlobalVar.ZipatoSwitches.Add(newSwitch);
                    }
                    catch (Exception err)
                    {
                        string strErrMessage = "Error processing switch " + XMLswitch.Attribute("name").Value;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", strErrMessage, "OK");
                        continue;
                    }

                }

                foreach (XElement XMLscene in cfgXML.Descendants("scene"))
                {
                    try
                    {
                        zScenes newScene = new zScenes();
                        newScene.Name = XMLscene.Attribute("name").Value;
                        newScene.uuid = Guid.Parse(XMLscene.Attribute("guid").Value);
                        GlobalVar.ZipatoScenes.Add(newScene);
                    }
                    catch (Exception err)
                    {
                        string strErrMessage = "Error processing scene " + XMLscene.Attribute("name").Value;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", strErrMessage, "OK");
                        continue;
                    }
                }
            }

        }

        /// <summary>
        /// Fills the shared lists with a fixed set of eight switches (six onoff, two slider) and
        /// seven scenes. It assigns new list objects rather than clearing the old ones, so a
        /// reference to an old list keeps the old contents.
        /// </summary>
        private void LoadDataManually()
        {
            GlobalVar.someVar = 1;

            GlobalVar.ZipatoSwitches = new System.Collections.Generic.List<zSwitches>();

            zSwitches light1 = new zSwitches();
            light1.Name = "Lights Hallway";
            light1.Type = "onoff";
            light1.uuid = new Guid("1b81ca15-92fb-43f2-a76f-66c0a3b499b6");
            light1.Status = false;
            GlobalVar.ZipatoSwitches.Add(light1);

            zSwitches light2 = new zSwitches();
            light2.Name = "Lights Kitchen Main";
            light2.Type = "onoff";
            light2.uuid = new Guid("6c784a2d-a9a8-4de9-b877-d7f0cd1af13a");
            light2.Status = false;
            GlobalVar.ZipatoSwitches.Add(light2);

            zSwitches light3 = new zSwitches();
            light3.Name = "Lights Kitchen Table";
            light3.Type = "onoff";
            light3.uuid = new Guid("0333e77a-4196-41a6-935f-a8506b7438ba");
            light3.Status = false;
            GlobalVar.ZipatoSwitches.Add(light3);

            zSwitches light4 = new zSwitches();
            light4.Name = "Lights Kitchen Reflectors";
            light4.Type = "onoff";
            light4.uuid = new Guid("dc14aeca-1b05-4280-b154-774cf526202e");
            light4.Status = false;
            GlobalVar.ZipatoSwitches.Add(light4);

            zSwitches light5 = new zSwitches();
            light5.Name = "Lights Kitchen Strip";
            light5.Type = "onoff";
            light5.uuid = new Guid("355b5a4e-c455-431c-aabb-19418b52c0fa");
            light5.Status = false;
            GlobalVar.ZipatoSwitches.Add(light5);

            zSwitches light6 = new zSwitches();
            light6.Name = "Lights Living LED";
            light6.Type = "onoff";
            light6.uuid = new Guid("af00cfec-7736-418c-bca3-2995e9eb3637");
            light6.Status = false;
            GlobalVar.ZipatoSwitches.Add(light6);

            zSwitches light7 = new zSwitches();
            light7.Name = "Lights Living Reflector";
            light7.Type = "slider";
            light7.uuid = new Guid("7f096cbc-b679-4e1f-a21f-16445f9065b5");
            light7.Status = false;
            GlobalVar.ZipatoSwitches.Add(light7);

            zSwitches light8 = new zSwitches();
            light8.Name = "Lights Living Ball";
            light8.Type = "slider";
            light8.uuid = new Guid("252c0382-94ed-45a2-94f6-afe8e71ea486");
            light8.Status = false;
            GlobalVar.ZipatoSwitches.Add(light8);

            GlobalVar.ZipatoScenes = new System.Collections.Generic.List<zScenes>();

            zScenes scene1 = new zScenes();
            scene1.Name = "Scene Lights Cozy";
            scene1.uuid = new Guid("497ea523-1fe9-4e07-bbd1-68252ee9ca12");
            GlobalVar.ZipatoScenes.Add(scene1);

            zScenes scene2 = new zScenes();
            scene2.Name = "Scene Lights TVTime";
            scene2.uuid = new Guid("3d271b57-dc04-4ec1-b7b0-1504761cb7bf");
            GlobalVar.ZipatoScenes.Add(scene2);

            zScenes scene3 = new zScenes();
            scene3.Name = "Scene Lights Max";
            scene3.uuid = new Guid("0b708181-ad55-48c4-8b8f-697642d6b634");
            GlobalVar.ZipatoScenes.Add(scene3);

            zScenes scene4 = new zScenes();
            scene4.Name = "Scene Lights minimum";
            scene4.uuid = new Guid("ffb2e434-34ff-4a12-b44b-473608fedf2a");
            GlobalVar.ZipatoScenes.Add(scene4);

            zScenes scene5 = new zScenes();
            scene5.Name = "Scene Lights Out";
            scene5.uuid = new Guid("e3305024-8ae2-4da1-a4e7-2b1977ad78af");
            GlobalVar.ZipatoScenes.Add(scene5);
            
            zScenes scene6 = new zScenes();
            scene6.Name = "Scene LED Only";
            scene6.uuid = new Guid("72fe921c-ff7d-451e-bf04-7eda9e8cdc82");
            GlobalVar.ZipatoScenes.Add(scene6);
            
            zScenes scene7 = new zScenes();
            scene7.Name = "TEST";
            scene7.uuid = new Guid("f0622838-1ef3-42a4-a2c1-ab0fdd70bb80");
            GlobalVar.ZipatoScenes.Add(scene7);
        }
    }
}
