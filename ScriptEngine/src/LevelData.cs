/*
 * The level stored for each script path in the dependency graph.
 */
namespace ScriptEngine
{
    public class LevelData
    {
        public int Level { get; set; }

        public string TypeName { get; set; }
    }
}
