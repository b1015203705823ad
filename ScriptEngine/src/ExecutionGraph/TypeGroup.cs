/*
 * Reads one TypeGroup XML element into per-type settings, a sql-type index and global data
 * entries, and turns them into scripting plans. The constructor fills only the group's own
 * dictionaries. A parent group is linked later through SetInherit. After that, the Types,
 * TypesBySqlType and GlobalDatas getters return freshly merged copies in which this group's
 * entries override the parent's. CreateScriptingPlan, CreateScriptingItem and GetTypeInfoBySqlType
 * all read through these merged views, so inherited types count too.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ScriptEngine.ExecutionGraph
{
    // this class contains information about types and global datas in single database version
    // we can inherit TypeGroup in another TypeGroup
    // this classes are used by TypeMapper that creates different types of object according to their original
    // names in database
    public class TypeGroup
    {
        // key is typename from "name" attribute
        public Dictionary<string, TypeInfo> Types
        {
            get
            {
                // Parent entries are copied first and own entries then overwrite matching keys,
                // e.g. parent {A:p1, B:p2} and own {B:c2} give {A:p1, B:c2}; the parent's getter
                // merges its own parent the same way. Each call builds a new dictionary, so
                // changes to it do not reach this group.
                if (_inherit != null)
                {
                    var merged = new Dictionary<string, TypeInfo>(_inherit.Types);
                    foreach (var item in _types)
                    {
                        merged[item.Key] = item.Value;
                    }
                    return merged;
                }
                return _types;
            }
        }

        /// <summary>
        /// Keyed by sqltype and merged the same way as Types; types whose sqltype is NONE never
        /// appear here.
        /// </summary>
        public Dictionary<string, TypeInfo> TypesBySqlType {
            get
            {
                if (_inherit != null)
                {
                    var merged = new Dictionary<string, TypeInfo>(_inherit.TypesBySqlType);
                    foreach (var item in _typesBySqlType)
                    {
                        merged[item.Key] = item.Value;
                    }
                    return merged;
                }
                return _typesBySqlType;
            }
        }

        // key is typename from "name" attribute
        public Dictionary<string, GlobalDataInfo> GlobalDatas
        {
            get
            {
                if (_inherit != null)
                {
                    var merged = new Dictionary<string, GlobalDataInfo>(_inherit.GlobalDatas);
                    foreach (var item in _globalDatas)
                    {
                        merged[item.Key] = item.Value;
                    }
                    return merged;
                }
                return _globalDatas;
            }
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Inherit { get; private set; }

        /// <summary>
        /// Null until SetInherit is called; while null, the three getters return the group's own
        /// dictionaries directly.
        /// </summary>
        private TypeGroup _inherit;
        private Dictionary<string, TypeInfo> _types;
        private Dictionary<string, GlobalDataInfo> _globalDatas;
        private Dictionary<string, TypeInfo> _typesBySqlType;

        public TypeGroup(XElement root)
        {
            _types = new Dictionary<string, TypeInfo>();
            _typesBySqlType = new Dictionary<string, TypeInfo>();
            _globalDatas = new Dictionary<string, GlobalDataInfo>();

            // The name and version attributes are required; inherit is optional and only records
            // the parent's name here.
            Name = root.Attribute("name").Value;
            Version = root.Attribute("version").Value;
            var inherit = root.Attribute("inherit");

            if (inherit != null)
            {
                Inherit = inherit.Value;
            }

            // A Types element is required, and each Type needs Factory, ScriptOption and
            // TemplateGenerator children with assembly and typename attributes, plus priority,
            // pattern and sqltype attributes; a missing one fails with a null reference.
            foreach (XElement e in root.Element("Types").Elements("Type"))
            {
                TypeInfo typeInfo = new TypeInfo();
                // A non-numeric priority makes Convert.ToInt32 throw.
                typeInfo.Priority = System.Convert.ToInt32(e.Attribute("priority").Value);
                typeInfo.FactoryAssemblyName = e.Element("Factory").Attribute("assembly").Value;
                typeInfo.FactoryTypeName = e.Element("Factory").Attribute("typename").Value;
                typeInfo.ScriptOptionAssemblyName = e.Element("ScriptOption").Attribute("assembly").Value;
                typeInfo.ScriptOptionTypeName = e.Element("ScriptOption").Attribute("typename").Value;
                typeInfo.TemplateGeneratorAssemblyName = e.Element("TemplateGenerator").Attribute("assembly").Value;
                typeInfo.TemplateGeneratorTypeName = e.Element("TemplateGenerator").Attribute("typename").Value;
                typeInfo.TypePathPattern = e.Attribute("pattern").Value;
                typeInfo.SqlType = e.Attribute("sqltype").Value;

                
                var transactional = e.Attribute("transactional");
                if (transactional != null)
                {
                    // Only the value 1 gives true and any other value gives false; an absent
                    // attribute keeps the default true set by TypeInfo.
                    typeInfo.Transactional = transactional.Value == "1";
                }

                if (typeInfo.SqlType == "")
                {
                    throw new System.Exception("sqltype for " + e.Attribute("name") + " can't be empty");
                }

                // Only the exact, case-sensitive text true marks the type as top level.
                if (e.Attribute("TopLevel") != null && e.Attribute("TopLevel").Value == "true")
                {
                    typeInfo.IsTop = true;
                }

                // we don't substitute item that was define in inherited type group
                Types.Add(e.Attribute("name").Value, typeInfo);

                // Inside the constructor _inherit is still null, so Types above returned _types
                // itself and the Add went into this group's own dictionary; a repeated name or a
                // repeated non-NONE sqltype makes Dictionary.Add throw.
                if (typeInfo.SqlType != "NONE")
                {
                    _typesBySqlType.Add(typeInfo.SqlType, typeInfo);
                }
            }

            // GlobalDatas is optional; its entries go into _globalDatas the same way as types, and
            // a repeated name throws.
            var globalDatasXml = root.Element("GlobalDatas");
            if (globalDatasXml != null)
            {
                foreach (XElement globalDataXml in globalDatasXml.Elements("GlobalData"))
                {
                    GlobalDataInfo globalDataInfo = new GlobalDataInfo();
                    globalDataInfo.Name = globalDataXml.Attribute("name").Value;
                    globalDataInfo.AssemblyName = globalDataXml.Attribute("assembly").Value;
                    globalDataInfo.TypeName = globalDataXml.Attribute("typename").Value;

                    // we don't substitute item that was define in inherited type group
                    GlobalDatas.Add(globalDataInfo.Name, globalDataInfo);
                }
            }
        }

        /// <summary>
        /// Links the parent once all groups exist; from then on the merged getters include the
        /// parent's entries.
        /// </summary>
        public void SetInherit(TypeGroup tg2)
        {
            this._inherit = tg2;
        }

        public ScriptingPlan CreateScriptingPlan()
        {
            ScriptingPlan scriptingPlan = new ScriptingPlan();
            // Iterates the merged view, so types inherited from the parent are planned along with
            // this group's own.
            foreach (var typeName in Types)
            {
                ScriptingItem scriptingItem = CreateScriptingItem(typeName.Key);

                scriptingPlan.AddScriptingItem(scriptingItem);
            }
            return scriptingPlan;
        }

        public ScriptingItem CreateScriptingItem(string typename)
        {
            ScriptingItem scriptingItem = new ScriptingItem();
            TypeInfo typeInfo;
            // Types builds a fresh merged copy on each lookup; an unknown typename throws rather
            // than returning an empty item.
            if (Types.TryGetValue(typename, out typeInfo))
            {
                scriptingItem.TypeName = typename;
                scriptingItem.Pattern = typeInfo.TypePathPattern;
                scriptingItem.UseTransaction = typeInfo.Transactional;
            }
            else
            {
                throw new System.Exception("Typename " + typename + " is not found in Types collection");
            }

            return scriptingItem;
        }

        public TypeInfo GetTypeInfoBySqlType(string sqlType)
        {
            TypeInfo result = null;
            // Returns null when no type has this sqltype, including NONE types, which are never
            // indexed.
            TypesBySqlType.TryGetValue(sqlType, out result);

            return result;
        }
    }

    // describes properties of a type
    public class TypeInfo
    {
        /// <summary>
        /// Transactional defaults to true, which a Type element keeps unless it sets a
        /// transactional attribute.
        /// </summary>
        public TypeInfo()
        {
            this.Transactional = true;
        }

        public string FactoryAssemblyName { get; set; }
        public string FactoryTypeName { get; set; }

        public string ScriptOptionAssemblyName { get; set; }
        public string ScriptOptionTypeName { get; set; }

        public string TemplateGeneratorAssemblyName { get; set; }
        public string TemplateGeneratorTypeName { get; set; }

        public string TypePathPattern { get; set; }
        public int Priority { get; set; }
        public string SqlType { get; set; }
        public bool IsTop { get; set; }

        // is generation should be in a transaction or not
        public bool Transactional { get; set; }
    }
}
