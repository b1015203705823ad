/*
 * Keeps one instance of each template function type in a static list, which the static constructor
 * fills once before first use; each entry exposes a FunctionName and a Create method that builds a
 * parsed instance from parameter text.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FuncProcessorFactory
    {
        public static List<IFuncProcessor> Processors { get; private set; }

        static FuncProcessorFactory()
        {
            Processors = new List<IFuncProcessor>();
            Processors.Add(new FuncProcessorFor());
            Processors.Add(new FuncProcessorContainsCollection());
            Processors.Add(new FuncProcessorContainsFieldValue());
            Processors.Add(new FuncProcessorGlobal());
            Processors.Add(new FuncProcessorProcessSequence());
            Processors.Add(new FuncProcessorGetFullPath());
            Processors.Add(new FuncProcessorMachineName());
            Processors.Add(new FuncProcessorGetDate());

        }
    }
}
