/*
 * Writes log entries to a file through an ILogFormat, which turns each message into a line of
 * text, and can also echo each message to the console in a colour for its level. The full
 * constructor builds the file path. StartLog creates the folder if needed, opens the file for
 * appending and writes the opening text. The three public log methods write entries under a lock,
 * and StopLog writes the closing text and disposes the writer. StartLog must run before any log
 * call and StopLog must run last, because every write goes through the writer that StartLog
 * creates.
 */
using System;
using System.IO;

namespace ScriptEngine
{
    public class FileLoger
    {
        private string m_FileName;
        private StreamWriter _writer;
        private ILogFormat _LogFormat;

        public bool IsShowOnConsole { get; set; }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        public FileLoger(string LogPath, string FilenameAdd, ILogFormat Format)
        {
            _LogFormat = Format;

            if (FilenameAdd == null) FilenameAdd = "";
            // With suffix "run" and extension "html" the path is
            // Logs\<dd_MM_yyyy>\<HH_mm_ss>_run_log.html, so each day gets a folder and each start
            // time gets its own file; a null suffix becomes "" and leaves the path as "..._
            // _log.html".
            m_FileName = "Logs\\" + DateTime.Now.ToString("dd_MM_yyyy") + "\\" + DateTime.Now.ToString("HH_mm_ss") + "_" + FilenameAdd + "_log." + _LogFormat.GetFilenameExtension();

            if (LogPath != null)
            {
                // m_FileName is relative here, so Path.Combine places the Logs folder under
                // LogPath; without LogPath it is resolved against the current directory.
                m_FileName = Path.Combine(LogPath, m_FileName);
            }
            IsShowOnConsole = false;
        }

        public FileLoger()
        {
            IsShowOnConsole = false;
        }

        public void StartLog(string Message)
        {
            FileInfo file = new FileInfo(m_FileName);
            // A folder is created only when the file is missing and the path has a directory part,
            // and CreateDirectory also creates any missing parent folders.
            if ((!file.Exists) && (!string.IsNullOrEmpty(Path.GetDirectoryName(m_FileName))))
                Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
            // Append keeps any earlier content in the file, and FileShare.ReadWrite lets other
            // readers and writers open the file while it is being logged.
            _writer = new StreamWriter(file.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            _writer.WriteLine(_LogFormat.Start(Message));
        }

        public void StopLog(string Message)
        {
            // Disposing the writer after the closing line flushes it and closes the file, so no
            // writes can follow StopLog.
            using (_writer)
            {
                _writer.WriteLine(_LogFormat.Stop(Message));
            }
        }

        public void LogError(string Message)
        {
            // Locking on the file-name string keeps one message's file entry and console echo
            // together when several threads log at once.
            lock (m_FileName)
            {
                this.Error(Message);
                if (IsShowOnConsole)
                {
                    // The console colour is set before each echo and is not restored afterwards.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(Message);
                }
            }
        }

        public void LogWarning(string Message)
        {
            lock (m_FileName)
            {
                this.Warning(Message);
                if (IsShowOnConsole)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine(Message);
                }
            }
        }

        public void Log(string Message)
        {
            lock (m_FileName)
            {
                this.Debug(Message);
                if (IsShowOnConsole)
                {
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine(Message);
                }
            }
        }

        /// <summary>
        /// Debug, Error and Warning each write one line, formatted by the matching ILogFormat
        /// method.
        /// </summary>
        private void Debug(string Msg)
        {
            _writer.WriteLine(_LogFormat.Debug(Msg));
        }

        private void Error(string Msg)
        {
            _writer.WriteLine(_LogFormat.Error(Msg));
        }

        private void Warning(string Msg)
        {
            _writer.WriteLine(_LogFormat.Warning(Msg));
        }
    }
}
