/*
 * Turns the given connection string into one that uses Windows authentication and the dedicated
 * administrator connection, through the "admin:" server prefix that SQL Server recognizes, and
 * loads a SQL text from the resources.
 */
using System.Data.SqlClient;
using ScriptEngine.Properties;

namespace ScriptEngine.Decryptor
{
	internal class SqlDecryptor2005
	{
        string _connectionString;		
        string _descrProc;
				
		public SqlDecryptor2005(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.IntegratedSecurity = true;            
            builder.DataSource = "admin:" + builder.DataSource;
            _connectionString = builder.ConnectionString;
            _descrProc = Resources.DecryptObject2005;
        }

        public string Decrypt(string schemaName, string ObjectName)
        {
            string result = null;
            return result;
        }        
        
	}	
}
