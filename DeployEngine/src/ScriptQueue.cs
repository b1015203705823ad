/*
 * Holds one dependency level's scripts: a concurrent queue for scripts loaded by reader tasks and
 * a plain FIFO queue for scripts deployed one at a time, in order.
 */
using ScriptEngine.ExecutionGraph;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DeployEngine
{
	public class ScriptQueue
	{
		public ScriptQueue()
		{
			ParallelQueue = new ConcurrentQueue<ScriptInfo>();
			SerialQueue = new Queue<ScriptInfo>();
		}
		public ConcurrentQueue<ScriptInfo> ParallelQueue { get; set; }
		public Queue<ScriptInfo> SerialQueue { get; set; }
	}
}
