using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Describes a full-text catalog. It has no collections.
    /// </summary>
    class FTCDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string AccentSensitivity { get; set; }

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"Name", Name},
                    {"AccentSensitivity", AccentSensitivity},
                };
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                var result = new Dictionary<string, Dictionary<string, List<string>>>();
                return result;
            }
        }
        public string ObjectName
        {
            get { return string.Format("{0}:{1}", TypeName, Name); }
        }
        public string TypeName { get { return "FTC"; } }
        public string Key { get; set; }
    }
}
