/*
 * Reads a rules XML file into a ScripterRulez. Attributes on the root give the connection, the
 * root path and the transaction flag, and an optional Common element gives the titles. Each
 * OtherTypes child becomes one AllTypes group. Inside a group, Type elements nest to any depth,
 * and each one carries patterns, passes with options and filters, include templates loaded from
 * files, and deployment options. Filters also load a second XML file that lists the values to
 * match.
 */
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;

namespace ScriptEngine.SMO.Parser
{
    public class ScripterRulezParser : IParser
    {
        public ScripterRulez Parse(string path)
        {
            ScripterRulez result = new ScripterRulez();
            XElement xml = XElement.Load(path);

            // Any attribute that is missing comes back as null rather than throwing.
            result.RootPath = xml.GetAttributeValue("path");
            // usetransaction is read as an int that defaults to 1, and only the value 1 gives
            // true, so "0" or "2" give false and non-numeric text throws FormatException.
            result.UseTransaction = xml.GetAttributeValue<int>("usetransaction", 1) == 1;
            result.ServerName = xml.GetAttributeValue("server");
            result.DataBase = xml.GetAttributeValue("database");
            result.Password = xml.GetAttributeValue("password");
            result.Login = xml.GetAttributeValue("login");

            XElement commonElement = xml.Element("Common");
            if (commonElement != null)
            {
                result.Title = commonElement.GetElementValue("Title");
                result.TitleContains = commonElement.GetElementValue("TitleContains");
            }

            // Only direct children named OtherTypes are used, each as its own group in document
            // order; Common and any other children are skipped.
            var xels = xml.Elements();
            foreach (XElement i in xels)
            {
                ScripterRulez.AllTypes type = new ScripterRulez.AllTypes();
                if (i.Name == "OtherTypes")
                {
                    var subTypes = ParseTypes(i);
                    type.Types = subTypes;
                    result.AllTypeOfTypes.Add(type);
                }
            }

            return result;
        }

        /// <summary>
        /// The method recurses on each Type element, so Type elements nested inside a Type become
        /// its Subtypes, to any depth; a null root gives an empty list.
        /// </summary>
        private List<TypeInfoItem> ParseTypes(XElement root)
        {
            List<TypeInfoItem> result = new List<TypeInfoItem>();

            if (root != null)
            {
                foreach (var el in root.Elements("Type"))
                {
                    TypeInfoItem typeItem = new TypeInfoItem();
                    typeItem.DbPropertyName = el.GetAttributeValue("dbpropertyname");
                    typeItem.Pattern = el.GetAttributeValue("pattern");
                    typeItem.Filter = el.GetAttributeValue("where");
                    // Bool attributes go through Convert, so "true" or "False" work, a missing or
                    // empty value gives false, and "1" throws FormatException.
                    typeItem.DeployIgnore = el.GetAttributeValue<bool>("deployignore", false);
                    typeItem.Title = el.GetAttributeValue<bool>("title", false);
                    // Each include attribute names a file whose whole text becomes the template; a
                    // missing attribute gives an empty string.
                    typeItem.IncludeBeforeTemplate = FileToString(el.GetAttributeValue("includebefore"));
                    typeItem.IncludeAfterTemplate = FileToString(el.GetAttributeValue("includeafter"));
                    typeItem.Passes = ParsePass(el);
                    typeItem.DeployOptions = ParseDeployOptions(el);
                    typeItem.Subtypes = ParseTypes(el);
                    result.Add(typeItem);
                    // This is assigned after Add, but the list holds the same object, so the value
                    // still shows up in the result.
                    typeItem.ScriptFileFinderClassName = el.GetAttributeValue("scriptfilefinderclassname");
                }
            }

            return result;
        }

        private List<TypeInfoItemPass> ParsePass(XElement t)
        {
            List<TypeInfoItemPass> result = new List<TypeInfoItemPass>();
            // Each Pass child becomes one pass, in order, and an element with no Pass children
            // gets an empty list.
            foreach (var el in t.Elements("Pass"))
            {
                TypeInfoItemPass oneResult = new TypeInfoItemPass();
                oneResult.Options = this.ParseScriptOptions(el);
                oneResult.Filter = ParseFilter(el);
                result.Add(oneResult);
            }
            return result;
        }

