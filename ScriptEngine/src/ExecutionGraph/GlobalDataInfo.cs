/*
 * Names a global data object and its implementing assembly and type.
 */
namespace ScriptEngine.ExecutionGraph
{
public class GlobalDataInfo
    {
        public string Name { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
    }
}
