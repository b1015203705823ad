/*
 * Returns the server's @@VERSION text over a fresh connection; SingleScripter hands it to
 * TypeMapper to pick a type group.
 */
using System.Data.SqlClient;
using System.Text;

namespace ScriptEngine.ExecutionGraph
{
    public class SqlVersion
    {
        public static string GetSqlVersion(string connectionString)
        {
            string result = "";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlCommand comm = new SqlCommand("select @@VERSION");
                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader())
                {
                    // The last row read wins; with no rows the result stays an empty string.
                    while (reader.Read())
                    {
                        result = reader.GetString(0);
                    }
                }
            }
            return result;
        }
    }
}
