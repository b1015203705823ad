using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Data loaded once per database and handed to templates by "global": UpdateData puts the
    /// rows for a key into the collections.
    /// </summary>
    public interface IGlobalData
    {
        Task LoadDataAsync(string connectionString);
        void UpdateData(string name, Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections);
    }
}
