/*
 * Two contracts for script sources: reading a script's text by path, and listing paths that match
 * a wildcard mask.
 */
using System;
using System.Collections.Generic;

namespace DeployEngine.ScriptGetter
{
    public interface IScriptGetter
    {
        String RootPath { get; }
        String GetScript(String path);
    }

    public interface IFileFinder
    {
        List<String> GetFilesByMask(String pathMask, out bool needsort, out bool isRelative);
    }
}
