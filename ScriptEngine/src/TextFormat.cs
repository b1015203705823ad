using System;

namespace ScriptEngine
{
    /// <summary>
    /// Class that format output log message in text format
    /// </summary>
    public sealed class TextFormat : ILogFormat
    {
        /// <summary>
        /// Start message formatting: header message, 
        /// data and timestamp of log.
        /// </summary>
        /// <param name="Msg">Start message</param>    
        public string Start(string Msg)
        {
            // Yields two lines, e.g. "Log <now>" then "<now>\t<msg>". No trailing newline is
            // added.
            return "Log " + DateTime.Now.ToString() + Environment.NewLine
                   + DateTime.Now.ToString() + "\t" + Msg;
        }
      
        /// <summary>
        /// Debug message formatting.
        /// </summary>
        /// <param name="Msg">debug message</param>
        public string Debug(string Msg)
        {
            // Yields "<now>\tDEBUG\t<msg>". The time text follows the current culture's format.
            return DateTime.Now.ToString() + "\t" + "DEBUG" + "\t" + Msg;
        }

        /// <summary>
        /// Warning message formatting
        /// </summary>
        /// <param name="Msg">warning message</param>
        public string Warning(string Msg)
        {
            return DateTime.Now.ToString() + "\t" + "WARNING" + "\t" + Msg;
        }

        /// <summary>
        /// Error message formatting
        /// </summary>
        /// <param name="Msg">error message</param>
        public string Error(string Msg)
        {
             return DateTime.Now.ToString() + "\t" + "ERROR" + "\t" + Msg;
        }
       
        /// <summary>
        /// Stop message formatting
        /// </summary> 
        /// <param name="Msg">stop message</param>
        public string Stop(string Msg)
        {
            return DateTime.Now.ToString() + "\t" + Msg;
        }


        /// <summary>
        /// Return file extesion for this format
        /// </summary>
        /// <returns></returns>
        public string GetFilenameExtension()
        {
            // Returned without a leading dot.
            return "txt";
        }
    }
}
