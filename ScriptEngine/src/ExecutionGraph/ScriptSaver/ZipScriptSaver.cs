/*
 * Gathers script text per relative file name in a thread-safe dictionary, so SaveScript can be
 * called from several threads. CompleteAll then packs every entry into one in-memory zip, which
 * subclasses persist through SaveStream. Call CompleteAll after the last SaveScript so every
 * script ends up in the archive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;


namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public abstract class ZipScriptSaver : IScriptSaver
    {
        public int MaxDegree { get; private set; }
        private ConcurrentDictionary<string, string> _scriptsToZip;
        protected string _rootDir;
        protected bool _removeIfExists;

        public abstract void SaveStream(MemoryStream stream);
        public abstract void Prepare();

        public ZipScriptSaver(string path, bool removeIfExists)
        {
            _scriptsToZip = new ConcurrentDictionary<string, string>();
            _removeIfExists = removeIfExists;
            // Directory of the output path; every script file name passed to SaveScript must start
            // with it.
            _rootDir = Path.GetDirectoryName(path);
            MaxDegree = System.Environment.ProcessorCount;
        }

        public void SaveScript(SaveData data)
        {
            string fileName = data.FileName.Remove(0, _rootDir.Length + 1);
            StringBuilder builder = new StringBuilder();
            // Joins the scripts with line breaks and adds none after the last one.
            for (int i = 0; i < data.Scripts.Count; i++)
            {
                if (data.Scripts.Count - i != 1)
                {
                    builder.AppendLine(data.Scripts[i]);
                }
                else
                {
                    builder.Append(data.Scripts[i]);
                }
            }
            // A second save to the same path puts the earlier text first, on its own line. The
            // update may run more than once, so it leaves builder as it is.
            _scriptsToZip.AddOrUpdate(fileName, builder.ToString(), (key, value) => 
            {
                return value + Environment.NewLine + builder.ToString();
            });
        }

        public void CompleteAll()
        {
            using (var memStream = new MemoryStream())
            {
                using (var zFile = new ZipFile(Encoding.UTF8))
                {
                    zFile.CompressionLevel = CompressionLevel.BestSpeed;
                    foreach (var item in _scriptsToZip)
                    {
                        zFile.AddEntry(item.Key, item.Value);
                    }
                    zFile.Save(memStream);
                }
                // Rewinds the stream, because Save leaves the position at the end and copying from
                // there would give nothing.
                memStream.Seek(0, SeekOrigin.Begin);
                SaveStream(memStream);
            }
        }
    }
}
