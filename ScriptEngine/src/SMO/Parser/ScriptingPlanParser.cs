/*
 * Reads a plan-style XML file into the same ScripterRulez that ScripterRulezParser fills. Common
 * gives the titles, the connection, named properties set by reflection and the saver type. Each
 * ScriptingItems element becomes one AllTypes group of nested ScriptItem elements. Items get at
 * most one pass, no filters, no include templates and empty deployment options. Patterns written
 * as ${...} are rewritten into the [%...%] form that RuleHandler reads. No usetransaction or path
 * attribute is read, so UseTransaction keeps its default of true and RootPath can only come from
 * Properties.
 */
using ScriptEngine.ExecutionGraph;
using ScriptSaver = ScriptEngine.ExecutionGraph.ScriptSaver;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace ScriptEngine.SMO.Parser
{
    public class ScriptingPlanParser : IParser
    {
        public ScripterRulez Parse(string path)
        {
            ScripterRulez result = new ScripterRulez();
            XElement xml = XElement.Load(path);

            foreach (XElement el in xml.Elements())
            {
                // Both name checks run for every child, so a repeated Common overwrites earlier
                // values and each ScriptingItems adds another group.
                if (el.Name == "Common")
                {
                    result.Title = el.GetElementValue("Title");
                    result.TitleContains = el.GetElementValue("TitleContains");
                    XElement connection = el.Element("Connection");
                    if (connection != null)
                    {
                        result.ServerName = connection.GetAttributeValue("server");
                        result.DataBase = connection.GetAttributeValue("database");
                        result.Password = connection.GetAttributeValue("password");
                        result.Login = connection.GetAttributeValue("login");
                    }

                    ParseProperties(el.Element("Properties"), result);
                    XElement saverTypeElement = el.Element("SaverType");
                    if (saverTypeElement != null)
                    {
                        ScriptSaver.SaverType saverType;
                        // Enum.TryParse is case-sensitive and also accepts numeric text; text it
                        // can't parse falls back to Files, and a missing SaverType keeps the
                        // constructor's default of Files.
                        if (System.Enum.TryParse(saverTypeElement.Value, out saverType))
                        {
                            result.ScriptSaverType = saverType;
                        }
                        else
                        {
                            result.ScriptSaverType = ScriptSaver.SaverType.Files;
                        }
                    }
                }
                if (el.Name == "ScriptingItems")
                {
                    ScripterRulez.AllTypes type = new ScripterRulez.AllTypes();
                    var subTypes = ParseTypes(el);
                    type.Types = subTypes;
                    result.AllTypeOfTypes.Add(type);
                }
            }

            return result;
        }

        private void ParseProperties(XElement properties, ScripterRulez rulez)
        {
            if (properties == null)
                return;

            var type = typeof(ScripterRulez);
            foreach (XElement el in properties.Elements("Property"))
            {
                // The name is matched case-sensitively against public properties and unknown names
                // are skipped. The value is always a string, so a non-string property such as
                // UseTransaction makes SetValue throw ArgumentException.
                PropertyInfo pi = type.GetProperty(el.GetAttributeValue("name"));
                if (pi != null)
                    pi.SetValue(rulez, el.GetAttributeValue("value"), null);
            }
        }

        /// <summary>
        /// The method recurses on ScriptItem children, so nested items become Subtypes; typename
        /// fills DbPropertyName.
        /// </summary>
        private List<TypeInfoItem> ParseTypes(XElement root)
        {
            List<TypeInfoItem> result = new List<TypeInfoItem>();

            if (root != null)
            {
                foreach (var el in root.Elements("ScriptItem"))
                {
                    TypeInfoItem typeItem = new TypeInfoItem();
                    typeItem.DbPropertyName = el.GetAttributeValue("typename");
                    typeItem.Pattern = EscapePattern(el.GetAttributeValue("pattern"));
                    typeItem.Title = el.GetAttributeValue<bool>("title", false);
                    typeItem.Passes = ParseScriptOptions(el.Element("ScriptingOptions"));
                    typeItem.DeployOptions = GetDeployOptions(el);
                    result.Add(typeItem);
                    typeItem.Subtypes = ParseTypes(el);
                }
            }

            return result;
        }

        /// <summary>
        /// The element is not read; every item gets four empty lists so later code can iterate them
        /// without null checks.
        /// </summary>
        private static DeploymentOptions GetDeployOptions(XElement t)
        {
            DeploymentOptions o = new DeploymentOptions();
            o.DependencyProperties = new List<string>();
            o.DependencyTypes = new List<string>();
            o.Replace = new List<DeploymentOptions.ReplaceItem>();
            o.DependencyOrderFileReplace = new List<DeploymentOptions.ReplaceItem>();
            return o;
        }

        private string EscapePattern(string pattern)
        {
            // "${RootPath}\${Name}.sql" becomes "[%RootPath%]\[%Name%].sql". Every closing brace
            // is replaced, even one with no "${" before it, so "a}b" becomes "a%]b".
            return pattern.Replace("${", "[%").Replace("}", "%]");
        }

        /// <summary>
        /// All Option children go into a single pass; with no ScriptingOptions element the list is
        /// empty, so the item has no passes at all.
        /// </summary>
        protected List<TypeInfoItemPass> ParseScriptOptions(XElement options)
        {
            List<TypeInfoItemPass> result = new List<TypeInfoItemPass>();
            if (options == null)
                return result;
            TypeInfoItemPass onePass = new TypeInfoItemPass();
            onePass.Options = new List<ScriptOptionItem>();
            foreach (var option in options.Elements("Option"))
            {
                ScriptOptionItem item = new ScriptOptionItem();
                item.Name = option.GetAttributeValue("name");
                item.Value = option.GetAttributeValue("value");
                onePass.Options.Add(item);
            }
            result.Add(onePass);
            return result;
        }
    }
}
