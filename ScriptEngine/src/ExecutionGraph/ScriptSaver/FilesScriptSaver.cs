/*
 * Writes each object's scripts to the file named in its SaveData, appending them as UTF-16 text
 * with one line per script. Prepare deletes the output directory recursively only when one was
 * given, removal was requested and the directory exists. CompleteAll does nothing.
 */
using System.IO;

namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public class FilesScriptSaver: IScriptSaver
    {
        public FilesScriptSaver( bool removeOutputDir, string outputDir )
        {
            // Fixed at 4. The execution graph uses it as the parallelism of its save block.
            MaxDegree = 4;
            _outputDirectory = outputDir;
            _removeOutputDirectory = removeOutputDir;
        }

        public void SaveScript( SaveData data )
        {
            // Creates any missing parent folders of the target file first.
            Directory.CreateDirectory( Path.GetDirectoryName( data.FileName ) );
            // Append mode makes objects that map to the same file name share that file, in
            // whatever order they are saved; the lock lets one save at a time open it.
            FileMode fileMode = FileMode.Append;
            lock ( _writeLock )
            using ( FileStream fs = new FileStream( data.FileName, fileMode ) )
            {
                // A StreamWriter writes the byte order mark only at the start of a stream, so a
                // file that several saves append to carries it once.
                using ( StreamWriter sw = new StreamWriter( fs, System.Text.Encoding.Unicode ) )
                {
                    for ( int i = 0; i < data.Scripts.Count; ++i )
                    {
                        sw.WriteLine( data.Scripts[i] );
                    }
                }
            }
        }

        public int MaxDegree { get; private set; }

        private readonly object _writeLock = new object();

        public void CompleteAll()
        {
        }

        public void Prepare()
        {
            if ( _outputDirectory != null && _removeOutputDirectory && Directory.Exists( _outputDirectory ) )
            {
                Directory.Delete( _outputDirectory , true);
            }
        }

        public bool _removeOutputDirectory { get; set; }

        public string _outputDirectory { get; set; }
    }
}
