namespace ScriptEngine
{
    /// <summary>
    /// Interface for formating output log for log file.
    /// Each method returns the message formatted for its log level.
    /// </summary>
    public interface ILogFormat
    {
        /// <summary>
        /// Format start text message. 
        /// </summary>
        /// <param name="Msg">start message</param>
        string Start(string Msg);
        
        /// <summary>
        /// Format debug text message. 
        /// </summary>
        /// <param name="Msg">debug message</param>
        string Debug(string Msg);
        
        /// <summary>
        /// Format Warning text message. 
        /// </summary>
        /// <param name="Msg">warning message</param>
        string Warning(string Msg);
       
        /// <summary>
        /// Format Error text message. 
        /// </summary>
        /// <param name="Msg">Error message</param>
        string Error(string Msg);
        
        /// <summary>
        /// Format Stop text message. 
        /// </summary>
        /// <param name="Msg">stop message</param>
        string Stop(string Msg);

        /// <summary>
        /// Return file extesion for this format
        /// </summary>
        /// <returns></returns>
        string GetFilenameExtension();
    }
}
