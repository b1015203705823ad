/*
 * Settings object that describes one scripted object type. It holds a database property name,
 * pattern and filter, nested subtypes, a title flag, a text-process setting and passes. It also
 * carries deployment options, an ignore flag, include-before and include-after templates, and a
 * file finder. It has only auto-properties, so every list and reference stays null until set.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine
{
    public class TypeInfoItem
    {
        public System.String DbPropertyName
        {
            get;
            set;
        }
        public System.String Pattern
        {
            get;
            set;
        }

        public System.String Filter
        {
            get;
            set;
        }

        /// <summary>
        /// Subtypes have this same type, so items can nest into a tree.
        /// </summary>
        public System.Collections.Generic.List<TypeInfoItem> Subtypes
        {
            get;
            set;
        }

        public System.Boolean Title
        {
            get;
            set;
        }

        public System.String TextProcess
        {
            get;
            set;
        }

        public System.Boolean DeployIgnore
        {
            get;
            set;
        }

        public System.Collections.Generic.List<TypeInfoItemPass> Passes
        {
            get;
            set;
        }

        public DeploymentOptions DeployOptions
        {
            get;
            set;
        }

        public System.String IncludeBeforeTemplate
        {
            get;
            set;
        }

        public System.String IncludeAfterTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing in this class links the finder's class name to the ScriptFileFinder instance;
        /// each is set separately.
        /// </summary>
        public System.String ScriptFileFinderClassName
        {
            get;
            set;
        }
        public IScriptFileFinder ScriptFileFinder
        {
            get;
            set;
        }
    }
}
