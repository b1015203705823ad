/*
 * Holds the scripting settings (connection, root path, saver type and groups of item types) along
 * with RuleHandler, which turns a bracket pattern into a file path or a wildcard mask for one
 * scripted object. A pattern is split on [ and ]. A piece wrapped in % is a token: %RootPath% and
 * %DataBase% come from the settings, %ModuleName=x% gives x, and any other %a.b% reads a chain of
 * properties from the object by reflection. Any other piece is literal text. GenerateMask follows
 * the same steps but turns literal segments and module names into *.
 */
using System.Collections.Generic;
using ScriptEngine.ExecutionGraph;
using ScriptSaver = ScriptEngine.ExecutionGraph.ScriptSaver;
using System.Text.RegularExpressions;

namespace ScriptEngine
{
    internal class RuleHandler
    {
        /// <summary>
        /// With RootPath "C:\out", pattern "[%RootPath%]\[%Schema%].sql" splits into "",
        /// "%RootPath%", "\", "%Schema%" and ".sql". The empty piece is skipped, and for Schema
        /// "dbo" the result is "C:\out\dbo.sql".
        /// </summary>
        public static string Generate(ScripterRulez rulez, object scriptableObject, string pattern, bool isScrub)
        {
            string[] nodes = pattern.Split(new char[] { '[', ']' });
            string path = "";
            foreach (string node in nodes)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    if (node == "%RootPath%")
                    {
                        path += rulez.RootPath;
                    }
                    else if (node == "%DataBase%")
                    {
                        path += rulez.DataBase;
                    }
                    else if (node.StartsWith("%ModuleName="))
                    {
                        int equal = node.IndexOf('=');
                        // For "%ModuleName=Core%" (length 17, '=' at 11), Substring(12, 4) gives
                        // "Core", dropping the trailing %.
                        path += node.Substring(equal + 1, node.Length - equal - 2);
                    }
                    else if (node.StartsWith("%") && node.EndsWith("%"))
                    {
                        string desiredPropertyName = node.Substring(1, node.Length - 2);
                        string[] properties = desiredPropertyName.Split(new char[] { '.' });
                        object targetObject = scriptableObject;
                        foreach (string property in properties)
                        {
                            // Each dot-separated name is read as a public property of the current
                            // object. A null partway along throws on GetType, and the final value
                            // must be a string or the cast throws InvalidCastException.
                            System.Type tableInfoType = targetObject.GetType();
                            targetObject = tableInfoType.InvokeMember(property, System.Reflection.BindingFlags.GetProperty, null, targetObject, null);
                        }
                        // Scrubbing applies only to values read from the object, never to
                        // RootPath, DataBase or literal text.
                        path += isScrub ? Scrub((string)targetObject) : (string)targetObject;
                    }
                    else
                    {
                        path += node;
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Unlike Generate, object property values are always scrubbed here.
        /// </summary>
        public static string GenerateMask(ScripterRulez rulez, object scriptableObject, string pattern)
        {
            string[] nodes = pattern.Split(new char[] { '[', ']' });
            string path = "";
            foreach (string node in nodes)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    if (node == "%RootPath%")
                    {
                        path += rulez.RootPath;
                    }
                    else if (node == "%DataBase%")
                    {
                        path += rulez.DataBase;
                    }
                    else if (node.StartsWith("%ModuleName="))
                    {
                        path += "*";
                    }
                    else if (node.StartsWith("%") && node.EndsWith("%"))
                    {
                        string desiredPropertyName = node.Substring(1, node.Length - 2);
                        string[] properties = desiredPropertyName.Split(new char[] { '.' });
                        object targetObject = scriptableObject;
                        foreach (string property in properties)
                        {
                            System.Type tableInfoType = targetObject.GetType();
                            targetObject = tableInfoType.InvokeMember(property, System.Reflection.BindingFlags.GetProperty, null, targetObject, null);
                        }
                        path += Scrub((string)targetObject);
                    }
                    else
                    {
                        // Literal text is split on backslashes and every non-empty segment becomes
                        // *, so "\" stays "\" and ".sql" becomes "*". The earlier example
                        // therefore gives the mask "C:\out\dbo*".
                        string[] parts = node.Split(new char[] { '\\' });
                        for (int i = 0; i < parts.Length; i++)
                        {
                            if (parts[i].Length > 0)
                            {
                                parts[i] = "*";
                            }
                        }
                        path += string.Join("\\", parts);
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Only nodes that include their brackets are replaced. A non-empty settings value from
        /// GetValue wins; otherwise the known names map to the arguments, and an unknown bracketed
        /// name or any other node is returned unchanged.
        /// </summary>
        private static string GenerateFromNode(ScripterRulez rulez, string schemaName, string tableViewProcedureName, string objectName, string node)
        {
            string result = node;
            if (node.StartsWith("[") && node.EndsWith("]"))
            {
                if (string.IsNullOrEmpty(rulez.GetValue(node)))
                {
                    if ("[SchemaName]" == node)
                    {
                        result = schemaName;
                    }
                    else if ("[TableName]" == node)
                    {
                        result = tableViewProcedureName;
                    }
                    else if ("[TriggerName]" == node)
                    {
                        result = objectName;
                    }
                    else if ("[ViewName]" == node)
                    {
                        result = tableViewProcedureName;
                    }
                    else if ("[ProcedureName]" == node)
                    {
                        result = tableViewProcedureName;
                    }
                }
                else
                {
                    result = rulez.GetValue(node);
                }
            }
            return result;
        }

        /// <summary>
        /// Quote and &lt; &gt; ; : * / # | ? \ become '_', and @ ! % ' , { } = [ ] $ ( ) ^ ~ + .
        /// become '-', so "dbo.My:Proc" becomes "dbo-My_Proc".
        /// </summary>
        private static string Scrub(string name)
        {
            name = name.Replace('"', '_');
            name = Regex.Replace(name, "[<>;:*/#\\|\\?\\\\]", "_");
            name = Regex.Replace(name, @"[@!%',{}=\[\]\$\(\)\^]", "-");
            name = Regex.Replace(name, @"[~+\.]", "-");
            return name;
        }
    }

    public class ScripterRulez
    {
        public string RootPath
        {
            get;
            set;
        }
        public string ZipFile { get; set; }
        public string ServerName { get; set; }
        public string DataBase { get; set; }
        public string TablePathPattern { get; set; }
        public string TableFKeyPathPattern { get; set; }
        public string TableTriggerPathPattern { get; set; }
        public string ViewPathPattern { get; set; }
        public string ViewTriggerPathPattern { get; set; }
        public string ProcedurePathPattern { get; set; }
        public ScriptSaver.SaverType ScriptSaverType { get; set; }
        public bool UseTransaction { get; set; }
        /// <summary>
        /// Holds only the [ServerName] and [DataBase] tokens.
        /// </summary>
        Dictionary<string, string> m_dict;
        /// <summary>
        /// The parsers add one group for each OtherTypes or ScriptingItems element.
        /// </summary>
        public List<AllTypes> AllTypeOfTypes { get; set; }

        public string Title { get; set; }
        public string TitleContains { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// A login means SQL authentication, no login the process identity. "connect timeout=0"
        /// means wait indefinitely. CKDescriptorFactory copies this value as
        /// its command timeout, where 0 also means no limit.
        /// </summary>
        public string ConnectionString {
            get
            {
                return "Data Source=" + ServerName + ";" +
                            "Initial Catalog=" + DataBase + ";" +
                            "persist security info=False;" +
                            "user id=" + Login + ";" +
                            "password=" + Password + ";" +
                            "connection lifetime=0;" +
                            "pooling=True;" +
                            "min pool size=0;max pool size=100;" +
                            "connect timeout=0;" +
                            "integrated security=" + (string.IsNullOrEmpty(Login) ? "SSPI" : "False") + ";" +
                            "packet size=8000";
            }
        }


        /// <summary>
        /// Missing keys give "" instead of throwing. GenerateFromNode treats "" as unset. The server
        /// and database tokens follow ServerName and DataBase as they are now.
        /// </summary>
        public string GetValue(string key)
        {
            m_dict["[ServerName]"] = ServerName;
            m_dict["[DataBase]"] = DataBase;
            string result;
            if (!m_dict.TryGetValue(key, out result))
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Defaults are transactions on, no groups and the Files saver; both token entries start as
        /// null because the properties are still unset.
        /// </summary>
        public ScripterRulez()
        {
            UseTransaction = true;
            AllTypeOfTypes = new List<AllTypes>();
            m_dict = new Dictionary<string, string>();
            m_dict.Add("[ServerName]", ServerName);
            m_dict.Add("[DataBase]", DataBase);
            ScriptSaverType = ScriptSaver.SaverType.Files;
        }

        /// <summary>
        /// Types stays null until a parser assigns the parsed list.
        /// </summary>
        public class AllTypes
        {
            public List<TypeInfoItem> Types
            {
                get;
                set;
            }

            public AllTypes()
            {
            }
        }
    }

    /// <summary>
    /// Name and Value hold the raw name and value attribute text of an Option element.
    /// </summary>
    public class ScriptOptionItem
    {
        public string Name
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
    }
}
