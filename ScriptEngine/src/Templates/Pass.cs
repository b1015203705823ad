/*
 * Holds the one script template that a generator produces for a scripting pass.
 */
namespace ScriptEngine.Templates
{
    class Pass
    {
        public ScriptTemplate scriptTemplate { get; set; }
    }
}
