namespace ScriptEngine
{
    /// <summary>
    /// Each method returns the message formatted for its log level.
    /// </summary>
    public interface ILogFormat
    {
        string Start(string Msg);
        string Debug(string Msg);
        string Warning(string Msg);
        string Error(string Msg);
        string Stop(string Msg);
        string GetFilenameExtension();
    }
}
