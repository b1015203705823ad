/*
 * Contract for building descriptors from a SQL connection and a ScriptFilter, and for handing out
 * a prototype descriptor.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    public interface IDescriptorFactory
    {
        List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter);
        IDescriptor GetDescriptorPrototype();
    }
}
