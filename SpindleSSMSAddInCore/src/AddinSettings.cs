using System.IO;
using System.Xml.Linq;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// The add-in's settings, kept as settings.xml in the add-in's folder under common application
    /// data; the add-in's logs go to the same folder.
    /// </summary>
    public class AddinSettings
    {
        private const string FileName = "settings.xml";

        public static AddinSettings Instance { get; private set; }

        public string Folder { get; private set; }

        /// <summary>
        /// Set only when the licence server accepts a registration (RegisterForm).
        /// </summary>
        public bool IsRegistered { get; internal set; }

        /// <summary>
        /// The address the registration data is sent to.
        /// </summary>
        public string LicenseServer { get; set; }

        public static void Init(string folder)
        {
            Directory.CreateDirectory(folder);
            var settings = new AddinSettings { Folder = folder, LicenseServer = "http://localhost:18090/register" };
            string path = Path.Combine(folder, FileName);
            if (File.Exists(path))
            {
                XElement xml = XElement.Load(path);
                settings.IsRegistered = (bool?)xml.Element("IsRegistered") ?? false;
                settings.LicenseServer = (string)xml.Element("LicenseServer") ?? settings.LicenseServer;
            }
            Instance = settings;
        }

        public void Save()
        {
            new XElement("AddinSettings",
                new XElement("IsRegistered", IsRegistered),
                new XElement("LicenseServer", LicenseServer)).Save(Path.Combine(Folder, FileName));
        }
    }
}
