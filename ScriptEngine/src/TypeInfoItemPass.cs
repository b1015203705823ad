/*
 * Settings for one pass: a list of ScriptOptionItem options and a pass filter, both null until
 * set.
 */
using System.Collections.Generic;

namespace ScriptEngine
{
    public class TypeInfoItemPass
    {
        public System.Collections.Generic.List<ScriptOptionItem> Options
        {
            get;
            set;
        }

        public TypeInfoItemPassFilter Filter
        {
            get;
            set;
        }
    }
}
