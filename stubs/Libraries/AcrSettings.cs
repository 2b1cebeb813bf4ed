// Stand-in for the Acr.Settings package (not served here): the values are kept in settings.xml in
// the app's local storage folder (see PCLStorage.cs), so the next start reads what an earlier one saved.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Acr.Settings
{
    public interface ISettings
    {
        T Get<T>(string key, T defaultValue = default(T));
        void Set<T>(string key, T value);
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(PCLStorage.FileSystem.Current.LocalStorage.Path, "settings.xml");

        static XElement Load() => File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("settings");

        public T Get<T>(string key, T defaultValue = default(T))
        {
            lock (gate)
            {
                XElement entry = Load().Elements("setting").FirstOrDefault(e => (string)e.Attribute("key") == key);
                return entry == null ? defaultValue : (T)Convert.ChangeType(entry.Value, typeof(T));
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (gate)
            {
                XElement settings = Load();
                settings.Elements("setting").Where(e => (string)e.Attribute("key") == key).Remove();
                settings.Add(new XElement("setting", new XAttribute("key", key), Convert.ToString(value)));
                settings.Save(FilePath);
            }
        }
    }
}
