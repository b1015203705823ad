/*
 * Zips collected scripts through the base class and writes the archive to the path given at
 * construction, deleting an existing copy first in Prepare when asked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;


namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public class ZipFileScriptSaver : ZipScriptSaver
    {
        private string _outputPath;

        public ZipFileScriptSaver(string path, bool removeIfExists) : base(path, removeIfExists)
        {
            _outputPath = path;
        }

        public override void SaveStream(MemoryStream stream)
        {
            Directory.CreateDirectory(_rootDir);
            // File.Create truncates any existing file, so the new archive replaces it even when
            // Prepare kept it.
            using (Stream outStream = File.Create(_outputPath))
            {
                stream.CopyTo(outStream);
            }
           
        }

        public override void Prepare()
        {
            if (_removeIfExists)
            {
                File.Delete(_outputPath);
            }
        }
    }
}
