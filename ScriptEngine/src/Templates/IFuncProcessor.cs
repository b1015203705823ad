using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// A template function ${templ::name(...)}: Create parses the arguments of one call site,
    /// Generate renders it.
    /// </summary>
    public interface IFuncProcessor
    {
        string FunctionName { get; }
        IFuncProcessor Create(string parameters);
        string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData);
    }
}
