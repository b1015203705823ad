/*
 * Contract with a single method that runs scripting from a ScripterRulez object.
 */
namespace ScriptEngine
{
    public interface IScripter
    {
        void ScriptAll(ScripterRulez rulez);
    }
}
