/*
 * Zips collected scripts through the base class and uploads the archive with the shared
 * DropBoxClient instance; Prepare does nothing here.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using DropBoxClient;


namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public class ZipDropBoxScriptSaver : ZipScriptSaver
    {
        private string _outputPath;

        public Action<string, string, Action> Authenticate { get; set; }

        public ZipDropBoxScriptSaver(string path, bool removeIfExists) : base(path, removeIfExists)
        {
            // Only the file name is kept, so the upload target drops the local directory part of
            // path.
            _outputPath = Path.GetFileName(path);
        }

        public override void SaveStream(MemoryStream stream)
        {
            DropBoxClient.DropBoxClient.Instance.UploadStream(_outputPath, stream);
        }

        public override void Prepare()
        {
        }
    }
}
