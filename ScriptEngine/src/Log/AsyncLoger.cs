using ScriptEngine.DataFlow;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ScriptEngine.Log
{
    // This class provides asynchrounus logging the results. It message will be writed to log file.
    // This class is not threat safe and should be called from single thread. All coordination should be done inside
    // the class.   
    public class AsyncLoger : IDisposable
    {
        // file loger obect
        private FileLoger _loger;

        // ActionBlock for data log Messages
        private ActionBlock<string> _logAb;

        // ActionBlock for error mesages
        private ActionBlock<string> _errorAb;

        // ActionBlock for warning mesages
        private ActionBlock<string> _warningAb;


        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="LogPath"></param>
        /// <param name="FilenameAdd"></param>
        public AsyncLoger(string LogPath, string FilenameAdd)
        {
            // create fileloger class
            _loger = new FileLoger(LogPath, FilenameAdd, LogFormatFactory.CreateHTML());

            // log standard start information
            _loger.StartLog("Start log");

            // init action blocks
            _logAb = new ActionBlock<string>(e => 
            { 
                // Each message kind is queued in its own block, so the order across kinds is not
                // tied to the order of posting.
                _loger.Log(e); 
            }, 1, TaskCreationOptions.LongRunning);

            _errorAb = new ActionBlock<string>(e =>
            {
                _loger.LogError(e);
            }, 1, TaskCreationOptions.LongRunning);

            _warningAb = new ActionBlock<string>(e =>
            {
                _loger.LogWarning(e);
            }, 1, TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Async message log of type error
        /// </summary>
        /// <param name="message">log message</param>
        public void LogError(string message)
        {
            _errorAb.Post(message);
        }

        /// <summary>
        /// Async message log of type Log
        /// </summary>
        /// <param name="message">log message</param> 
        public void Log(string message)
        {
            // Only plain log lines are stamped here, with the time of posting rather than the time
            // of writing. Error and warning text is posted unstamped.
            _logAb.Post(DateTime.Now + "\t" + message);
        }

        /// <summary>
        /// Async message log of type Warning
        /// </summary>
        /// <param name="message">log message</param>
        public void LogWarning(string message)
        {
            _warningAb.Post(message);
        }

        /// <summary>
        /// Properly desposing of the class - log terminating messages, close log file 
        /// and complete and wait for all object have finished.  
        /// </summary>
        public void Dispose()
        {
            // All blocks are completed before any wait, so they drain side by side.
            _logAb.Complete();
            _errorAb.Complete();
            _warningAb.Complete();
            
            _logAb.Completion.Wait();
            _errorAb.Completion.Wait();
            _warningAb.Completion.Wait();

            // Written last so the stop message follows every queued message.
            _loger.StopLog("Stop log");
        }


        /// <summary>
        /// Return full name of log file including path.
        /// </summary>
        public string LogFileName
        {
            get 
            { 
                if(_loger != null)
                {
                    return _loger.FileName;
                }
                return String.Empty;
            }
        }
    }
}
