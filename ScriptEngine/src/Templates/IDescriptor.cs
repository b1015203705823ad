using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// One scripted object: its template fields and collections, its name and its type.
    /// </summary>
    public interface IDescriptor
    {
        Dictionary<string, string> Fields { get; }
        Dictionary<string, Dictionary<string, List<string>>> Collections { get; }
        string ObjectName { get; }
        string TypeName { get; }
        string Key { get; }
    }
}
