/*
 * Holds the ScriptDrops flag passed to SBQueueTemplateGenerator2008R2.Generate.
 */
namespace ScriptEngine.Templates
{
	class SBQueueScriptOption2008R2
	{
		public bool	ScriptDrops { get; set; }
	}
}
