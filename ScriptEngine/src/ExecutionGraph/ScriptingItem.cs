using ScriptEngine.Templates;
using System;
using System.Collections.Generic;

namespace ScriptEngine.ExecutionGraph
{
    public class ScriptingItem
    {
        public ScriptingItem()
        {
            Options = new List<KeyValuePair<string, string>>();
            Properties = new List<Tuple<string, ScriptTemplate>>();
            UseTransaction = true;
            // Both flags default to true.
            DeployInParallel = true;
        }

        public ScriptFilter Filter { get; set; }

        public string TypeName { get; set; }

        public string Pattern { get; set; }

        public List<KeyValuePair<string, string>> Options { get; private set; }

        public List<Tuple<string, ScriptTemplate>> Properties { get; private set; }

        public bool UseTransaction { get; set; }

        public String FileFinderAssembly { get; set; }
        public String FileFinderTypeName { get; set; }

        /// <summary>
        /// Used to specify whether items in scripting items should be processed in parallel.
        /// true - deploy in parallel
        /// false - deploy sequentially
        /// </summary>
        public bool DeployInParallel { get; set; }
    }
}
