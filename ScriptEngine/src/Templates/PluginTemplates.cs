using System;
using ScriptEngine.ExecutionGraph;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace ScriptEngine.Templates
{
    internal class SBPriorityDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string ContractName { get; set; }
        public string LocalServiceName { get; set; }
        public string RemoteServiceName { get; set; }
        public string Priority { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>{
                                                            { "Name", Name},
                                                            { "ContractName", ContractName},
                                                            { "LocalServiceName", LocalServiceName},
                                                            { "RemoteServiceName", RemoteServiceName},
                                                            { "Priority", Priority},
                                                      };
            }
        }
        /// <summary>
        /// Priorities have no repeating parts, so a new empty collection map is returned on each
        /// call.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>() { };
            }
        }
        public string ObjectName
        {
            get
            {
                // TypeName is concatenated into the format string itself, so it must never contain
                // braces. The result looks like "BROKER_PRIORITY:MyPriority".
                return string.Format(TypeName + ":{0}", Name);
            }
        }
        public string TypeName
        {
            get
            {
                return "BROKER_PRIORITY";
            }
        }
        public string Key { get; set; }
    }
    internal class SBRouteDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string PrincipalName { get; set; }
        public string ServiceName { get; set; }
        public string BrokerInstance { get; set; } 
        public string LifeTime { get; set; }
        public string Address { get; set; }
        public string MirrorAddress { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>{
                                                            { "Name", Name},
                                                            { "PrincipalName", PrincipalName},
                                                            { "ServiceName", ServiceName},
                                                            { "BrokerInstance", BrokerInstance},
                                                            { "LifeTime", LifeTime},
                                                            { "Address", Address},
                                                            { "MirrorAddress", MirrorAddress},
                                                      };
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>() { };
            }
        }
        public string ObjectName
        {
            get
            {
                return string.Format(TypeName + ":{0}", Name);
            }
        }
        public string TypeName
        {
            get
            {
                return "ROUTE";
            }
        }
        public string Key { get; set; }
    }
    internal class SBRServiceBindingDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string PrincipalName { get; set; }
        public string ServiceName { get; set; }
        public string User { get; set; }
        public string Anonymous { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>{
                                                            { "Name", Name},
                                                            { "PrincipalName", PrincipalName},
                                                            { "ServiceName", ServiceName},
                                                            { "User", User},
                                                            { "Anonymous", Anonymous},
                                                      };
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>() { };
            }
        }
        public string ObjectName
        {
            get
            {
                return string.Format(TypeName + ":{0}", Name);
            }
        }
        public string TypeName
        {
            get
            {
                return "REMOTE_SERVICE_BINDING";
            }
        }
        public string Key { get; set; }
    }
    internal class SBQueueDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string Status { get; set; }
        public string Retention { get; set; }
        public string Activation { get; set; }
        public string ActivationStatus { get; set; }
        public string ActivationProcedure { get; set; }
        public string MaxReaders { get; set; }
        public string User { get; set; }
        public string FileGroup { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>{
                                                            { "Name", Name},
                                                            { "Schema", Schema},
                                                            { "Status", Status},
                                                            { "Retention", Retention},
                                                            { "Activation", Activation},
                                                            { "ActivationStatus", ActivationStatus},
                                                            { "ActivationProcedure", ActivationProcedure},
                                                            { "MaxReaders", MaxReaders},
                                                            { "User", User},
                                                            { "FileGroup", FileGroup},
                                                      };
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>() { };
            }
        }
        public string ObjectName
        {
            get
            {
                // Queue object names include the schema, e.g. "SERVICE_QUEUE:dbo.MyQueue".
                return string.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }
        public string TypeName
        {
            get
            {
                return "SERVICE_QUEUE";
            }
        }
        public string Key { get; set; }
    }

    internal class SBQueueDescriptorFactory : IDescriptorFactory
    {
        /// <summary>
        /// Builds one descriptor per queue from get_sb_queue.sql. With no filter the where text is
        /// null and no condition is applied. Otherwise the filter is expressed against the FullName
        /// column.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string where = null;
            if (Filter != null)
            {
                where = Filter.GenerateCondition("FullName");
            }
            string commandText = FileUtils.LoadFile("Templates\\scripts\\get_sb_queue.sql", where);
            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;
                // The command timeout reuses the connection timeout value, in seconds, so a slow
                // catalog query is given the same limit as opening the connection.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int statusOrdinal = reader.GetOrdinal("Status");
                    int retentionOrdinal = reader.GetOrdinal("Retention");
                    int activationOrdinal = reader.GetOrdinal("Activation");
                    int fileGroupOrdinal = reader.GetOrdinal("FileGroup");
                    int activationStatusOrdinal = reader.GetOrdinal("ActivationStatus");
                    int activationprocedureOrdinal = reader.GetOrdinal("ActivationProcedure");
                    int maxreadersOrdinal = reader.GetOrdinal("MaxReaders");
                    int userOrdinal = reader.GetOrdinal("User");
                    int keyOrdinal = reader.GetOrdinal("Key");
                    while (reader.Read())
                    {
                        string name = reader.GetString(nameOrdinal);
                        string schema = reader.GetString(schemaOrdinal);
                        string status = reader.GetString(statusOrdinal);
                        string retention = reader.GetString(retentionOrdinal);
                        string activation = reader.GetString(activationOrdinal);
                        string fileGroup = reader.GetString(fileGroupOrdinal);
                        string activationStatus = null;
                        string activationprocedure = null;
                        string maxreaders = null;
                        string user = null;
                        // The activation columns are read only for rows that have an Activation
                        // value; for other queues they stay null, and the template omits the
                        // activation clause.
                        if (!String.IsNullOrEmpty(activation))
                        {
                            activationStatus = reader.GetString(activationStatusOrdinal);
                            activationprocedure = reader.GetString(activationprocedureOrdinal);
                            maxreaders = reader.GetString(maxreadersOrdinal);
                            user = reader.GetString(userOrdinal);
                        }
                        IDescriptor descriptor;
                        // Descriptors are keyed by Name alone. A repeated name reuses the existing
                        // descriptor, and the later row overwrites its fields, so the last row
                        // wins.
                        if (!result.TryGetValue(name, out descriptor))
                        {
                            descriptor = new SBQueueDescriptor();
                            result.Add(name, descriptor);
                        }
                        ((SBQueueDescriptor)descriptor).Name = name;
                        ((SBQueueDescriptor)descriptor).Schema = schema;
                        ((SBQueueDescriptor)descriptor).Status = status;
                        ((SBQueueDescriptor)descriptor).Retention = retention;
                        ((SBQueueDescriptor)descriptor).Activation = activation;
                        ((SBQueueDescriptor)descriptor).FileGroup = fileGroup;
                        ((SBQueueDescriptor)descriptor).Key = reader.GetString(keyOrdinal);
                        if (!String.IsNullOrEmpty(activation))
                        {
                            ((SBQueueDescriptor)descriptor).ActivationStatus = activationStatus;
                            ((SBQueueDescriptor)descriptor).ActivationProcedure = activationprocedure;
                            ((SBQueueDescriptor)descriptor).MaxReaders = maxreaders;
                            ((SBQueueDescriptor)descriptor).User = user;
                        }
                    }
                }
            }
            // Output order follows the dictionary's values, not any order guaranteed by the query.
            return result.Values.ToList<IDescriptor>();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SBQueueDescriptor();
        }
    }

    internal class CLRProcedureDescriptor : IDescriptor
    {
        /// <summary>
        /// FieldNames starts empty so the factory can append to it without a null check.
        /// </summary>
        public CLRProcedureDescriptor()
        {
            FieldNames = new List<string>();
        }

        public List<string> FieldNames { get; set; }

        public string Name { get; set; }
        public string Schema { get; set; }
        public string AssemblyName { get; set; }
        public string AssemblyClass { get; set; }
        public string AssemblyMethod { get; set; }
        public string Definition { get; set; }
        public bool   IsSystem { get; set; }
        public string ANSINULLS { get; set; }
        public string QUOTEDIDENTIFIER { get; set; }
        /// <summary>
        /// ANSI_NULLS and QUOTED_IDENTIFIER default to "OFF" when unset, and IsSystem is rendered
        /// as the literal "True" or "False", so the template always gets a value for these keys.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>{
                                                            { "Name", Name},
                                                            { "Schema", Schema},
                                                            { "AssemblyName", AssemblyName},
                                                            { "AssemblyClass", AssemblyClass},
                                                            { "AssemblyMethod", AssemblyMethod},
                                                            { "IsSystem", IsSystem?"True":"False"},
                                                            { "ANSI_NULLS", ANSINULLS??"OFF"},
                                                            { "QUOTED_IDENTIFIER", QUOTEDIDENTIFIER??"OFF"},
                                                      };
            }
        }

        /// <summary>
        /// Exposes FieldNames as the "Fields" collection that the FIELDS loop in the procedure
        /// template iterates. It is the same list instance, not a copy.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>() {
                                                            { "Fields", new Dictionary<string, List<string>>{
                                                                                                                  { "Fields", FieldNames}
                                                                                                            }
                                                            }
                                                          };
            }
        }
        public string ObjectName
        {
            get
            {
                return string.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }
        public string TypeName
        {
            get
            {
                return "CLRPROCEDURE";
            }
        }
        public string Key { get; set; }
    }

    internal class CLRProcedureDescriptorFactory : IDescriptorFactory
    {
        /// <summary>
        /// A procedure's rows come back one per field, so rows are grouped by schema plus name.
        /// Scalar columns are taken only from the first row of a group; later rows only append
        /// their Field to FieldNames, in reader order.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string where = null;
            if (Filter != null)
            {
                where = Filter.GenerateCondition("FullName");
            }
            string commandText = FileUtils.LoadFile("Templates\\scripts\\get_clr_procedures.sql", where);
            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int assemblyNameOrdinal = reader.GetOrdinal("AssemblyName");
                    int assemblyClassOrdinal = reader.GetOrdinal("AssemblyClass");
                    int assemblyMethodOrdinal = reader.GetOrdinal("AssemblyMethod");
                    int assembliesANSINULLSOrdinal = reader.GetOrdinal("ANSI_NULLS");
                    int assembliesQUOTEDIDENTIFIEROrdinal = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int fieldOrdinal = reader.GetOrdinal("Field");
                    int keyOrdinal = reader.GetOrdinal("Key");
                    while (reader.Read())
                    {
                        string name = reader.GetString(nameOrdinal);
                        string schema = reader.GetString(schemaOrdinal);
                        // Schema and name are joined with no separator, e.g. "dbo" + "Proc" gives
                        // "dboProc".
                        string fullname = schema + name;
                        IDescriptor descriptor;
                        if (!result.TryGetValue(fullname, out descriptor))
                        {
                            descriptor = new CLRProcedureDescriptor();
                            result.Add(fullname, descriptor);
                            ((CLRProcedureDescriptor)descriptor).Name = name;
                            ((CLRProcedureDescriptor)descriptor).Schema = schema;
                            ((CLRProcedureDescriptor)descriptor).AssemblyClass = reader.GetString(assemblyClassOrdinal);
                            ((CLRProcedureDescriptor)descriptor).AssemblyName = reader.GetString(assemblyNameOrdinal);
                            ((CLRProcedureDescriptor)descriptor).AssemblyMethod = reader.GetString(assemblyMethodOrdinal);
                            ((CLRProcedureDescriptor)descriptor).ANSINULLS = reader.GetString(assembliesANSINULLSOrdinal);
                            ((CLRProcedureDescriptor)descriptor).QUOTEDIDENTIFIER = reader.GetString(assembliesQUOTEDIDENTIFIEROrdinal);
                            ((CLRProcedureDescriptor)descriptor).Key = reader.GetString(keyOrdinal);

                        }
                        string field = reader.GetString(fieldOrdinal);
                        ((CLRProcedureDescriptor)descriptor).FieldNames.Add(field);
                    }
                }
            }
            return result.Values.ToList<IDescriptor>();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new CLRProcedureDescriptor();
        }
    }

    internal class CLRProcedureScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }
    internal class SBPriorityScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
    internal class SBRServiceBindingScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
    internal class SBQueueScriptOption
    {
        public bool ScriptDrops { get; set; }
    }

    internal class SBRServiceBindingDescriptorFactory : IDescriptorFactory
    {
        /// <summary>
        /// Unlike the queue and procedure factories, this filter is built against the Name column
        /// rather than FullName.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string where = null;
            if (Filter != null)
            {
                where = Filter.GenerateCondition("Name");
            }
            string commandText = FileUtils.LoadFile("Templates\\scripts\\get_sb_remote_service_binfings.sql", where);
            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int principalnameOrdinal = reader.GetOrdinal("PrincipalName");
                    int servicenameOrdinal = reader.GetOrdinal("ServiceName");
                    int userOrdinal = reader.GetOrdinal("User");
                    int anonymousOrdinal = reader.GetOrdinal("Anonymous");
                    int keyOrdinal = reader.GetOrdinal("Key");
                    while (reader.Read())
                    {
                        string name = reader.GetString(nameOrdinal);
                        string principalname = reader.GetString(principalnameOrdinal);
                        string servicename = reader.GetString(servicenameOrdinal);
                        string user = reader.GetString(userOrdinal);
                        string anonymous = reader.GetString(anonymousOrdinal);
                        IDescriptor descriptor;
                        // Keyed by Name; duplicate rows collapse into one descriptor and the last
                        // row's values win.
                        if (!result.TryGetValue(name, out descriptor))
                        {
                            descriptor = new SBRServiceBindingDescriptor();
                            result.Add(name, descriptor);
                        }
                        ((SBRServiceBindingDescriptor)descriptor).Name = name;
                        ((SBRServiceBindingDescriptor)descriptor).PrincipalName = principalname;
                        ((SBRServiceBindingDescriptor)descriptor).ServiceName = servicename;
                        ((SBRServiceBindingDescriptor)descriptor).User = user;
                        ((SBRServiceBindingDescriptor)descriptor).Anonymous = anonymous;
                        ((SBRServiceBindingDescriptor)descriptor).Key = reader.GetString(keyOrdinal);
                    }
                }
            }
            return result.Values.ToList<IDescriptor>();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SBRServiceBindingDescriptor();
        }
    }
    internal class SBPriorityDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string where = null;
            if (Filter != null)
            {
                where = Filter.GenerateCondition("Name");
            }
            string commandText = FileUtils.LoadFile("Templates\\scripts\\get_sb_priorities.sql", where);
            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int contractnameOrdinal = reader.GetOrdinal("ContractName");
                    int localservicenameOrdinal = reader.GetOrdinal("LocalServiceName");
                    int remoteservicenameOrdinal = reader.GetOrdinal("RemoteServiceName");
                    int priorityOrdinal = reader.GetOrdinal("Priority");
                    int keyOrdinal = reader.GetOrdinal("Key");
                    
                    while (reader.Read())
                    {
                        string name=reader.GetString(nameOrdinal);
                        string contractname=reader.GetString(contractnameOrdinal);
                        string localservicename=reader.GetString(localservicenameOrdinal);
                        string remoteservicename=reader.GetString(remoteservicenameOrdinal);
                        string priority=reader.GetString(priorityOrdinal);
                        IDescriptor descriptor;
                        // Keyed by Name; duplicate rows collapse into one descriptor and the last
                        // row's values win.
                        if (!result.TryGetValue(name, out descriptor))
                        {
                            descriptor = new SBPriorityDescriptor();
                            result.Add(name, descriptor);

                        }

                        ((SBPriorityDescriptor)descriptor).Name = name;
                        ((SBPriorityDescriptor)descriptor).ContractName = contractname;
                        ((SBPriorityDescriptor)descriptor).LocalServiceName = localservicename;
                        ((SBPriorityDescriptor)descriptor).RemoteServiceName = remoteservicename;
                        ((SBPriorityDescriptor)descriptor).Priority = priority;
                        ((SBPriorityDescriptor)descriptor).Key = reader.GetString(keyOrdinal);
                    }
                }
            }
            return result.Values.ToList<IDescriptor>();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SBPriorityDescriptor();
        }
    }

    internal class SBPriorityTemplateGenerator
    {
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.conversation_priorities WHERE name = N'${Name}')" + Environment.NewLine
        + "DROP BROKER PRIORITY [${Name}]" + Environment.NewLine
        + "GO";
        /// <summary>
        /// Any unset service or contract name falls back to the keyword ANY, which leaves that
        /// criterion unrestricted. Contract and local service names are bracketed as identifiers,
        /// but the remote service name is written as an N'' string literal. For example, an empty
        /// RemoteServiceName renders "REMOTE_SERVICE_NAME = ANY".
        /// </summary>
        private static string DEFINITION = "CREATE BROKER PRIORITY [${Name}]" + Environment.NewLine
        + "FOR CONVERSATION "
        + " SET (" + Environment.NewLine
        + "CONTRACT_NAME = ${templ::if_cont_field_val(${ContractName}, ${[${ContractName}]}, ${ANY})} ," + Environment.NewLine
        + "LOCAL_SERVICE_NAME = ${templ::if_cont_field_val(${LocalServiceName}, ${[${LocalServiceName}]}, ${ANY})} ," + Environment.NewLine
        + "REMOTE_SERVICE_NAME = ${templ::if_cont_field_val(${RemoteServiceName}, ${N'${RemoteServiceName}'}, ${ANY})} ," + Environment.NewLine
        + "PRIORITY_LEVEL = ${Priority} )";

        /// <summary>
        /// Each broker priority becomes one pass: a guarded drop, a blank line, then the create,
        /// each ending in GO. Because the drop runs first, re-running the script replaces the
        /// priority instead of failing on an existing one.
        /// </summary>
        public static List<Pass> Generate(SBPriorityScriptOption options)
        {
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate(SBPriorityTemplateGenerator.IFEXIST_DROP + System.Environment.NewLine
                                                  + System.Environment.NewLine
                                                  + SBPriorityTemplateGenerator.DEFINITION + System.Environment.NewLine
                                                  + "GO");
            return new List<Pass>() { p };
        }
    }
    internal class SBRServiceBindingTemplateGenerator
    {
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.remote_service_bindings WHERE name = N'${Name}')" + Environment.NewLine
        + "DROP REMOTE SERVICE BINDING [${Name}]" + Environment.NewLine
        + "GO";
        private static string DEFINITION = "CREATE REMOTE SERVICE BINDING [${Name}]  "
        + " AUTHORIZATION [${PrincipalName}] "
        + " TO SERVICE N'${ServiceName}' "
        + " WITH USER = [${User}] ,  ANONYMOUS = ${Anonymous}";

        /// <summary>
        /// Drop then create, each in its own batch. The binding is recreated with its owner through
        /// AUTHORIZATION, its USER and its ANONYMOUS setting.
        /// </summary>
        public static List<Pass> Generate(SBRServiceBindingScriptOption options)
        {
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate(SBRServiceBindingTemplateGenerator.IFEXIST_DROP + System.Environment.NewLine
                                                  + System.Environment.NewLine
                                                  + SBRServiceBindingTemplateGenerator.DEFINITION + System.Environment.NewLine
                                                  + "GO");
            return new List<Pass>() { p };
        }
    }
    internal class SBQueueTemplateGenerator
    {
        /// <summary>
        /// The existence check resolves the schema-qualified name through OBJECT_ID, so it matches
        /// only a queue in that schema.
        /// </summary>
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.service_queues WHERE object_id = OBJECT_ID(N'[${Schema}].[${Name}]'))" + Environment.NewLine
        + "DROP QUEUE [${Schema}].[${Name}]" + Environment.NewLine
        + "GO";
        /// <summary>
        /// The whole ACTIVATION clause is emitted only when Activation has a value, which is why
        /// the factory leaves the activation fields null otherwise. Inside it, EXECUTE AS uses
        /// N'User' when User is set and OWNER when it is not. The else branch is empty, so a queue
        /// without activation goes straight from RETENTION to ON [FileGroup].
        /// </summary>
        private static string DEFINITION = "CREATE QUEUE [${Schema}].[${Name}] "
                                        + "WITH STATUS = ${Status} , "
                                        + "RETENTION = ${Retention} "
                                        + "${templ::if_cont_field_val(${Activation},${, ACTIVATION ( " +
                                                                                                   " STATUS = ${ActivationStatus} , " +
                                                                                                   "PROCEDURE_NAME = ${ActivationProcedure} , " +
                                                                                                   "MAX_QUEUE_READERS = ${MaxReaders} , " +
                                                                                                   "EXECUTE AS ${templ::if_cont_field_val(${User},${N'${User}'},${OWNER})}  " +
                                                                                                  ") },${})}ON [${FileGroup}]";

        /// <summary>
        /// Emits a guarded DROP QUEUE followed by CREATE QUEUE, with GO after each so the create
        /// runs in its own batch.
        /// </summary>
        public static List<Pass> Generate(SBQueueScriptOption options)
        {
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate(SBQueueTemplateGenerator.IFEXIST_DROP + System.Environment.NewLine
                                                  + System.Environment.NewLine
                                                  + SBQueueTemplateGenerator.DEFINITION + System.Environment.NewLine
                                                  + "GO");
            return new List<Pass>() { p };
        }
    }
    internal class CLRProcedureTemplateGenerator
    {
        /// <summary>
        /// Matches both T-SQL procedures (P) and CLR procedures (PC), so a same-named procedure of
        /// either kind is dropped before the create.
        /// </summary>
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Procedure}]') AND type in (N'P', N'PC'))" + Environment.NewLine
                                       + "DROP PROCEDURE [${Schema}].[${Procedure}]" + Environment.NewLine
                                       + "GO";
        private static string SETANSI_NULLS = "SET ANSI_NULLS ${ANSI_NULLS}" + Environment.NewLine
                                       + "GO";
        private static string SETQUOTED_IDENTIFIER = "SET QUOTED_IDENTIFIER ${QUOTED_IDENTIFIER}" + Environment.NewLine
                                       + "GO";
        private static string CREATEPROC = "CREATE PROCEDURE [${Schema}].[${Procedure}]";
        /// <summary>
        /// Renders one tab-indented FieldName per entry of the Fields collection, joined by a comma
        /// and newline. For example, fields a and b produce "\ta,\n\tb". With no fields it renders
        /// nothing.
        /// </summary>
        private static string FIELDS = "${templ::for(${Fields}, ${"
                                       +"\t${FieldName}"
                                       +"},${," + Environment.NewLine
                                       + "})}";
                                        
        private static string PROCEDUREBODY = "WITH EXECUTE AS CALLER" + System.Environment.NewLine
                                            +"AS"+Environment.NewLine
                                            +"EXTERNAL NAME [${AssemblyName}].[${AssemblyClass}].[${AssemblyMethod}]";
        
        /// <summary>
        /// Pass order is fixed: optional title, drop, SET ANSI_NULLS, SET QUOTED_IDENTIFIER, then
        /// CREATE PROCEDURE. The SET statements must run in earlier batches because SQL Server
        /// records those settings with the procedure when it is created. CREATE PROCEDURE must also
        /// be the first statement in its batch, hence the preceding GO.
        /// </summary>
        public static List<Pass> Generate(CLRProcedureScriptOption options)
        {
            List<Pass> result = new List<Pass>();
            Pass p = new Pass();
            // The Title line is written only when a Title field is present; otherwise the template
            // starts directly at the drop.
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + System.Environment.NewLine
                                                  + "},${})}"
                                                  + CLRProcedureTemplateGenerator.IFEXIST_DROP + System.Environment.NewLine
                                                  + CLRProcedureTemplateGenerator.SETANSI_NULLS + System.Environment.NewLine
                                                  + CLRProcedureTemplateGenerator.SETQUOTED_IDENTIFIER + System.Environment.NewLine
                                                  + CLRProcedureTemplateGenerator.CREATEPROC + System.Environment.NewLine
                                                  + CLRProcedureTemplateGenerator.FIELDS + System.Environment.NewLine
                                                  + CLRProcedureTemplateGenerator.PROCEDUREBODY);
            result.Add(p);

            return result;
        }
    }
}
