/*
 * Contract whose Parse method turns a path into a ScripterRulez object.
 */
namespace ScriptEngine.SMO.Parser
{
    public interface IParser
    {
        ScripterRulez Parse(string path);
    }
}
