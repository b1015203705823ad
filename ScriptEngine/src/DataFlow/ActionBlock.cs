/*
 * Runs a given action on each posted item with a fixed number of worker tasks, started in the
 * constructor, that all take from one shared blocking queue. Complete closes the queue; the
 * workers finish what is left and exit, and Completion ends once every worker has ended.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ScriptEngine.DataFlow
{

    public class ActionBlock<TInput>
    {
        BlockingCollection<TInput> _collection;
        Task[] _workers;
        Action<TInput> _action;
        Task _completion;

        public ActionBlock(Action<TInput> action, int workers = 1, TaskCreationOptions tco = TaskCreationOptions.LongRunning)
        {
            _action = action;
            _collection = new BlockingCollection<TInput>();
            _workers = new Task[workers];
            for (int i = 0; i < _workers.Length; i++)
            {
                _workers[i] = Task.Factory.StartNew(() =>
                {
                    while (!_collection.IsCompleted)
                    {
                        TInput data = default(TInput);
                        try
                        {
                            // Take blocks while the queue is empty but still open, and throws once
                            // it is completed and empty, which the catch turns into the worker's
                            // exit; this also covers the gap between the IsCompleted check and
                            // Take.
                            data = _collection.Take();
                        }
                        catch
                        {
                            break; 
                        }
                        action(data);
                    }
                }, tco);
            }

            _completion = Task.Factory.StartNew(() =>
            {
                Task.WaitAll(_workers);
            });
        }
        public bool Post(TInput data)
        {
            bool result = false;
            try
            {
                // After Complete, TryAdd throws; the catch turns that into false.
                result = _collection.TryAdd(data);
            }
            catch (InvalidOperationException)
            {
            }
            return result;
        }

        public void Complete()
        {
            _collection.CompleteAdding(); ;
        }

        public System.Threading.Tasks.Task Completion { get { return _completion; } }
    }
}
