/*
 * Carries one script through deployment: its path, plan item, template values and, once loaded,
 * its split SQL commands.
 */
using ScriptEngine.ExecutionGraph;
using System.Collections.Generic;

namespace DeployEngine
{
	public class ScriptInfo
	{
		public string FileName { get; set; }
		public List<string> ScriptCommands { get; set; }
		public ScriptingItem ScrItem { get; set; }
		public Dictionary<string, string> Fields { get; set; }
    }
}
