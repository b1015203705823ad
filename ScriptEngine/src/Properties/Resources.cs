using System.IO;

namespace ScriptEngine.Properties
{
    /// <summary>
    /// The assembly's text resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The type catalogue (TypeMapper.xml).
        /// </summary>
        internal static string TypeMapper
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("ScriptEngine.Properties.TypeMapper.xml"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Read by SqlDecryptor2005, whose Decrypt does not use it: it stays empty.
        /// </summary>
        internal static string DecryptObject2005
        {
            get { return ""; }
        }
    }
}
