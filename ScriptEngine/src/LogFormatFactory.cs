namespace ScriptEngine
{
    /// <summary>
    /// This factory class for different type of log file format.
    /// </summary>
    public class LogFormatFactory
    {
        /// <summary>
        /// Factory function that create log file in HTML format.
        /// </summary>
        static public ILogFormat CreateHTML()
        { 
            // Each call returns a new formatter instance. No instance is shared between callers.
            return new HTMLFormat();
        }

        /// <summary>
        /// Factory function that create log file in text format.
        /// </summary>
        static public ILogFormat CreateText()
        {
            return new TextFormat();
        }
    }
}
