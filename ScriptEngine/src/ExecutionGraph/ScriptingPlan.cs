/*
 * Holds a scripting plan: connection settings, output options, global properties and an ordered
 * list of scripting items. ParseXML reads the plan's XML. ParseCommon fills the Common section and
 * builds the connection string through ParseConnection. Each parsed item then passes through
 * AddScriptingItem, which resolves its properties against the global ones. SaveToFile writes much
 * of the plan back as XML, and GetProperty and SetProperty read and replace global properties by
 * name. A plan may carry a second plan for the dependency graph, parsed from a file that the first
 * one names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Data.SqlClient;
using ScriptEngine.Templates;

namespace ScriptEngine.ExecutionGraph
{
    public class ScriptingPlan
    {
        public List<ScriptingItem> Items { get; private set; }
        /// <summary>
        /// Global properties in file order; lookups by name take the first match.
        /// </summary>
        public List<Tuple<string, ScriptTemplate>> Properties { get; private set; }
        public string ConnectionString { get; set; }
        public bool RemoveOutput { get; set; }
        public string Title { get; set; }
        public string TitleContains { get; set; }
        public ScriptSaver.SaverType SaverType { get; set; }
        public string LogDir { get; set; }
  
        public string DataBase { get; set; }
        public string Server { get; set; }
        public bool CreateDependencyGraph { get; set; }
        /// <summary>
        /// Parsed from the file named by the DependencyGraph source attribute; null when there is
        /// none.
        /// </summary>
        public ScriptingPlan DependencyGraphScriptingPlan { get; set; }
        /// <summary>
        /// Pairs of the what and to attribute values, in file order, duplicates kept.
        /// </summary>
        public List<Tuple<string, string>> DependencyGraphJoins { get; set; }

        public ScriptingPlan()
        {
            Items = new List<ScriptingItem>();
            Properties = new List<Tuple<string, ScriptTemplate>>();
            DependencyGraphJoins = new List<Tuple<string, string>>();
        }

        /// <summary>
        /// Common is parsed before the items, so global properties exist when AddScriptingItem
        /// resolves each item's properties. A missing ScriptingItems element or a missing required
        /// attribute makes a call on null throw.
        /// </summary>
        public static ScriptingPlan ParseXML(TextReader reader)
        {
            ScriptingPlan res = new ScriptingPlan();

            // XElement.Load reads the whole document; the name of the root element is not checked.
            XElement root = XElement.Load(reader);
            ParseCommon(res, root);
          
            foreach ( 
                XElement scriptingItemEl in 
                    root.Element( "ScriptingItems" ).Elements())
            {
                // typename and pattern are required, and ScriptingOptions must exist, though it
                // may be empty.
                var item = new ScriptingItem();
                item.TypeName = scriptingItemEl.Attribute("typename").Value;
                item.Pattern = scriptingItemEl.Attribute("pattern").Value;

                // ScriptingOptions
                foreach (var optEl in
                    scriptingItemEl.Element("ScriptingOptions").Elements("Option"))
                {
                    // Options keep file order and any duplicate names.
                    item.Options.Add(
                      new KeyValuePair<string, string>(
                        optEl.Attribute("name").Value,
                        optEl.Attribute("value").Value
                    ));
                }

                // properties
                XElement props = scriptingItemEl.Element("Properties");
                if (props != null)
                {
                    foreach (var propEl in props.Elements("Property"))
                    {
                        // Item property values are stored as templates here and evaluated later in
                        // AddScriptingItem.
                        ScriptTemplate tem = new ScriptTemplate(propEl.Attribute("value").Value);
                        item.Properties.Add(
                            new Tuple<string, ScriptTemplate>(
                                propEl.Attribute("name").Value,
                                tem
                            ));
                    }
                }
                // externalFileFinder
                XElement fileFinder = scriptingItemEl.Element("ExternalFileFinder");
                // ExternalFileFinder needs both assembly and typename attributes.
                if (fileFinder != null)
                {
                    item.FileFinderAssembly = fileFinder.Attribute("assembly").Value;
                    item.FileFinderTypeName = fileFinder.Attribute("typename").Value;
                }


                // filters
                XElement filters = scriptingItemEl.Element("Filters");
                if (filters != null)
                {
                    JoinRule rule;
                    var joinAttr = filters.Attribute("join");
                    // A missing join, or ALL in any case, gives ALL; every other value, not only
                    // ANY, gives ANY.
                    if (joinAttr == null || filters.Attribute("join").Value.ToUpper() == "ALL")
                    {
                        rule = JoinRule.ALL;
                    }
                    else
                    {
                        rule = JoinRule.ANY;
                    }

                    foreach (var filter in filters.Elements("Filter"))
                    {
                        // The filter is created on the first Filter child, so a Filters element
                        // with no children leaves item.Filter null.
                        if (item.Filter == null)
                            item.Filter = new ScriptFilter(rule);
                        string filterValue = filter.Attribute("value").Value;
                        var invertAttr = filter.Attribute("invert");
                        bool invert;
                        // invert is true for any value except a case-insensitive false, so
                        // invert="no" still inverts.
                        if (invertAttr == null || filter.Attribute("invert").Value.ToLower() == "false")
                        {
                            invert = false;
                        }
                        else
                        {
                            invert = true;
                        }
                        item.Filter.AddFilterItem(filterValue, invert);

                    }
                }

                res.AddScriptingItem(item);
                var useTransactionAttr = scriptingItemEl.Attribute("usetransaction");
                if (useTransactionAttr != null)
                {
                    // Only the exact text 1 means true; any other value, including true, sets
                    // false. Without the attribute the item keeps its default.
                    item.UseTransaction = useTransactionAttr.Value == "1" ? true : false;
                }
                var deployInParallelAttr = scriptingItemEl.Attribute("deployinparallel");
                if (deployInParallelAttr != null)
                {
                    item.DeployInParallel = deployInParallelAttr.Value == "1" ? true : false;
                }
            }

            return res;
        }

        /// <summary>
        /// Without a Common element nothing here is read, not even the connection, so
        /// ConnectionString stays null.
        /// </summary>
        static void ParseCommon(ScriptingPlan sp, XElement el)
        {
            if (el.Element("Common") != null)
            {
                // read title
                sp.Title = el.Element("Common").Element("Title") == null ? null : el.Element("Common").Element("Title").Value;
                sp.TitleContains = el.Element("Common").Element("TitleContains") == null ? null : el.Element("Common").Element("TitleContains").Value;
                // read remove output flag
                sp.RemoveOutput = el.Element("Common").Element("RemoveOutput") != null && Boolean.Parse(el.Element("Common").Element("RemoveOutput").Value);
                // read log path
                sp.LogDir = el.Element("Common").Element("LogDir") == null ? null : el.Element("Common").Element("LogDir").Value;
                // read dependency graph attribute
                XElement depGraphAtt = el.Element("Common").Element("DependencyGraph");
                // DependencyGraph must hold text Boolean.Parse accepts, or this throws
                // FormatException; the source attribute is read even when the value is false.
                sp.CreateDependencyGraph = depGraphAtt != null && Boolean.Parse(depGraphAtt.Value);
                if (depGraphAtt != null && depGraphAtt.Attribute("source") != null)
                {
                    string scriptingPlanPath = depGraphAtt.Attribute("source").Value;
                    // The source path is used as written, so a relative path resolves against the
                    // working directory; the nested plan is parsed in full, including its own
                    // Common section and connection.
                    if (!File.Exists(scriptingPlanPath))
                        throw new Exception("Scripting plan for dependency graph "+scriptingPlanPath+" is not found");
                    using (StreamReader reader = new StreamReader(scriptingPlanPath))
                    {
                        sp.DependencyGraphScriptingPlan = ParseXML(reader);
                    }
                }
                // read dependency graph joins
                XElement depGraphJoins = el.Element("Common").Element("DependencyGraphJoins");
                if (depGraphJoins != null)
                {
                    foreach (var join in depGraphJoins.Elements("DependencyGraphJoin"))
                    {
                        // Both attributes are required on every join; a missing one stops parsing.
                        if (join.Attribute("what") == null || join.Attribute("to") == null)
                            throw new Exception("can't find what or to attributes in DependencyGraphJoin node: " + join.ToString());
                        string what = join.Attribute("what").Value;
                        string to = join.Attribute("to").Value;
                        Tuple<string, string> t = new Tuple<string,string>(what, to);
                        sp.DependencyGraphJoins.Add(t);
                    }
                }
                // read files saver type
                sp.SaverType = ScriptSaver.SaverType.Files;
                XElement saverTypeEl;
                // SaverType must be present, but a value that does not parse leaves the Files
                // default set just above.
                if ( (saverTypeEl = el.Element("Common").Element("SaverType")) == null )
                {
                    throw new Exception("script plan doesn't contain SaverType");
                }
                ScriptSaver.SaverType svType;
                // Enum.TryParse here is case-sensitive and also accepts numeric text.
                if (Enum.TryParse<ScriptSaver.SaverType>(saverTypeEl.Value, out svType))
                {
                    sp.SaverType = svType;
                }


                // read properties
                XElement properties = el.Element("Common").Element("Properties");
                if (properties != null)
                {
                    // Global property values stay unevaluated templates; GetProperty and
                    // AddScriptingItem evaluate them when needed.
                    foreach (var prEl in properties.Elements("Property"))
                    {
                        string name = prEl.Attribute("name").Value;
                        ScriptTemplate t = new ScriptTemplate(prEl.Attribute("value").Value);
                        Tuple<string, ScriptTemplate> prop = new Tuple<string, ScriptTemplate>(name, t);
                        sp.Properties.Add(prop);
                    }
                }

                // read connection
                ParseConnection(sp, el);
            }
        }

        /// <summary>
        /// Connection is required, and so are its server, database, integratedsecurity, login and
        /// password attributes; only ConnectTimeout is optional. DataBase and Server are copied
        /// back from the builder so they match the connection string.
        /// </summary>
        static void ParseConnection(ScriptingPlan sp, XElement el)
        {

            var conxEl = el.Element("Common").Element("Connection");
            if (conxEl == null)
                throw new Exception("Connection is not found");

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = conxEl.Attribute( "server").Value;
            builder.InitialCatalog = conxEl.Attribute( "database").Value;
            // Boolean.Parse takes true or false in any case and trims surrounding whitespace;
            // other text throws.
            builder.IntegratedSecurity = Boolean.Parse(conxEl.Attribute("integratedsecurity").Value);
            builder.UserID = conxEl.Attribute("login").Value;
            builder.Password = conxEl.Attribute("password").Value;
            if (conxEl.Attribute("ConnectTimeout") != null)
            {
                // Convert.ToInt32 throws on text that is not a whole number.
                builder.ConnectTimeout = Convert.ToInt32(conxEl.Attribute("ConnectTimeout").Value);
            }
            sp.ConnectionString = builder.ConnectionString;
            sp.DataBase = builder.InitialCatalog;
            sp.Server = builder.DataSource;
        }

        /// <summary>
        /// Rewrites the item's properties before storing it. Each global is evaluated with no
        /// fields. Each item property is evaluated against those values and wrapped in a new
        /// template. Globals the item does not name are then appended unevaluated. Example: globals
        /// A and B with item properties B and C give B and C evaluated, then A. Duplicate global
        /// names make Dictionary.Add throw.
        /// </summary>
        public void AddScriptingItem( ScriptingItem item )
        {
            // substite global properties in item properties
            if (Properties.Count > 0 || item.Properties.Count > 0)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                foreach (var p in Properties)
                {
                    properties.Add(p.Item1, p.Item2.Generate(null, null, null));
                }
                List<Tuple<string, ScriptTemplate>> input = new List<Tuple<string, ScriptTemplate>>();
                foreach (var it in item.Properties)
                {
                    input.Add( new Tuple<string, ScriptTemplate>(it.Item1, new ScriptTemplate(it.Item2.Generate(properties, null, null))) );
                }
                foreach (var p in Properties)
                {
                    // Name matching is exact and case-sensitive.
                    if (input.FirstOrDefault(e => e.Item1 == p.Item1) == null)
                    {
                        input.Add(new Tuple<string, ScriptTemplate>(p.Item1, p.Item2));
                    }
                }
                // The list is cleared and refilled in place, so the item keeps the same list
                // object.
                item.Properties.Clear();
                item.Properties.AddRange(input);
            }


            Items.Add(item);
        }

        /// <summary>
        /// Writes the plan as XML to writer. Null strings become empty elements, so a Title read
        /// back is an empty string, not null. Dependency graph joins, the dependency graph source
        /// and item filters are not written.
        /// </summary>
        public void SaveToFile(TextWriter writer)
        {
            XElement el = new XElement("ScriptingPlan");
            XElement common = new XElement("Common");
            
            XElement connection = new XElement("Connection");
            // The builder parses ConnectionString back into the parts that ParseConnection reads.
            SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder(ConnectionString);
            connection.SetAttributeValue("server", conBuilder.DataSource);
            connection.SetAttributeValue("database", conBuilder.InitialCatalog);
            connection.SetAttributeValue("integratedsecurity", conBuilder.IntegratedSecurity ? "true" : "false");
            connection.SetAttributeValue("login", conBuilder.UserID);
            connection.SetAttributeValue("password", conBuilder.Password);
            // Writes the timeout that ConnectionString names, else 180.
            connection.SetAttributeValue("ConnectTimeout", conBuilder.ShouldSerialize("Connect Timeout") ? conBuilder.ConnectTimeout : 180);
            common.Add(connection);
            
            XElement title = new XElement("Title");
            title.Value = Title == null ? "" : Title;
            common.Add(title);

            XElement titleContains = new XElement("TitleContains");
            titleContains.Value = TitleContains == null ? "" : TitleContains;
            common.Add(titleContains);

            XElement removeOutput = new XElement("RemoveOutput");
            removeOutput.Value = RemoveOutput ? "true" : "false";
            common.Add(removeOutput);

            XElement logDir = new XElement("LogDir");
            logDir.Value = LogDir == null ? "" : LogDir;
            common.Add(logDir);

            XElement dependencyGraph = new XElement("DependencyGraph");
            dependencyGraph.Value = CreateDependencyGraph ? "true" : "false";
            common.Add(dependencyGraph);

            XElement saverType = new XElement("SaverType");
            // Written as the enum name, which ParseCommon parses back.
            saverType.Value = SaverType.ToString();
            common.Add(saverType);

            XElement properties = new XElement("Properties");
            // The Properties element is written even when empty, and each entry holds the template
            // source text rather than its evaluated value.
            foreach (var prop in Properties)
            {
                XElement propEl = new XElement("Property");
                propEl.SetAttributeValue("name", prop.Item1);
                propEl.SetAttributeValue("value", prop.Item2.Template);
                properties.Add(propEl);
            }
            common.Add(properties);


            el.Add(common);
            
            XElement scriptingItems = new XElement("ScriptingItems");
            foreach (ScriptingItem item in Items)
            { 
                XElement scriptItem = new XElement("ScriptItem");
                scriptItem.SetAttributeValue("typename", item.TypeName);
                scriptItem.SetAttributeValue("pattern", item.Pattern);
                // title is always written as true; ParseXML does not read it.
                scriptItem.SetAttributeValue("title", "true");
                // These flags are written only when false, as 0; when true the attribute is left
                // out.
                if (!item.UseTransaction)
                {
                    scriptItem.SetAttributeValue("usetransaction", "0");
                }
                if (!item.DeployInParallel)
                {
                    scriptItem.SetAttributeValue("deployinparallel", "0");
                }
                XElement options = new XElement("ScriptingOptions");
                if (item.Options != null)
                {
                    foreach (var opt in item.Options)
                    {
                        XElement optEl = new XElement("Option");
                        optEl.SetAttributeValue("name", opt.Key);
                        optEl.SetAttributeValue("value", opt.Value);
                        options.Add(optEl);
                    }
                }
                
                // save properties
                if (item.Properties.Count > 0)
                {
                    // AddScriptingItem has already resolved these, so this writes evaluated item
                    // values plus copied global templates.
                    XElement itemProps = new XElement("Properties");
                    foreach (Tuple<string, ScriptTemplate> prop in item.Properties)
                    {
                        XElement itemProp = new XElement("Property");
                        itemProp.SetAttributeValue("name", prop.Item1);
                        itemProp.SetAttributeValue("value", prop.Item2.Template);
                        itemProps.Add(itemProp);
                    }
                    scriptItem.Add(itemProps);
                }

                // ScriptingOptions is written even when empty, since ParseXML requires it.
                scriptItem.Add(options);
                
                // Written only when both parts are set, which matches the two attributes ParseXML
                // requires.
                if (item.FileFinderTypeName != null && item.FileFinderAssembly != null)
                {
                    XElement fileFinder = new XElement("ExternalFileFinder");
                    fileFinder.SetAttributeValue("assembly",  item.FileFinderAssembly);
                    fileFinder.SetAttributeValue("typename",  item.FileFinderTypeName);
                    scriptItem.Add(fileFinder);
                }
                scriptingItems.Add(scriptItem);
            }

            el.Add(scriptingItems);
            el.Save(writer);
        }

        /// <summary>
        /// Evaluates the first global property with the given name, with no fields; returns null
        /// when no name matches.
        /// </summary>
        public Tuple<string, string> GetProperty(string name)
        {
            Tuple<string, string> res = null;
            var prop = Properties.FirstOrDefault(e => e.Item1 == name);
            if (prop != null)
            {
                string val = prop.Item2.Generate(null, null, null);
                res = new Tuple<string, string>(prop.Item1, val);
            }
            return res;
        }

        /// <summary>
        /// Replaces the first property with that name in place, keeping its position, or appends a
        /// new one. Items already added keep the values resolved when they were added.
        /// </summary>
        public void SetProperty(string name, string value)
        {
          
            ScriptTemplate template = new ScriptTemplate(value);
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i].Item1 == name)
                {
                    Properties[i] = new Tuple<string, ScriptTemplate>(name, template);
                    return;
                }
            }
            // property not found, add it
            Properties.Add(new Tuple<string, ScriptTemplate>(name, template));
        }
    }
}
