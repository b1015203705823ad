/*
 * Pass filter data: a list of property names and a list of value lists, both null until set.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine
{
    public class TypeInfoItemPassFilter
    {
        public List<System.String> PropertyNames
        {
            get;
            set;
        }
        public List<List<System.String>> PropertyValues
        {
            get;
            set;
        }
    }
}
