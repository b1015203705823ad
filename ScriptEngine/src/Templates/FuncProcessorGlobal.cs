using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// global(collection, key). It has global data fill the collections for the key and emits no
    /// text itself.
    /// </summary>
    class FuncProcessorGlobal : IFuncProcessor
    {
        ScriptTemplate _collectionName;
        ScriptTemplate _key;
        string _separator;

        #region IFunction Members

        public string FunctionName
        {
            get { return "global"; }
        }

        public IFuncProcessor Create(string parameters)
        {
            var result = new FuncProcessorGlobal();
            result.Parse(parameters);
            return result;
        }

        private void Parse(string parameters)
        {
            List<IFuncProcessor> func = new List<IFuncProcessor>();
            var innerParams = ScriptTemplate.Parse(parameters, func);
            // Three parsed parts means two arguments and one separator.
            if (innerParams.Count != 3)
                throw new Exception("for inner text is not valid: " + parameters);
            _collectionName = new ScriptTemplate(ScriptTemplate.OpenBrackets(innerParams[0]));
            _key = new ScriptTemplate(ScriptTemplate.OpenBrackets(innerParams[2]));
        }

        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            IGlobalData glData;
            string collName = _collectionName.Generate(fields, collections, globalData);
            if (!globalData.TryGetValue(collName, out glData))
                throw new Exception("collection " + collName + " is not found in global data");
            string name = _key.Generate(fields, collections, globalData);
            glData.UpdateData(name, fields, collections);
            return "";
        }

        #endregion
    }
}
