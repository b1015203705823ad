/*
 * Holds the ScriptDrops flag passed to SBContractTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
	class SBContractScriptOption
	{
		public bool	ScriptDrops { get; set; }
	}
}
