namespace ScriptEngine.ExecutionGraph
{
using System;
using ScriptEngine.ExecutionGraph.ScriptSaver;
/// <summary>
/// By implementing this class one can recieve events about scripter actions.
/// </summary>
    public class ExecutionGraphListener
    {
        /// <summary>
        /// Receives the name of a type that has been scripted.
        /// </summary>
        public Action<string> OnTypeScripted { get; set; }
        public ExecutionGraphListener ()
        {
            
        }
    }
}
