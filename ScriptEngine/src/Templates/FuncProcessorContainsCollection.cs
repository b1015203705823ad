/*
 * Implements the if_cont_coll template function. Parse splits the parameter text into a key
 * template and an inner template. Generate renders the key, then renders the inner template only
 * when that key names an entry in the collections dictionary, and otherwise returns an empty
 * string.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FuncProcessorContainsCollection : IFuncProcessor
    {
        private ScriptTemplate _collectionKey;
        private ScriptTemplate _innertemplate;

        public string FunctionName
        {
            get { return "if_cont_coll"; }
        }

        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            string result = "";
            // The key is itself a template, so a parameter like ${${Schema};${Function}} first
            // renders to a string such as "dbo;fnA", and only that string is looked up.
            string collectionKey = _collectionKey.Generate(fields, collections, globalData);
            if (collections.ContainsKey(collectionKey))
            {
                result = _innertemplate.Generate(fields, collections, globalData);
            }
            return result;
        }

        public IFuncProcessor Create(string parameters)
        {
            FuncProcessorContainsCollection result = new FuncProcessorContainsCollection();
            result.Parse(parameters);
            return result;
        }

        private void Parse(string parameters)
        {
            List<IFuncProcessor> processors = new List<IFuncProcessor>();
            List<string> parts = ScriptTemplate.Parse(parameters, processors);

            _collectionKey = new ScriptTemplate(ScriptTemplate.OpenBrackets(parts[0]));
            string notContainsPart = ScriptTemplate.OpenBrackets(parts[2]);
            _innertemplate = new ScriptTemplate(notContainsPart);
        }
    }
}
