namespace ScriptEngine.Templates
{
    /// <summary>
    /// Script options for View object type.
    /// </summary>
    class ViewScriptOption
    {
        /// <summary>
        /// The desired value for setting the drops of the views to be generated.
        /// </summary>
        public bool ScriptDrops
        {
            get;
            set;
        }

        /// <summary>
        /// The desired value for setting the ANSI Nulls of the views to be generated.
        /// </summary>
        public bool AnsiNulls
        {
            get;
            set;
        }

        /// <summary>
        /// The desired value for setting the Quoted Identifier of the views to be generated.
        /// </summary>
        public bool QuotedIdentifier
        {
            get;
            set;
        }
    }
}
