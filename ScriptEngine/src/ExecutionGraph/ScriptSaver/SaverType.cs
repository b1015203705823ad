/*
 * Lists the three saver kinds: Files, Zip and DropBox, numbered 0 to 2.
 */
namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public enum SaverType
    {
        Files,
        Zip,
        DropBox
    }
}
