/*
 * Carries one object's output to a saver: descriptor, target file, type name, one script per pass.
 */
using ScriptEngine.Templates;
using System.Collections.Generic;

namespace ScriptEngine.ExecutionGraph
{
    public class SaveData
    {
        public IDescriptor Descriptor { get; set; }

        public string FileName { get; set; }

        public string TypeName { get; set; }

        public List<string> Scripts { get; set; }
    }
}
