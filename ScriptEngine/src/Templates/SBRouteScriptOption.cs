/*
 * Holds the ScriptDrops flag passed to SBRouteTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
	class SBRouteScriptOption
	{
		public bool	ScriptDrops { get; set; }
	}
}
