using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Descriptor for an XML schema collection. Data is the schema text of the collection.
    /// </summary>
    class XMLSCDescriptor : IDescriptor
    {
        public string Schema { get; set; }
        public string ColName { get; set; }
        public string Data { get; set; }

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"Schema", Schema},
                    {"ColName", ColName},
                    {"Data", Data}
                };
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get { return new Dictionary<string, Dictionary<string, List<string>>>(); }
        }

        public string ObjectName
        {
            // Example: "XMLSCDESCRIPTOR:dbo.OrderSchemas".
            get { return string.Format(TypeName + ":{0}.{1}", Schema, ColName); }
        }

        public string TypeName
        {
            get { return "XMLSCDESCRIPTOR"; }
        }

        public string Key { get; set; }
    }
}
