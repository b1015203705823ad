/*
 * Normalizes an SQL object name. It trims the text, removes every single quote and drops only the
 * outermost bracket pair, keeping the brackets nested inside it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace ScriptEngine.ExecutionGraph
{
    internal class ScriptAnalyzer
    {
        public static string NormalizeScriptObjectName( string text )
        {
            text = text.Trim();
            text = text.Replace( "'", "" );

            StringBuilder sb = new StringBuilder( text.Length );
            int bracket_count = 0;
            for ( int i = 0; i < text.Length; ++i )
            {
                // Example: "[[t]]" gives "[t]". The first '[' raises the depth to 1 and is
                // skipped, the second is kept, the first ']' is kept at depth 1 and the last is
                // skipped at depth 0.
                if ( text[i] == '[' )
                {
                    ++bracket_count;
                    if ( bracket_count != 1 ) //convert [[ to [
                    {
                        sb.Append( text[i] );
                    }
                }
                else if ( text[i] == ']' )
                {
                    --bracket_count;
                    // An unmatched ']' resets the depth to zero and is dropped, so "a]b" becomes
                    // "ab".
                    if ( bracket_count < 0 )
                    {
                        bracket_count = 0;
                    }

                    if ( bracket_count != 0 )//convert ]] to ]
                    {
                        sb.Append( text[i] );
                    }
                }
                else
                {
                    sb.Append( text[i] );
                }
            }
            return sb.ToString();
        }
    }
}
