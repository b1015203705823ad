/*
 * Holds the single ScriptDrops flag that callers hand to FTITemplateGenerator.Generate as its
 * options argument.
 */
namespace ScriptEngine.Templates
{
	//============================================================================================================================================
	//FTIScriptOption
	//============================================================================================================================================
	class FTIScriptOption
	{
		#region Properties
		public	bool	ScriptDrops { get; set; }
		#endregion
	}
}
