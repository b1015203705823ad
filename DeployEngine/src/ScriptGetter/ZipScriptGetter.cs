/*
 * Serves scripts from a zip archive read from a stream, and keeps an in-memory list of entry names
 * in backslash form for mask searches. The constructor builds that list. GetFilesByMask filters
 * the list with a regular expression built from the mask. GetScript turns a listed name back into
 * an entry name and extracts that entry. When the archive's first entry sits under a top folder
 * whose name ends in ".zip", that folder is left out of the listed names and added back on lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ionic.Zip;

namespace DeployEngine.ScriptGetter
{
    public abstract class ZipScriptGetter : IScriptGetter, IFileFinder
    {
        private String _zipPrefix = "";
        
        public ZipScriptGetter(Stream stream)
        {
            _stream = stream;
            _zip = ZipFile.Read(_stream);

            // Only the first entry decides the prefix. For example, "pack.zip/db/a.sql" gives
            // prefix "pack.zip" and listed name "\db\a.sql", which GetScript turns back into
            // "pack.zip/db/a.sql". An empty archive leaves the list empty, so no mask matches.
            if (_zip.Entries.Count > 0)
            {
                string dirName = _zip.Entries.First().FileName;
                int slashPos = dirName.IndexOf("/");
                dirName = slashPos >= 0 ? dirName.Substring(0, slashPos) : "";
                if (dirName.EndsWith(".zip"))
                {
                    _entryNames = _zip.Entries.Select(x => "\\" + x.FileName.Substring(x.FileName.IndexOf("/") + 1)).Select(e => e.Replace("/", "\\")).ToList();
                    _zipPrefix = dirName;
                }
                else
                {
                    _entryNames = _zip.Entries.Select(x => "\\" + x.FileName.Replace("/", "\\")).ToList();
                    _zipPrefix = "";
                }
            }
        }

        public string RootPath
        {
            get { return ""; }
        }

        public string GetScript(string path)
        {
            string content = null;

            // One lookup and extract at a time: the deployer's readers share this zip and its stream.
            lock (_zip)
            {
                ZipEntry entry = _zip[_zipPrefix + path.Replace("\\", "/")];

                using (MemoryStream st = new MemoryStream())
                {
                    entry.Extract(st);
                    content = Encoding.Default.GetString(st.ToArray());
                }
            }
            return content;
        }

        private Stream _stream;
        private ZipFile _zip;
        List<String> _entryNames = new List<String>();

        public List<string> GetFilesByMask(string pathMask, out bool needsort, out bool isRelative)
        {
            needsort = true;
            isRelative = false;

            // Example: mask "db\*.sql" becomes the pattern ^\\db\\[\w\.\s-]*\.sql$. It matches
            // "\db\a.sql" but not "\db\sub\a.sql", because the wildcard class excludes
            // backslashes.
            System.Text.RegularExpressions.Regex reg = 
                new System.Text.RegularExpressions.Regex("^\\\\" + 
                    pathMask.TrimStart(new char[] { '\\' })
                    .Replace("\\", "\\\\")
                    .Replace(".", "\\.")
                    .Replace("*", @"[\w\.\s-]*") + 
                    "$");
            return _entryNames.Where(x => reg.IsMatch(x)).ToList();
        }
   
    }
}
