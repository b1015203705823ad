/*
 * Two join modes, ANY and ALL; ANY is 0, so it is the default value.
 */
namespace ScriptEngine.ExecutionGraph
{
    public enum JoinRule
    {
        ANY = 0,
        ALL = 1
    }
}
