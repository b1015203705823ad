using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ScriptEngine.ExecutionGraph
{
    // this class have a little bit more features than it is required now - it contains mapping 
    // between object names in database and C# classes that correspond to them plus information about where to store 
    // object definitions in scripting filesystem.
    public class TypeMapper
    {
        // this XML document is taken from the resources and used internally
        private string TypeMapperXML
        {
            get
            {
                return Properties.Resources.TypeMapper;
            }
        }

        private List<TypeGroup> _groups;
        
        // parse TypeMapper document and initializes all this class hierarchy
        public TypeMapper ()
        {
            _groups = new List<TypeGroup>();

            TextReader reader = new StringReader(TypeMapperXML);
            XElement xml = XElement.Load(reader);
    
            foreach (XElement e in xml.Elements("TypeGroup"))
            {
                TypeGroup tg = new TypeGroup(e);
                
                _groups.Add(tg);
            }

            // Links are resolved only after every group is parsed, so a group may inherit from one
            // declared later in the document.
            foreach (TypeGroup tg in _groups)
            {
                if (!string.IsNullOrEmpty(tg.Inherit))
                {
                    // If names repeat, the first group in document order is used.
                    TypeGroup inherit = _groups.FirstOrDefault(e => {return e.Name == tg.Inherit;});

                    if (inherit == null)
                    {
                        throw new System.Exception("TypeGroup " + tg.Name + " inherits from absent " + tg.Inherit);
                    }

                    tg.SetInherit(inherit);
                }
            }
        }

        public TypeGroup GetTypeGroupByName(string name)
        {
            var r = _groups.FirstOrDefault(e => {return e.Name == name;});

            return r;
        }

        public TypeGroup GetTypeGroupByVersion(string version)
        {
            // This is a prefix match in document order. For example, "12.0.4" takes the first
            // group whose version is "12", "12.0" or another prefix of it. Null is returned when
            // nothing matches.
            var r = _groups.FirstOrDefault(e => {return version.StartsWith(e.Version);});

            return r;
        }

    }
}
