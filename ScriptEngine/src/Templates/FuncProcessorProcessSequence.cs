using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// proc_seq(names, items, inputSep, template, outputSep). It splits one or more delimited
    /// fields in parallel and renders the template once per position, binding each item name to the
    /// current piece.
    /// </summary>
    class FuncProcessorProcessSequence : IFuncProcessor
    {
        List<ScriptTemplate> _seqNames;
        List<ScriptTemplate> _seqItemNames;
        ScriptTemplate _inputSep;
        ScriptTemplate _template;
        ScriptTemplate _outputSep;
        string _separator;
        #region IFunction Members

        public string FunctionName
        {
            get { return "proc_seq"; }
        }

        public IFuncProcessor Create(string parameters)
        {
            var result = new FuncProcessorProcessSequence();
            result.Parse(parameters);
            return result;
        }

        private void Parse(string parameters)
        {
            List<IFuncProcessor> func = new List<IFuncProcessor>();
            var innerParams = ScriptTemplate.Parse(parameters, func);
            // Nine parsed parts means five arguments with their separators in between; the
            // arguments sit at the even indexes.
            if (innerParams.Count != 9)
                throw new Exception("proc_seq inner text is not valid: " + parameters);
            var seqNames = ScriptTemplate.OpenBrackets(innerParams[0]).Split(new Char[] { ';' });
            var seqItemNames = ScriptTemplate.OpenBrackets(innerParams[2]).Split(new Char[] { ';' });
            _seqNames = new List<ScriptTemplate>();
            _seqItemNames = new List<ScriptTemplate>();
            // Names and item names are paired by index, so the item list needs at least as many
            // entries as the names list, or indexing throws.
            for (int i = 0; i < seqNames.Length; i++)
            {
                _seqNames.Add(new ScriptTemplate(seqNames[i]));
                _seqItemNames.Add(new ScriptTemplate(seqItemNames[i]));
            }
            _inputSep = new ScriptTemplate(ScriptTemplate.OpenBrackets(innerParams[4]));
            _template = new ScriptTemplate(ScriptTemplate.OpenBrackets(innerParams[6]));
            _outputSep = new ScriptTemplate(ScriptTemplate.OpenBrackets(innerParams[8]));
        }

        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {            
            string result = "";
            List<string[]> seqsToConcat = new List<string[]>();
            string inputSep = _inputSep.Generate(fields, collections, globalData);
            string outputSep = _outputSep.Generate(fields, collections, globalData);
            for (int i = 0; i < _seqNames.Count; i++)
            {
                // The names are resolved without global data.
                string seqName = _seqNames[i].Generate(fields, collections, null);
                string seq;
                // If any named field is missing, the result is empty and no output is produced.
                if (!fields.TryGetValue(seqName, out seq))
                    return result;
                // Each character of inputSep acts as a separate delimiter.
                seqsToConcat.Add(seq.Split(inputSep.ToArray<Char>()));
            }

            List<String> itemNames = new List<String>();
            for (int i = 0; i < _seqItemNames.Count; i++)
            {
                itemNames.Add(_seqItemNames[i].Generate(fields, collections, globalData));
            }

            StringBuilder concat = new StringBuilder();
            // The count comes from the first sequence. Shorter sequences throw an index error, and
            // longer ones are cut off.
            for (int i = 0; i < seqsToConcat[0].Length; i++)
            {
                for (int j = 0; j < seqsToConcat.Count; j++)
                {
                    // The shared fields dictionary is overwritten, so the item names keep their
                    // last values after the call.
                    fields[itemNames[j]] = seqsToConcat[j][i];
                }
                concat.Append(_template.Generate(fields, collections, globalData));
                // The output separator goes only between items. For "a;b" with a separator of
                // ",\n" the output is "T(a),\nT(b)".
                if (i < seqsToConcat[0].Length - 1)
                    concat.Append(outputSep);
            }
            result = concat.ToString();
            
            return result;
        }

        #endregion
    }
}
