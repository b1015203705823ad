using System;
using System.Collections.Concurrent;
using System.IO;
using DropBoxClient;


namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public class ZipDropBoxScriptSaver : ZipScriptSaver
    {
        private string _outpuPath;

        public Action<string, string, Action> Authentificate { get; set; }

        public ZipDropBoxScriptSaver(string path, bool removeIfExists) : base(path, removeIfExists)
        {
            // Only the file name is used as the upload path; the directory part of path is
            // dropped.
            _outpuPath = Path.GetFileName(path);
        }

        public override void SaveStream(MemoryStream stream)
        {
            DropBoxClient.DropBoxClient.Instance.UploadStream(_outpuPath, stream);
        }

        public override void Prepare()
        {
        }
    }
}
