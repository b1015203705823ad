/*
 * Contract for finding files: given a pattern, root path and database name, it returns a list of
 * strings.
 */
using System.Collections.Generic;

namespace ScriptEngine
{
    public interface IScriptFileFinder
    {
        List<string> GetFiles(string pattern, string rootPath, string databaseName);

    }
}
