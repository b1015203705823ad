namespace ScriptEngine.ExecutionGraph
{
using ScriptEngine.DataFlow;
using ScriptEngine.ExecutionGraph.ScriptSaver;
using ScriptEngine.Log;
using ScriptEngine.Templates;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Represents all scripting items in scripting plan.
/// </summary>
    public class ExecutionGraph
    {
        /// <summary>
        /// Order of items is important because it represents execution order and thus resulting scripts order.
        /// </summary>
        private SortedList<int, ExecutionNode> _nodes;

        /// <summary>
        /// Mapping between name given for global data object and global data object. Left empty if there is no global data defined.
        /// </summary>
        private Dictionary<string, IGlobalData> _globaldata;

        /// <summary>
        /// Used for logging.
        /// </summary>
        private AsyncLoger _loger;

        /// <summary>
        /// Saver of scripts
        /// </summary>
        private IScriptSaver _saver;
        /// <summary>
        /// Signalled by CancelExecute; checked by nodes between posts and by the save block before
        /// each write, so cancellation stops further output but does not abort work already
        /// running.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Item complete event handler
        /// </summary>
        public Action<string> OnItemComplete { get; set; }

        /// <summary>
        /// Error event handler
        /// </summary>
        public Action<string> OnError { get; set; }

        /// <summary>
        /// Logger created event handler
        /// </summary>
        public Action<string> OnLoggerCreate { get; set; }

        /// <summary>
        /// Directory handed to the logger; the logger is created lazily on the first ExecuteAsync
        /// call.
        /// </summary>
        public string LogDirectory { get; set; }

        public string ConnectionString { get; set; }

        public DependencyGraph DependencyGraph { get; private set; }

        /// <summary>
        /// The saver is used for one run only: ExecuteAsync sets it to null when the run ends, so a
        /// second ExecuteAsync on the same graph fails.
        /// </summary>
        public ExecutionGraph(IScriptSaver saver, bool createDependencyGraph)
        {
            _nodes = new SortedList<int, ExecutionNode>();
            _globaldata = new Dictionary<string, IGlobalData>();
            _saver = saver;
            if (createDependencyGraph)
            {
                DependencyGraph = new DependencyGraph();
            }
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Add node to execution graph.
        /// </summary>
        /// <param name="priority">Execution priority. Lower number mean earlier execution.</param>
        /// <param name="node"></param>
        public void AddNode(int priority, ExecutionNode node)
        {
            // Priorities are SortedList keys, so two items with the same priority throw
            // ArgumentException here.
            _nodes.Add(priority, node);
        }

        /// <summary>
        /// Add global data. Should be called for all items that are expected to use global data.
        /// </summary>
        /// <param name="name">Name that should be used to access global data from templates.</param>
        /// <param name="data"></param>
        public void AddGlobalData(string name, IGlobalData data)
        {
            // A duplicate name throws ArgumentException.
            _globaldata.Add(name, data);
        }

        /// <summary>
        /// Cancel async execution. Canceled task will not create output file.
        /// </summary>
        public void CancelExecute()
        {
            // Before ExecuteAsync has created the logger there is nothing to log to.
            if (_loger != null)
                _loger.LogWarning("Cancelation signal has been received.");
            _cts.Cancel();
        }

        /// <summary>
        /// Execute asynchronously
        /// </summary>
        /// <param name="saveScripts">False to skip generation of output files. True to output files.</param>
        /// <param name="alternateScriptProcessing">Delegate to specify alternate script processing.</param>
        /// <returns></returns>
        public Task ExecuteAsync(bool saveScripts = true, Action<SaveData> alternateScriptProcessing = null)
        {
            try
            {
                // If preparation fails, nothing is loaded or generated and the returned task is
                // already completed, so callers see no exception and must rely on OnError.
                _saver.Prepare();
            }
            catch (Exception exp)
            {
                CreateLogger();
                _loger.LogError(exp.Message + exp.StackTrace);
                if (OnError != null)
                {
                    OnError(exp.Message + exp.StackTrace);
                }
                // A completed Task<bool> with result false stands in for the non-generic Task,
                // which .NET 4.0 cannot create as already finished.
                var tcs = new TaskCompletionSource<bool>();
                tcs.SetResult(false);
                return tcs.Task;
            }

            CreateLogger();
            var cb = new SqlConnectionStringBuilder(ConnectionString);
            _loger.Log("Server name: " + cb.DataSource + " db name:" + cb.InitialCatalog);

            Task[] globalDataTasks;

            //Load global data
            if (saveScripts)
            {
                // Global data is loaded only when scripts are saved, because templates are run
                // only in that case.
                globalDataTasks = new Task[_globaldata.Count];
                int i = 0;
                foreach (var gd in _globaldata)
                {
                    _loger.Log("start loading global data: " + gd.Key);
                    var task = gd.Value.LoadDataAsync(ConnectionString);
                    // The loop variable gd is captured by the continuations; in C# 5 and later
                    // foreach makes a fresh variable per iteration, so each continuation logs its
                    // own key.
                    task.ContinueWith((e) =>
                    {
                        _loger.Log("complete loading global data: " + gd.Key);
                    },
                        TaskContinuationOptions.NotOnFaulted);

                    // Load failures are reported but do not stop the run; templates that read that
                    // global data may then fail in the transform block. The run waits for this
                    // report, which is cancelled when the load succeeds.
                    Task reported = task.ContinueWith((e) =>
                    {
                        foreach (var exp in e.Exception.InnerExceptions)
                        {
                            _loger.LogError(string.Format(
                            "error while loading global data: {0}. {1}: {2}",
                            gd.Key, exp.Message, exp.StackTrace));

                            if (OnError != null)
                            {
                                OnError(exp.Message + exp.StackTrace);
                            }
                        }
                    },
                        TaskContinuationOptions.OnlyOnFaulted);
                    globalDataTasks[i] = reported;
                    ++i;
                }
            }
            else
            {
                globalDataTasks = new Task[0];
            }

            ActionBlock<SaveData> saveab = null;

            if (alternateScriptProcessing == null)
            {
                saveab = new ActionBlock<SaveData>(
                (e) =>
                {
                    // A cancelled run drops every remaining queued item without saving it.
                    if (_cts.IsCancellationRequested) //check if operation have been canceled.
                    {
                        return;
                    }
                    if (saveScripts)
                    {
                        try
                        {
                            // Empty scripts mean every pass produced nothing, so no file is
                            // written for that object.
                            if (e.Scripts.All(s => s.Length == 0))
                            {
                                _loger.LogWarning("didn't save empty file: " + e.FileName);
                            }
                            else
                            {
                                _saver.SaveScript(e);
                                if (OnItemComplete != null)
                                {
                                    OnItemComplete(e.TypeName);
                                }
                                _loger.Log(e.FileName);
                            }
                        }
                        catch (PathTooLongException ptlex)
                        {
                            _loger.LogWarning(e.FileName + ":" + ptlex.Message);
                        }
                        catch (Exception exp)
                        {
                            _loger.LogError(e.FileName + ":" + exp.Message);
                            if (OnError != null)
                            {
                                OnError(e.FileName + ":" + exp.Message);
                            }
                        }
                    }
                },
                _saver.MaxDegree,
                TaskCreationOptions.LongRunning);
            }
            else
            {
                // Alternate processing replaces the whole save step, including the cancellation
                // check, the empty-file check and OnItemComplete.
                saveab = new ActionBlock<SaveData>(
                alternateScriptProcessing,
                _saver.MaxDegree,
                TaskCreationOptions.LongRunning);
            }

            // Blocks the calling thread until all global data has finished loading, faulted or
            // not, and its failures are reported.
            try
            {
                Task.WaitAll(globalDataTasks);//need to complete loading of all global data before we can generate scripts
            }
            catch (AggregateException)
            {
            }

            //will be run in parallel
            TransformBlock<TransformData, SaveData> transform = new TransformBlock<TransformData, SaveData>(
                (e) =>
                {
                    try
                    {
                        IDescriptor descriptor = e.Descriptor;

                        //fields used to build the output file name; characters not allowed in paths are replaced
                        Dictionary<string, string> fileFields = new Dictionary<string, string>();
                        foreach (var field in descriptor.Fields)
                        {
                            // Only descriptor fields are sanitised; plan properties are added
                            // unchanged because they may hold path parts such as the root
                            // directory.
                            string value = field.Value == null ? null : field.Value.Replace(":", "_").Replace("\\", "_").Replace("/", "_");
                            fileFields.Add(field.Key, value);
                        }
                        for (int i = 0; i < e.Properties.Count; i++)
                        {
                            // A property with the same key as a descriptor field throws
                            // ArgumentException, and the whole object fails.
                            fileFields.Add(e.Properties[i].Item1, e.Properties[i].Item2);
                        }

                        string objname = e.FilePattern.Generate(fileFields, null, null);

                        if (this.DependencyGraph != null)
                        {
                            // Waits until the dependency graph has finished its own initialisation
                            // before object levels are added.
                            this.DependencyGraph.Completion.Wait();
                            this.DependencyGraph.AddObjectLevel(e.Descriptor, objname);
                        }

                        if (!saveScripts)
                        {
                            // A null result is still passed to the linked save block.
                            return null;
                        }

                        List<string> scripts = this.GenerateScript(descriptor, e.Passes, _globaldata, e.Properties);

                        SaveData d = new SaveData
                        {
                            Descriptor = descriptor,
                            FileName = objname,
                            Scripts = scripts,
                            TypeName = e.TypeName
                        };

                        return d;
                    }
                    catch (Exception exp)
                    {
                        _loger.LogError("Error occured while transform " + e.TypeName +
                            " Object name:" + e.Descriptor.ObjectName +
                            "Exception:" + exp.Message + exp.StackTrace);
                        // Rethrowing faults the transform block, after which it stops taking items
                        // and its Completion.Wait throws AggregateException.
                        throw exp;
                    }
                },
                4, TaskCreationOptions.LongRunning);
            transform.LinkTo(saveab);//transform links to save action block

            Task[] tasks = new Task[_nodes.Values.Count];
            for (Int32 i = 0; i < _nodes.Values.Count; ++i)
            {
                var node = _nodes.Values[i];
                // All nodes are started at once, so the priority order only sets the start order;
                // items from different types can reach the saver interleaved.
                var t = Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            node.Execute(saveab, transform, _globaldata, _cts);
                        }
                        catch (AggregateException aex)
                        {
                            foreach (var e in aex.InnerExceptions)
                            {
                                _loger.LogError(e.Message + e.StackTrace);
                                if (OnError != null)
                                {
                                    OnError(e.Message + e.StackTrace);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            _loger.LogError(exp.Message + exp.StackTrace);
                            if (OnError != null)
                            {
                                OnError(exp.Message + exp.StackTrace);
                            }
                        }
                    },
                    TaskCreationOptions.LongRunning);
                tasks[i] = t;
            }

            //Complete all task, wait for all to complete and complete processing of scripts
            return Task.Factory.StartNew(
               () =>
               {
                   // Blocks are completed in pipeline order: nodes stop posting, transform drains,
                   // then the save block drains. A faulted transform is reported, and what it
                   // passed on is still saved and completed.
                   Task.WaitAll(tasks);
                   transform.Complete();
                   try
                   {
                       transform.Completion.Wait();
                   }
                   catch (AggregateException aex)
                   {
                       foreach (var e in aex.Flatten().InnerExceptions)
                       {
                           if (OnError != null)
                           {
                               OnError(e.Message);
                           }
                       }
                   }
                   saveab.Complete();
                   saveab.Completion.Wait();

                   // When cancelled, the dependency graph is not saved and CompleteAll is skipped,
                   // so savers that finalise an archive there leave it unfinished.
                   if (!_cts.IsCancellationRequested)
                   {
                       if (this.DependencyGraph != null
                            && this.DependencyGraph.SaveToFile)
                       {
                           var dependencySaveData = this.DependencyGraph.GetDependencies();
                           _saver.SaveScript(dependencySaveData);
                           _loger.Log("Save dependency graph: " + dependencySaveData.FileName);
                       }

                       try
                       {
                           _saver.CompleteAll();
                       }
                       catch (Exception exp)
                       {
                           _loger.LogError(exp.Message);
                           if (OnError != null)
                           {
                               OnError(exp.Message);
                           }
                       }
                   }
                   // Runs on both paths, so the logger is always closed once the pipeline has
                   // drained.
                   _loger.Dispose();
                   _saver = null;
               }
               );
        }

        private void CreateLogger()
        {
            if (_loger == null)
            {
                // Created at most once per graph, so the error path and the normal path share a
                // single log file.
                this._loger = new AsyncLoger(LogDirectory, "");
                if (OnLoggerCreate != null)
                {
                    OnLoggerCreate(_loger.LogFileName);
                }
            }
        }

        /// <summary>
        /// Returns one script per pass, in pass order.
        /// </summary>
        private List<string> GenerateScript(IDescriptor descriptor, List<ScriptTemplate> passes, Dictionary<string, IGlobalData> globalData, List<Tuple<string, string>> properties)
        {
            List<string> scripts = new List<string>();

            // Create a string dictionary that will hold the fields from the descriptor.
            Dictionary<string, string> fields = descriptor.Fields;
            for (int i = 0; i < properties.Count; i++)
            {
                if (!fields.ContainsKey(properties[i].Item1))
                {
                    fields.Add(properties[i].Item1, properties[i].Item2);
                }

            }
            
            for (int i = 0; i < passes.Count; i++)
            {
                ScriptTemplate pass = passes[i];
                 string script = pass.Generate(
                    fields,
                    descriptor.Collections,
                    globalData);

                scripts.Add(script);
            }

            return scripts;
        }
       
    }
}
