/*
 * Works like ActionBlock, but each worker applies a transform to every item it takes from the
 * input queue and passes the result on. The result goes to the linked ActionBlock if LinkTo has
 * set one, and otherwise into an internal output queue. Complete closes only the input queue and
 * does not complete the linked block, so that block has to be completed separately once Completion
 * ends.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ScriptEngine.DataFlow
{
    public class TransformBlock<TInput, TOutput>
    {
        BlockingCollection<TInput> _collection;
        BlockingCollection<TOutput> _ocollection;
        Func<TInput, TOutput> _transform;
        ActionBlock<TOutput> _linked;
        Task[] _workers;
        Task _completion;
        public TransformBlock(Func<TInput, TOutput> transform, int workers = 1, TaskCreationOptions tco = TaskCreationOptions.LongRunning)
        {
            _transform = transform;
            _collection = new BlockingCollection<TInput>();
            _ocollection = new BlockingCollection<TOutput>();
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
                            data = _collection.Take();
                        }
                        catch
                        {
                            break;
                        }
                        TOutput item = transform(data);
                        // _linked is read for each item, so outputs produced before LinkTo is
                        // called go to the output queue; link before posting.
                        if (_linked != null)                        
                            _linked.Post(item);
                        else    
                            _ocollection.Add(item);                        

                    }
                }, tco);
            }

            _completion = Task.Factory.StartNew(() =>
            {
                Task.WaitAll(_workers);
            });
        }

        public void LinkTo(ActionBlock<TOutput> ab)
        {
            _linked = ab;
        }

        public bool Post(TInput data)
        {
            // Unlike ActionBlock.Post, nothing here catches the exception TryAdd throws after
            // Complete.
            return _collection.TryAdd(data); 
        }

        public void Complete()
        {
            _collection.CompleteAdding();
        }

        public System.Threading.Tasks.Task Completion { get { return _completion; } }
    }
}
