/*
 * Holds the ScriptDrops flag passed to SBServiceTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
	class SBServiceScriptOption
	{
		public bool	ScriptDrops { get; set; }
	}
}
