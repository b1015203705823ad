using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Template function "if_cont_field_val": emits its second argument when the field named by
    /// the first has a non-empty value, else its third.
    /// </summary>
    class FuncProcessorContainsFieldValue : IFuncProcessor
    {
        private ScriptTemplate _fieldName;
        private ScriptTemplate _thenTemplate;
        private ScriptTemplate _elseTemplate;

        public string FunctionName
        {
            get { return "if_cont_field_val"; }
        }

        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            string value;
            string fieldName = _fieldName.Generate(fields, collections, globalData);
            if (fields.TryGetValue(fieldName, out value) && !string.IsNullOrEmpty(value))
            {
                return _thenTemplate.Generate(fields, collections, globalData);
            }
            return _elseTemplate.Generate(fields, collections, globalData);
        }

        public IFuncProcessor Create(string parameters)
        {
            FuncProcessorContainsFieldValue result = new FuncProcessorContainsFieldValue();
            result.Parse(parameters);
            return result;
        }

        private void Parse(string parameters)
        {
            List<IFuncProcessor> processors = new List<IFuncProcessor>();
            List<string> parts = ScriptTemplate.Parse(parameters, processors);

            // parts[1] and parts[3] are the separators between the arguments.
            _fieldName = new ScriptTemplate(ScriptTemplate.OpenBrackets(parts[0]));
            _thenTemplate = new ScriptTemplate(ScriptTemplate.OpenBrackets(parts[2]));
            _elseTemplate = new ScriptTemplate(ScriptTemplate.OpenBrackets(parts[4]));
        }
    }
}