        private string FileToString(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return string.Empty;
            string res = "";
            // The file is read as UTF-16 little-endian (Encoding.Unicode), unless a byte order
            // mark selects another encoding, and a relative name resolves against the current
            // directory.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Unicode))
                {
                    res = sr.ReadToEnd();
                }
            }
            return res;
        }

        private DeploymentOptions ParseDeployOptions(XElement t)
        {
            DeploymentOptions o = new DeploymentOptions();
            // All four lists are created before looking for the DeploymentOptions element, so
            // callers always get non-null, possibly empty, lists.
            o.DependencyProperties = new List<string>();
            o.DependencyTypes = new List<string>();
            XElement deployOptions = t.Element("DeploymentOptions");
            o.Replace = new List<DeploymentOptions.ReplaceItem>();
            o.DependencyOrderFileReplace = new List<DeploymentOptions.ReplaceItem>();
            if (deployOptions != null)
            {
                // Children are matched by exact name and any other names are ignored. A repeated
                // DependencyOrderFile keeps only the last value, while both replace lists keep
                // every entry in order.
                foreach (var option in deployOptions.Elements())
                {
                    if ("DependencyOrderFile" == option.Name)
                    {
                        o.DependencyOrderFile = option.Value;
                    }
                    else if ("DependencyOrderFileReplace" == option.Name)
                    {
                        DeploymentOptions.ReplaceItem replace = new DeploymentOptions.ReplaceItem();
                        replace.ReplaceFrom = option.GetAttributeValue("from");
                        replace.ReplaceTo = option.GetAttributeValue("to");
                        o.DependencyOrderFileReplace.Add(replace);
                    }
                    else if ("DependencyProperty" == option.Name)
                    {
                        o.DependencyProperties.Add(option.Value);
                    }
                    else if ("DependencyType" == option.Name)
                    {
                        o.DependencyTypes.Add(option.Value);
                    }
                    else if ("Replace" == option.Name)
                    {
                        DeploymentOptions.ReplaceItem replace = new DeploymentOptions.ReplaceItem();
                        replace.ReplaceFrom = option.GetAttributeValue("from");
                        replace.ReplaceTo = option.GetAttributeValue("to");
                        o.Replace.Add(replace);
                    }
                }
            }
            return o;
        }

        private static TypeInfoItemPassFilter ParseFilter(XElement xel)
        {
            // With no Filter element the pass gets a null filter rather than an empty one.
            TypeInfoItemPassFilter result = null;
            XElement filterElement = xel.Element("Filter");
            if (filterElement != null)
            {
                result = new TypeInfoItemPassFilter();
                result.PropertyNames = new List<string>();
                result.PropertyValues = new List<List<string>>();

                foreach (var property in filterElement.Elements("FilterProperty"))
                {
                    result.PropertyNames.Add(property.GetAttributeValue("name"));
                }

                string filename = filterElement.GetAttributeValue("filelist");
                // filelist names a second XML file, and each child of its root becomes one row of
                // values.
                XElement filter = XElement.Load(filename);
                foreach (var filterElement1 in filter.Elements())
                {
                    List<string> row = new List<string>();
                    // Values follow the order of PropertyNames and are lowercased with the current
                    // culture; for names "schema" and "name", a row schema="DBO" name="Orders"
                    // gives ["dbo","orders"], and a row without one of those attributes throws
                    // NullReferenceException.
                    foreach (string s in result.PropertyNames)
                    {
                        string value = filterElement1.Attribute(s).Value;
                        row.Add(value.ToLower());
                    }
                    result.PropertyValues.Add(row);
                }
            }
            return result;
        }

        protected List<ScriptOptionItem> ParseScriptOptions(XElement t)
        {
            List<ScriptOptionItem> options = new List<ScriptOptionItem>();
            // Options are gathered from every ScriptingOptions child of the Pass into one flat
            // list.
            foreach (var option in t.Elements("ScriptingOptions").Elements("Option"))
            {
                ScriptOptionItem item = new ScriptOptionItem();
                item.Name = option.GetAttributeValue("name");
                item.Value = option.GetAttributeValue("value");
                options.Add(item);
            }
            return options;
        }
    }
}
