/*
 * Holds the data for one transformation: a descriptor, string pairs, a file pattern template, a
 * type name and a list of pass templates.
 */
using System;
using System.Collections.Generic;
using ScriptEngine.Templates;

namespace ScriptEngine.ExecutionGraph
{
    // This class describes transformation data object
    public class TransformData
    {
        public IDescriptor Descriptor { get; set; }
        public List<Tuple<string, string>> Properties { get; set; }
        public ScriptTemplate FilePattern { get; set; }
        public string TypeName{ get; set; }

        public List<ScriptTemplate> Passes { get; set; }
    }
}
