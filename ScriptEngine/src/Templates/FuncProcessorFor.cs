/*
 * Implements the for template function, which repeats an inner template once per row of a named
 * collection. Parse needs exactly five parts, of which it uses the collection-name template, the
 * inner template and the separator. Generate renders the name and looks the collection up. It
 * builds each row's fields from the column lists plus the caller's fields, and joins the rendered
 * rows with the separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScriptEngine.Templates
{
    class FuncProcessorFor : IFuncProcessor
    {
        private ScriptTemplate _collectionName;
        private ScriptTemplate _innertemplate;
        private string _separator;

        public string FunctionName
        {
            get { return "for"; }
        }

        public IFuncProcessor Create(string parameters)
        {
            FuncProcessorFor result = new FuncProcessorFor();
            result.Parse(parameters);
            return result;
        }

        private void Parse(string parameters)
        {
            List<IFuncProcessor> processors = new List<IFuncProcessor>();
            List<string> parts = ScriptTemplate.Parse(parameters, processors);

            if (parts.Count != 5)
            {
                throw new Exception("for inner text is not valid: " + parameters);
            }

            _collectionName = new ScriptTemplate(ScriptTemplate.OpenBrackets(parts[0]));
            string tempInner = ScriptTemplate.OpenBrackets(parts[2]);
            // The separator is kept as a plain string and is not rendered through a
            // ScriptTemplate.
            _separator = ScriptTemplate.OpenBrackets(parts[4]);
            _innertemplate = new ScriptTemplate(tempInner);
        }

        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            Dictionary<string, List<string>> collection;
            string collName = _collectionName.Generate(fields, collections, globalData);
            if (!collections.TryGetValue(collName, out collection))
            {
                throw new Exception("collection " + _collectionName + " is not valid name in collections");
            }

            // The row count comes from one column list only, and every column is indexed with the
            // same i, so all lists must be that long; an empty collection gives zero rows and an
            // empty result.
            int count = 0;
            foreach (var collPair in collection)
            {
                count = collPair.Value.Count;
                break;
            }

            StringBuilder sb = new StringBuilder();
            {
                for (int i = 0; i < count; i++)
                {
                    Dictionary<string, string> mergedFields = new Dictionary<string, string>();
                    foreach (var collPair in collection)
                    {
                        mergedFields.Add(collPair.Key, collPair.Value[i]);
                    }
                    // Caller fields are added after the row values, and a name used by both throws
                    // rather than one shadowing the other.
                    foreach (var field in fields)
                    {
                        if (mergedFields.ContainsKey(field.Key))
                        {
                            throw new Exception("collection already containg key:" + field.Key);
                        }
                        mergedFields.Add(field.Key, field.Value);
                    }

                    // The inner template gets an empty collections dictionary, so nested
                    // if_cont_coll or for calls cannot reach the caller's collections, only this
                    // row's fields and the global data.
                    string innerResult = _innertemplate.Generate(mergedFields, new Dictionary<string, Dictionary<string, List<string>>>(), globalData);
                    sb.Append(innerResult);

                    // The separator goes only between rows: three rows a, b, c with "," give
                    // "a,b,c".
                    if (i != count - 1)
                    {
                        sb.Append(_separator);
                    }
                }
            }

            return sb.ToString();
        }
    }
}
