/*
 * Holds the ScriptDrops and Collation switches passed to UDTTTemplateGenerator.Generate.
 */
using System;

namespace ScriptEngine.Templates
{
    class UDTTScriptOption
    {
        public bool ScriptDrops
        {
            get;
            set;
        }

        public Boolean Collation
        {
            get;
            set;
        }
    }
}
