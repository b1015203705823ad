using System.IO;

namespace DBCompareEngine.Properties
{
    /// <summary>
    /// The assembly's text resources: the report page and the files it links.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The compare report page (Compare.html) that DocumentCreater fills.
        /// </summary>
        internal static string Compare
        {
            get { return Load("Compare.html"); }
        }

        internal static string jquery_min
        {
            get { return Load("jquery.min.js"); }
        }

        internal static string bootstrap_min
        {
            get { return Load("bootstrap.min.css"); }
        }

        private static string Load(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("DBCompareEngine.Properties." + name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
