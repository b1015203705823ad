/*
 * Deploys the SQL script files named by a scripting plan to one SQL Server database, level by
 * level. DeployAll parses the plan and picks the script source and file finder for its saver type.
 * It checks the connection and files every matched script into a per-level ScriptQueue, taking the
 * level from a dependency graph. A background reader loads each level's parallel scripts and hands
 * the level to the calling thread through a blocking collection. That thread runs them on four
 * worker connections, then runs the level's serial scripts in order. Failed scripts are buffered
 * and retried after all levels until a pass fixes none.
 */
using ScriptSaver = ScriptEngine.ExecutionGraph.ScriptSaver;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.Log;
using ScriptEngine.Templates;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DeployEngine
{
    public class SpindleDeployer2 : IDeployer
    {
        #region parameters
        /// <summary>
        /// Number of tasks LoadParallelFiles starts per level; the reader loads the next level's
        /// parallel scripts while the calling thread deploys the current one.
        /// </summary>
        private const int _numReaders = 1;
        /// <summary>
        /// Number of worker tasks DeployQueueParallel starts per level, each opening its own
        /// connection, so up to this many parallel scripts run at once.
        /// </summary>
        private const int _numDeployers = 4;
        #endregion

        /// <summary>
        /// Disposed at the end of each DeployAll; _logPath and _logFileMask are kept so the next
        /// run can open a fresh logger.
        /// </summary>
        private AsyncLoger _loger;
        private string _logPath;
        private string _logFileMask;
        /// <summary>
        /// Set when a run has closed its log; the next DeployAll opens a new one.
        /// </summary>
        private bool _logClosed;

        private ScriptingPlan _plan;

        private ScriptGetter.IScriptGetter _getter;
        private ScriptGetter.IFileFinder _fileFinder;

        /// <summary>
        /// Success and error counts, bumped by concurrent workers through IncrementCntScripts and
        /// IncrementErrors; during the second-chance pass those helpers do nothing and the pass
        /// adjusts the counts directly.
        /// </summary>
        private int _executeScriptCnt;
        private int _numerrors;
        private int _numwarnings;

        /// <summary>
        /// _useDeploySecond, set true by InitFields, lets DeployAll run the second-chance pass;
        /// _isDeploySecond is set once that pass starts, so retries do not count as new successes
        /// or errors.
        /// </summary>
        private bool _useDeploySecond;
        private bool _isDeploySecond;

        public string LogFileName { get { return _loger.LogFileName; } }

        /// <summary>
        /// Created only in the constructor and shared by every reader and worker task; once
        /// CancelDeploy cancels it, later DeployAll calls also see cancellation.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Resolved by CreateAndCheckConnection; every connection opened during a run uses its
        /// string, and ValidateConnection compares connections against its server and database.
        /// </summary>
        private SqlConnectionStringBuilder _connectionBuilder;
        /// <summary>
        /// Scripts that failed while their level was deployed, in failure order; parallel workers
        /// add under a lock on the list, and DeploySecondChanceFiles retries them.
        /// </summary>
        private List<Tuple<string, ScriptInfo>> _secondChanceBuffer;
        /// <summary>
        /// Messages of the scripts that still failed in the last second-chance pass; DeployAll
        /// prints them to the console.
        /// </summary>
        private List<string> _secondChanceBufferErrors;

        /// <summary>
        /// Gives each file its level; left unparsed when LoadDependencyGraph finds no single graph
        /// file.
        /// </summary>
        private DependencyGraph _dependencyGraph;

        /// <summary>
        /// Errors of the last run, less those that a later second-chance retry fixed.
        /// </summary>
        public int Numerrors
        {
            get
            {
                return _numerrors;
            }
        }

        public int NumWarnings
        {
            get
            {
                return _numwarnings;
            }
        }

        /// <summary>
        /// Counters are reset and the logger opened at construction, so LogFileName is usable
        /// before DeployAll; callbacks passed as null leave the properties unset.
        /// </summary>
        public SpindleDeployer2(string logPath = null, string logFileMask = null, Action<string> onComplete = null, Action<string> onError = null)
        {
            InitFields();
            _logPath = logPath;
            _logFileMask = logFileMask;
            _loger = new AsyncLoger(logPath, logFileMask);
            _cts = new CancellationTokenSource();
            if (onComplete != null)
                OnItemComplete = onComplete;
            if (onError != null)
                OnError = onError;
        }

        /// <summary>
        /// Invoked with the parsed plan before the script source and file finder are chosen from
        /// its saver type.
        /// </summary>
        public Action<ScriptingPlan> OnRulezRead
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked from worker threads, possibly from several at once, with the plan item's
        /// TypeName of each script that succeeded on its first try.
        /// </summary>
        public Action<string> OnItemComplete
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked from worker threads with the plan item's TypeName of each script that failed on
        /// its first try and was buffered for a second chance.
        /// </summary>
        public Action<string> OnError
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked with the plan item's TypeName when a buffered script succeeds in the
        /// second-chance pass.
        /// </summary>
        public Action<string> OnSecondItemComplete
        {
            get;
            set;
        }

        public int SuccessExecCnt
        {
            get { return _executeScriptCnt; }
        }

        public int ErrorExecCnt
        {
            get { return _numerrors; }
        }

        /// <summary>
        /// Counted attempts: for example, 10 successes and 2 errors give 12; files that failed to
        /// load count only as warnings.
        /// </summary>
        public int ExecCnt
        {
            get { return _executeScriptCnt + _numerrors; }
        }

        /// <summary>
        /// Workers and readers check the token between scripts, so a script already running
        /// finishes before they stop.
        /// </summary>
        public void CancelDeploy()
        {
            _loger.LogWarning("Cancelation signal has been received.");
            _cts.Cancel();
        }

        /// <summary>
        /// Runs one full deployment on the calling thread and returns when all levels, the
        /// second-chance pass and the optional graph rebuild are done. Plan, connection or
        /// file-listing failures throw before any script runs.
        /// </summary>
        public void DeployAll(string scriptingPlanPath, string otherConnectionString = null)
        {
            InitFields();
            // The previous run disposed its logger, so a new one is opened with the same path and
            // mask.
            if (_logClosed)
            {
                _loger = new AsyncLoger(_logPath, _logFileMask);
                _logClosed = false;
            }
            // Must come first: the connection, dependency graph and file lookup below read _plan,
            // _getter and _fileFinder, which are set here.
            LoadScriptingPlan(scriptingPlanPath);
            DateTime beg = DateTime.Now;

            CreateAndCheckConnection(otherConnectionString);

            _loger.Log("Server name: " + _connectionBuilder.DataSource + " db name:" + _connectionBuilder.InitialCatalog);

            LoadDependencyGraph();

            // Fresh per run, so retries never include scripts from an earlier run.
            _secondChanceBuffer = new List<Tuple<string, ScriptInfo>>();
            _secondChanceBufferErrors = new List<string>();

            // Keyed by dependency level; SortedList enumerates keys ascending, so the reader hands
            // over the lowest level number first.
            var scriptsByLevel = new SortedList<int, ScriptQueue>();

            foreach (var scriptingItem in _plan.Items)
            {
                bool needsort, isRelative;
                var files = GetFiles(scriptingItem.Pattern, scriptingItem.FileFinderAssembly, scriptingItem.FileFinderTypeName, out needsort, out isRelative);
                if (needsort)
                    files.Sort((x, y) => x.Substring(0, x.LastIndexOf('.')).CompareTo(y.Substring(0, y.LastIndexOf('.'))));

                Dictionary<string, string> fields = null;
                // Property values are generated once per plan item and then run through
                // ScriptTemplate again, and the one dictionary is shared by all of the item's
                // files. A null dictionary makes the readers skip templating, and a repeated
                // property name makes Add throw.
                if (scriptingItem.Properties.Count > 0)
                {
                    fields = new Dictionary<string, string>();
                    foreach (var prop in scriptingItem.Properties)
                    {
                        var tempGeneratedValue = new ScriptTemplate(prop.Item2.Generate());
                        fields.Add(prop.Item1, tempGeneratedValue.Generate());
                    }
                }

                // Pattern without the root placeholder, split into path parts for GetScriptLevel;
                // for ${RootPath}\Tables\*.sql this gives "", "Tables" and "*.sql".
                var patternFiles = scriptingItem.Pattern.Replace("${RootPath}", "").Split('\\');

                // The root prefix is matched case-insensitively and stripped by the root's length,
                // so with root C:\Scripts the file c:\scripts\Tables\a.sql is looked up as
                // \Tables\a.sql.
                string pathRoot = _getter.RootPath.ToLower();
                foreach (var file in files)
                {
                    try
                    {
                        string level_file = file;
                        if (file.ToLower().StartsWith(pathRoot))
                        {
                            level_file = file.Remove(0, _getter.RootPath.Length);
                        }

                        int level = _dependencyGraph.GetScriptLevel(level_file, patternFiles);

                        ScriptQueue queue;
                        // Each level's queue is created when its first file arrives.
                        if (!scriptsByLevel.TryGetValue(level, out queue))
                        {
                            queue = new ScriptQueue();
                            scriptsByLevel.Add(level, queue);
                        }

                        var si = new ScriptInfo() { FileName = file, Fields = fields, ScrItem = scriptingItem };
                        // The plan item decides the queue: parallel scripts run on several
                        // connections in any order, serial ones on one connection in queue order.
                        if (scriptingItem.DeployInParallel)
                            queue.ParallelQueue.Enqueue(si);
                        else
                            queue.SerialQueue.Enqueue(si);
                    }
                    catch (PathTooLongException e)
                    {
                        IncrementWarnings();
                        _loger.LogWarning(string.Format("Can not load file: {0}. Error:{1}", file, e.Message));
                    }
                    catch (Exception e)
                    {
                        _loger.LogError(string.Format("Failed: {0} {1}", file, e.Message));
                        throw;
                    }
                }
            }

            Task[] taskDepl = new Task[0];
            // Carries each loaded level from the reader to this thread: the level number, its
            // fully loaded parallel scripts and its serial queue, which DeploySerialFiles loads
            // later.
            var filesContent = new BlockingCollection<Tuple<int, BlockingCollection<ScriptInfo>, ScriptQueue>>();
            // Loads levels one after another in the background; the continuation marks the
            // hand-over collection complete when the reader ends, also after cancellation or a
            // fault, so the loop below can finish.
            var taskReader = Task.Factory.StartNew(() =>
                {
                    foreach (var scriptQueues in scriptsByLevel)
                    {
                        if (_cts.Token.IsCancellationRequested)
                            break;

                        _loger.Log("Start loading files for level " + scriptQueues.Key);

                        var scripts = new BlockingCollection<ScriptInfo>();
                        var loadTasks = LoadParallelFiles(scriptQueues.Value, scripts);
                        // The level is handed over only once all its parallel scripts are loaded
                        // and the collection is closed, so deployers never wait on a half-loaded
                        // level.
                        Task.WaitAll(loadTasks); // wait untill parallel are loaded (not deployed)
                        scripts.CompleteAdding();

                        filesContent.Add(new Tuple<int, BlockingCollection<ScriptInfo>, ScriptQueue>(scriptQueues.Key, scripts, scriptQueues.Value));
                        _loger.Log("Complete loading files for level " + scriptQueues.Key);
                    }
                }, TaskCreationOptions.LongRunning).ContinueWith(result =>
                    {
                        filesContent.CompleteAdding();
                    });


            // Take blocks until the next level arrives; it throws once the collection is completed
            // and empty, which ends the loop.
            while (!filesContent.IsCompleted)
            {
                Tuple<int, BlockingCollection<ScriptInfo>, ScriptQueue> item = null;
                try
                {
                    item = filesContent.Take();
                }
                catch
                {
                    break;
                }

                _loger.Log("Start deploying level " + item.Item1);
                // All parallel scripts of a level finish before its serial scripts start, and a
                // level finishes before the next one is taken, so levels never overlap during
                // deployment.
                taskDepl = DeployQueueParallel(item.Item2);
                Task.WaitAll(taskDepl);
                _loger.Log("End deploying parallel scripts");

                _loger.Log("Start deploying serial scripts");
                DeploySerialFiles(item.Item3);
                _loger.Log("End deploying serial scripts");
            }

            // Runs after every level; the retry method opens its own connection, and remaining
            // failures are printed to the console, not to the log.
            if (_useDeploySecond)
            {
                using (var conDepSecond = new SqlConnection(_connectionBuilder.ConnectionString))
                {
                    conDepSecond.Open();
                    DeploySecondChanceFiles(conDepSecond);
                }
                if (_secondChanceBufferErrors.Count > 0)
                {
                    for (int i = 0; i < _secondChanceBufferErrors.Count; i++)
                        Console.WriteLine(_secondChanceBufferErrors[i]);
                }
            }

            // The graph is rebuilt only when the plan asks for it and the scripts come from files.
            if (_plan.CreateDependencyGraph && _plan.SaverType == ScriptSaver.SaverType.Files)
                CreateDependencyGraph();

            DateTime endd = DateTime.Now;

            _loger.Log(Environment.NewLine + "Began: " +
                  beg.ToLongTimeString());
            _loger.Log("Ended: " + endd.ToLongTimeString());
            _loger.Log(Environment.NewLine + "Number of objects deployed: " + _executeScriptCnt.ToString());
            _loger.Log(Environment.NewLine + "Number of errors: " + _numerrors);
            _loger.Log(Environment.NewLine + "Done." + Environment.NewLine);
            // _logClosed makes the next DeployAll open a new logger in place of this disposed one.
            _loger.Dispose();
            _logClosed = true;
        }

        /// <summary>
        /// Builds an execution graph from the plan's dedicated dependency plan if it has one, else
        /// from the main plan, with RemoveOutput off. It runs the graph against this run's database
        /// and blocks until it finishes; its exceptions surface from Wait as an AggregateException.
        /// </summary>
        private void CreateDependencyGraph()
        {
            _loger.Log("Start creating dependency graph");
            ExecutionGraph executionGraph = null;
            // In case we get other dependency plan.
            if (_plan.DependencyGraphScriptingPlan != null)
            {
                _plan.DependencyGraphScriptingPlan.RemoveOutput = false;
                executionGraph = ExecutionGraphCreator.Create(_plan.DependencyGraphScriptingPlan);
            }
            else
            {
                _plan.RemoveOutput = false;
                executionGraph = ExecutionGraphCreator.Create(_plan);
            }
            executionGraph.ConnectionString = _connectionBuilder.ConnectionString;
            var task = executionGraph.ExecuteAsync();
            task.Wait();
            _loger.Log("Finish creating dependency graph at " + executionGraph.DependencyGraph.SavedPath);
        }

        /// <summary>
        /// An override string wins over the plan's. If it names no server, the server, a 180-second
        /// connect timeout and the credentials come from the plan's string, and a missing database
        /// is taken from it separately. For example, an override of just Initial Catalog=Other
        /// targets the plan's server with the plan's login and the database Other.
        /// </summary>
        private void CreateAndCheckConnection(string otherConnectionString)
        {
            _connectionBuilder = new SqlConnectionStringBuilder(otherConnectionString ??
                _plan.ConnectionString);

            // flip over non important info.
            SqlConnectionStringBuilder scsbRef = new SqlConnectionStringBuilder(_plan.ConnectionString);
            if (String.IsNullOrEmpty(_connectionBuilder.DataSource))
            {
                _connectionBuilder.DataSource = scsbRef.DataSource;
                _connectionBuilder.ConnectTimeout = 180; // deep breath! this should do the work as default!
                // SQL logins copy the user and password from the plan's string; otherwise Windows
                // authentication is switched on.
                if (!scsbRef.IntegratedSecurity)
                {
                    _connectionBuilder.IntegratedSecurity = scsbRef.IntegratedSecurity;
                    _connectionBuilder.UserID = scsbRef.UserID;
                    _connectionBuilder.Password = scsbRef.Password;
                }
                else
                {
                    _connectionBuilder.IntegratedSecurity = true;
                }
            }

            if (String.IsNullOrEmpty(_connectionBuilder.InitialCatalog))
                _connectionBuilder.InitialCatalog = scsbRef.InitialCatalog;

            // open connection to initial database.
            using (var scriptCon = new SqlConnection(_connectionBuilder.ConnectionString))
            {
                // Opening and closing once checks the server and login up front; a failure throws
                // out of DeployAll before any script is queued.
                scriptCon.Open();
            }
        }

        /// <summary>
        /// Parses the plan XML, lets OnRulezRead see it, then builds the script source and file
        /// finder, both of which depend on the plan's saver type and properties.
        /// </summary>
        private void LoadScriptingPlan(string scriptingPlanPath)
        {
            using (var sr = new StreamReader(scriptingPlanPath))
            {
                _plan = ScriptingPlan.ParseXML(sr);
            }
            if (OnRulezRead != null)
                OnRulezRead(_plan);

            _getter = GetScriptGetter(_plan.SaverType);
            _fileFinder = GetFileFinder(_plan.SaverType);
        }

        /// <summary>
        /// Builds a new file finder from the same classes GetScriptGetter uses. Files reads the
        /// RootPath property, null if absent, while Zip and DropBox read ZipFile with scripts.zip
        /// as the default; any other saver type throws NotImplementedException.
        /// </summary>
        private ScriptGetter.IFileFinder GetFileFinder(ScriptSaver.SaverType saverType)
        {
            switch (saverType)
            {
                case ScriptSaver.SaverType.Files:
                    var prop = _plan.GetProperty("RootPath");
                    var path = prop == null ? null : prop.Item2;
                    return new ScriptGetter.FileScriptGetter(path);
                case ScriptSaver.SaverType.Zip:
                    var propZip = _plan.GetProperty("ZipFile");
                    var pathZip = propZip == null ? @"scripts.zip" : propZip.Item2;
                    return new ScriptGetter.FileZipScriptGetter(pathZip);
                case ScriptSaver.SaverType.DropBox:
                    var propDbZip = _plan.GetProperty("ZipFile");
                    var pathDbZip = propDbZip == null ? @"scripts.zip" : propDbZip.Item2;
                    return new ScriptGetter.DropBoxZipScriptGetter(pathDbZip);
                default:
                    throw new NotImplementedException("Saver type is not implemented");
            }
        }

        /// <summary>
        /// Checks after every script that the connection is still open and on the expected server
        /// and database, since a script can switch database, for example with USE. Otherwise it
        /// disposes the old connection and opens a new one, so callers must keep the returned
        /// object. A failed reopen is logged and rethrown, ending that worker.
        /// </summary>
        private SqlConnection ValidateConnection(SqlConnection con)
        {
            // problem with connection see TFS 477 - Deployment master got stack after a misscelanus error.
            if (con.State != ConnectionState.Open ||
                    con.DataSource != _connectionBuilder.DataSource ||
                    con.Database != _connectionBuilder.InitialCatalog)
            {
                _loger.Log(String.Format("connection was changed to: State={0} DataSource={1} Database={2}. Restore to original.",
                        con.State, con.DataSource, con.Database));
                try
                {
                    con.Dispose();
                    con = new SqlConnection(_connectionBuilder.ConnectionString);
                    con.Open();
                }
                catch (Exception restoreEx)
                {
                    _loger.Log("can't restore connection: " + restoreEx.Message);
                    throw restoreEx; // kill application without any remorsh.
                }
            }
            return con;
        }

        /// <summary>
        /// Resets the success and error counters and the second-chance flags, at construction and
        /// at the start of every DeployAll.
        /// </summary>
        private void InitFields()
        {
            _executeScriptCnt = 0;
            _numerrors = 0;
            _useDeploySecond = true;
            _isDeploySecond = false;
        }

        private ScriptGetter.IScriptGetter GetScriptGetter(ScriptSaver.SaverType saverType)
        {
            switch (saverType)
            {
                case ScriptSaver.SaverType.Files:
                    var prop = _plan.GetProperty("RootPath");
                    var path = prop == null ? null : prop.Item2;
                    return new ScriptGetter.FileScriptGetter(path);
                case ScriptSaver.SaverType.Zip:
                    var propZip = _plan.GetProperty("ZipFile");
                    var pathZip = propZip == null ? @"scripts.zip" : propZip.Item2;
                    return new ScriptGetter.FileZipScriptGetter(pathZip);
                case ScriptSaver.SaverType.DropBox:
                    var propDbZip = _plan.GetProperty("ZipFile");
                    var pathDbZip = propDbZip == null ? @"scripts.zip" : propDbZip.Item2;
                    return new ScriptGetter.DropBoxZipScriptGetter(pathDbZip);
                default:
                    throw new NotImplementedException("Saver type is not implemented");
            }
        }

        /// <summary>
        /// Replaces the RootPath and DataBase placeholders and turns any other ${...} made of word
        /// characters, *, = or . into *. It then collapses runs of * until the length stops
        /// changing. For example, with root C:\S, ${RootPath}\${Schema}${Name}.sql becomes
        /// C:\S\**.sql and then C:\S\*.sql.
        /// </summary>
        private List<string> GetFiles(string pattern, string fileFinderAssembly, string fileFinderTypeName, out bool needsort, out bool isRelative)
        {
            pattern = pattern.Replace("${RootPath}", _getter.RootPath).Replace("${DataBase}", _plan.DataBase);
            pattern = Regex.Replace(pattern, @"\${(\w|\*|\=|\.)+}", "*");
            string mod;
            for (; ; )
            {
                mod = pattern.Replace("**", "*");
                if (mod.Length == pattern.Length)
                    break;
                pattern = mod;
            }

            var files = new List<string>();
            ScriptGetter.IFileFinder ff;
            // With no type named on the plan item the plan's shared finder is used; otherwise the
            // named type is loaded from its assembly and created through its parameterless
            // constructor, as a new instance per call.
            if (fileFinderTypeName == null)
            {
                ff = _fileFinder;
            }
            else
            {
                Assembly asm = Assembly.Load(fileFinderAssembly);
                Type t = asm.GetType(fileFinderTypeName);
                ff = (ScriptGetter.IFileFinder)Activator.CreateInstance(t);
            }
            files = ff.GetFilesByMask(pattern, out needsort, out isRelative);
            return files;
        }

        /// <summary>
        /// Runs one script, inside a transaction if the plan item asks for it, rolling back on
        /// failure. Returns false on failure, and every failure counts as an error, also one that
        /// is thrown.
        /// </summary>
        private bool DeployScript(SqlConnection con, List<string> scriptCommands, bool useTransaction, string filename, out string errorMsg)
        {
            bool res = false;
            errorMsg = null;
            SqlTransaction tr = null;
            try
            {
                // Start a local transaction is required.
                if (useTransaction)
                {
                    tr = con.BeginTransaction("");
                    res = SqlScriptHelper.ExecuteScript(tr, scriptCommands, _loger, filename, out errorMsg);
                }
                else
                {
                    res = SqlScriptHelper.ExecuteScript(con, scriptCommands, _loger, filename, out errorMsg);
                }

                // A false result from the helper rolls back and counts an error; true commits and
                // counts a success.
                if (!res)
                {
                    if (useTransaction)
                        tr.Rollback();
                    IncrementErrors();
                }
                else
                {
                    if (useTransaction)
                        tr.Commit();
                    IncrementCntScripts();
                }
            }
            catch (Exception e)
            {
                // tr stays null when the failure came before or during BeginTransaction, so there
                // is nothing to roll back.
                if (tr != null) tr.Rollback();
                _loger.LogError("Failed: " + filename + " " + e.Message);
                IncrementErrors();
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Skipped during the second-chance pass, because every buffered script already counted one
        /// error on its first try.
        /// </summary>
        private void IncrementErrors()
        {
            if (!_isDeploySecond)
                Interlocked.Increment(ref _numerrors);
        }

        private void IncrementWarnings()
        {
            _numwarnings++;
        }

        private void IncrementCntScripts()
        {
            // Interlocked because the parallel deployers increment this at the same time, as
            // they do the error counter.
            if (!_isDeploySecond)
                Interlocked.Increment(ref _executeScriptCnt);
        }

        /// <summary>
        /// Retries buffered scripts in order on one connection, reloading and re-templating each
        /// file from the source. Failures are collected for the next pass. It recurses only when at
        /// least one script succeeded, so it stops once a pass fixes nothing or the buffer is
        /// empty. For example, 5 buffered with 2 fixed leaves 3 for a second pass; if that pass
        /// fixes none, those 3 messages remain in the error list.
        /// </summary>
        private void DeploySecondChanceFiles(SqlConnection con)
        {
            var reBuffer = new List<Tuple<string, ScriptInfo>>();
            // Reset per pass, so after the last pass it holds only the scripts that still fail.
            _secondChanceBufferErrors = new List<string>();
            try
            {
                // Works on its own new connection, not the one passed in; the finally disposes
                // whichever connection ValidateConnection left current.
                con = new SqlConnection(_connectionBuilder.ConnectionString);
                con.Open();
                // From here on DeployScript no longer touches the counters; the success branch
                // below adjusts them.
                _isDeploySecond = true;
                _loger.Log("deploy second chance files");
                foreach (var item in _secondChanceBuffer)
                {
                    if (_cts.IsCancellationRequested)
                        break;

                    var si = item.Item2;
                    var script = _getter.GetScript(si.FileName);
                    if (si.Fields != null)
                    {
                        var tmpl = new ScriptTemplate(script);
                        script = tmpl.Generate(si.Fields);
                    }
                    si.ScriptCommands = SqlScriptHelper.SplitCommandNew(script);

                    _loger.Log("\t deploy " + si.FileName);
                    string errorMsg;
                    if (!DeployScript(con, si.ScriptCommands, si.ScrItem.UseTransaction, si.FileName, out errorMsg))
                    {
                        reBuffer.Add(new Tuple<string, ScriptInfo>(si.FileName, si));

                        _secondChanceBufferErrors.Add(si.FileName + ": " + errorMsg);
                    }
                    else
                    {
                        // Undoes the error this script counted on its first try and records it as
                        // a success: with 3 errors and 1 fixed, Numerrors becomes 2. Plain
                        // arithmetic is used, as the level workers have finished by now.
                        _numerrors--;
                        _executeScriptCnt++;
                        if (OnSecondItemComplete != null)
                            OnSecondItemComplete(si.ScrItem.TypeName);
                    }

                    con = ValidateConnection(con);
                }
            }
            finally
            {
                con.Dispose();
            }
            if (reBuffer.Count < _secondChanceBuffer.Count)
            {
                _secondChanceBuffer = reBuffer;
                DeploySecondChanceFiles(con);
            }
        }

        /// <summary>
        /// For file sources the graph file is looked for under the DependencyGraphPath property,
        /// else under RootPath; other sources look it up by its bare name. Only exactly one match
        /// is parsed; none or several leave the graph unparsed.
        /// </summary>
        private void LoadDependencyGraph()
        {
            bool isneedSort, isRelative;
            List<string> depFiles = null;
            if (_plan.SaverType == ScriptSaver.SaverType.Files)
            {
                var root = _plan.GetProperty("DependencyGraphPath") != null ? _plan.GetProperty("DependencyGraphPath") : _plan.GetProperty("RootPath");
                depFiles = _fileFinder.GetFilesByMask(Path.Combine(root.Item2, DependencyGraph.FileName), out isneedSort, out isRelative);
            }
            else
            {
                depFiles = _fileFinder.GetFilesByMask(DependencyGraph.FileName, out isneedSort, out isRelative);
            }
            _dependencyGraph = new DependencyGraph();
            if (depFiles.Count == 1)
            {
                _loger.Log("\t found dependency graph: " + depFiles[0]);
                var xmlSnapShot = _getter.GetScript(depFiles[0]);
                _dependencyGraph.ParseXML(xmlSnapShot);
            }
            else
            {
                _loger.Log("\t dependency graph is not found");
            }
        }

        /// <summary>
        /// Starts _numReaders tasks that drain the level's concurrent queue. Each script is read
        /// through the source, templated when its item has fields, split into commands and added. A
        /// script that fails to load is only logged as a warning, so it is neither deployed nor
        /// retried.
        /// </summary>
        private Task[] LoadParallelFiles(ScriptQueue queue, BlockingCollection<ScriptInfo> scripts)
        {
            Task[] tasks;
            var cntParallel = queue.ParallelQueue.Count;
            tasks = new Task[_numReaders];
            for (int i = 0; i < tasks.Length; i++)
                tasks[i] = Task.Factory.StartNew(new Action(() =>
                {
                    ScriptInfo si;
                    while (queue.ParallelQueue.TryDequeue(out si) && !_cts.Token.IsCancellationRequested)
                    {
                        try
                        {
                            var res = _getter.GetScript(si.FileName);
                            if (si.Fields != null)
                            {
                                var tmpl = new ScriptTemplate(res);
                                res = tmpl.Generate(si.Fields);
                            }
                            si.ScriptCommands = SqlScriptHelper.SplitCommandNew(res);
                            scripts.Add(si);
                        }
                        catch (Exception e)
                        {
                            IncrementWarnings();
                            _loger.LogWarning(string.Format("Can not load file: {0}. Error:{1}", si.FileName, e.Message));
                        }
                    }
                }), TaskCreationOptions.LongRunning
                );
            return tasks;
        }

        /// <summary>
        /// Starts _numDeployers tasks, each with its own connection, that take loaded scripts until
        /// the collection is closed and empty; which worker runs which script, and in what order,
        /// is not fixed. Failures are buffered for a second chance and reported through OnError. A
        /// failed Open faults the task, and Task.WaitAll in DeployAll then throws an
        /// AggregateException.
        /// </summary>
        private Task[] DeployQueueParallel(BlockingCollection<ScriptInfo> scripts)
        {
            Task[] tasks;
            tasks = new Task[_numDeployers];
            for (int i = 0; i < tasks.Length; i++)
                tasks[i] = Task.Factory.StartNew(new Action(() =>
                {
                    var conPar = new SqlConnection(_connectionBuilder.ConnectionString);
                    try
                    {
                        conPar.Open();
                        while (!scripts.IsCompleted)
                        {
                            if (_cts.Token.IsCancellationRequested)
                                break;

                            try
                            {
                                // Another worker can take the last script between the IsCompleted
                                // check and Take, which then throws InvalidOperationException; the
                                // catch below lets the loop end.
                                var si = scripts.Take();
                                _loger.Log("\t deploy (parallel) " + si.FileName);
                                string errorMsg;
                                if (!DeployScript(conPar, si.ScriptCommands, si.ScrItem.UseTransaction, si.FileName, out errorMsg))
                                {
                                    // Locked because several workers may fail at the same time.
                                    lock (_secondChanceBuffer)
                                    {
                                        _secondChanceBuffer.Add(new Tuple<string, ScriptInfo>(si.FileName, si));
                                    }
                                    if (OnError != null)
                                        OnError(si.ScrItem.TypeName);
                                }
                                else if (OnItemComplete != null)
                                    OnItemComplete(si.ScrItem.TypeName);

                                conPar = ValidateConnection(conPar);
                            }
                            catch (InvalidOperationException)
                            {
                                // no more objects to take.
                            }
                        }
                    }
                    finally
                    {
                        conPar.Dispose();
                    }
                }), TaskCreationOptions.LongRunning
                );

            return tasks;
        }

        /// <summary>
        /// Loads the level's serial queue on one task and deploys it on another over a single
        /// connection, so loading overlaps running while scripts keep their queue order. Blocks
        /// until both tasks end.
        /// </summary>
        private void DeploySerialFiles(ScriptQueue queue)
        {
            int numSerialFiles = queue.SerialQueue.Count;
            var serScripts = new BlockingCollection<ScriptInfo>();
            Task taskReader = Task.Factory.StartNew((e) =>
                {
                    while (queue.SerialQueue.Count > 0)
                    {
                        if (_cts.Token.IsCancellationRequested)
                            break;

                        var si = queue.SerialQueue.Dequeue();
                        try
                        {
                            var res = _getter.GetScript(si.FileName);
                            if (si.Fields != null)
                            {
                                var tmpl = new ScriptTemplate(res);
                                res = tmpl.Generate(si.Fields);
                            }
                            si.ScriptCommands = SqlScriptHelper.SplitCommandNew(res);
                            serScripts.Add(si);
                        }
                        catch (Exception ex)
                        {
                            IncrementWarnings();
                            _loger.LogWarning(string.Format("Can not load file: {0}. Error:{1}", si.FileName, ex.Message));
                        }
                    }
                    // Closed even after cancellation, so the deploying task's loop can end.
                    serScripts.CompleteAdding();
                    _loger.Log("End reading serial files(" + numSerialFiles + ")");
                }, TaskCreationOptions.LongRunning
                );
            Task taskSerial = Task.Factory.StartNew((e) =>
                {
                    var conForSerial = new SqlConnection(_connectionBuilder.ConnectionString);
                    try
                    {
                        conForSerial.Open();

                        while (!serScripts.IsCompleted)
                        {
                            if (_cts.Token.IsCancellationRequested)
                                break;

                            try
                            {
                                var si = serScripts.Take();
                                _loger.Log("\t deploy (serial) " + si.FileName);
                                string errorMsg;
                                if (!DeployScript(conForSerial, si.ScriptCommands, si.ScrItem.UseTransaction, si.FileName, out errorMsg))
                                {
                                    // No lock here: this level's parallel workers have already
                                    // finished, and this is the only task adding now.
                                    _secondChanceBuffer.Add(new Tuple<string, ScriptInfo>(si.FileName, si));
                                    if (OnError != null)
                                        OnError(si.ScrItem.TypeName);
                                }
                                else if (OnItemComplete != null)
                                    OnItemComplete(si.ScrItem.TypeName);

                                conForSerial = ValidateConnection(conForSerial);
                            }
                            catch (InvalidOperationException)
                            {
                                // no more objects to take.
                            }
                        }
                    }
                    finally
                    {
                        conForSerial.Dispose();
                    }
                    _loger.Log("End reading reading serial scripts");
                }, TaskCreationOptions.LongRunning
                );
            taskReader.Wait();
            taskSerial.Wait();
        }

    }
}
