/*
 * Splits a template string into literal text and ${...} tokens, then fills those tokens to produce
 * output. The constructor calls Parse once, which also creates a function processor for each
 * templ:: token from FuncProcessorFactory.Processors, in token order. Generate walks the same
 * token list and hands each templ:: token to the next processor in that list. Plain ${name} tokens
 * are looked up in the fields dictionary. The token list and the processor list therefore have to
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScriptEngine.Templates
{
    public class ScriptTemplate
    {
        string _template;

        /// <summary>
        /// Processors in the order their templ:: tokens occur in _parsed; Generate consumes them by
        /// position.
        /// </summary>
        List<IFuncProcessor> _parsedprocessors;

        List<string> _parsed;

        public string Template { get { return _template; } }

        public ScriptTemplate(string template)
        {
            _template = template;
            _parsedprocessors = new List<IFuncProcessor>();

            _parsed = Parse(_template, _parsedprocessors);
        }

        public List<string> Parsed{
            get { return _parsed; }
        }

        /// <summary>
        /// All three dictionaries are passed unchanged to every processor. Fields must not be null
        /// when the template has a plain ${name} token, since ProcessField looks it up directly.
        /// </summary>
        public string Generate(Dictionary<string, string> fields = null, Dictionary<string, Dictionary<string,List<string>>> collections = null, Dictionary<string, IGlobalData> globalData = null)
        {
            // Counts the templ:: tokens seen so far, and so is the index of the processor for the
            // current one.
            int funcCount = 0;
            StringBuilder builder = new StringBuilder(_template.Length);

            for (int i = 0; i < _parsed.Count; i++)
            {
                string item = _parsed[i];

                if(item.StartsWith("${"))
                {
                    string generatedStr;
                    if(item.StartsWith("${templ::"))
                    {
                        // A token whose name matched no registered processor during Parse leaves
                        // the processor list short, and this stops generation before reading past
                        // its end.
                        if(funcCount > _parsedprocessors.Count-1)
                        {
                            throw new Exception("function "+item+" may be is not registered in FuncProcessorFactory") ;
                        }

                        generatedStr = _parsedprocessors[funcCount].Generate(fields, collections, globalData);
                        funcCount++;
                    }
                    else
                    {
                        generatedStr = ProcessField(fields, item);
                    }

                    builder.Append(generatedStr);
                }
                else
                {
                    builder.Append(item);
                }
            }
            return builder.ToString();
        }

        public static string ProcessField(Dictionary<string, string> fields, string item)
        {
            string value;
            // Strips the leading ${ and the trailing }, so ${Schema} gives Schema; a missing key
            // throws rather than producing empty text.
            string fieldName = item.Substring(2, item.Length - 3);
            if (!fields.TryGetValue(fieldName, out value))
            {
                throw new Exception("field " + item + " is not found in input data");
            }
            return value;
        }

        enum ParseState { Begin, End };
        /// <summary>
        /// Begin copies literal text until a $ directly followed by {. End scans for the closing
        /// brace, counting each nested ${ in skipSymbols so that only the brace balancing the first
        /// ${ closes the token. For example, A${x}B${templ::f(${y})} yields A, ${x}, B and
        /// ${templ::f(${y})}, and adds a processor for f created with ${y}.
        /// </summary>
        public static List<string> Parse(string template, List<IFuncProcessor> parsedProcessors)
        {
            List<string> listParsed = new List<string>();

            int curPos = 0, skipSymbols = 0;
            int i;
            ParseState state = ParseState.Begin;
            for (i = 0; i < template.Length; i++)
            {
                ParseState curState = state;
                switch (curState)
                {
                    case ParseState.Begin:
                        // A $ in the last position, a $ not followed by {, or a lone } stays
                        // literal text.
                        if ((template[i] == '$') &&
                            (i < template.Length - 1) &&
                            (template[i + 1] == '{'))
                        {
                            string parsed = template.Substring(curPos, i - curPos);
                            if (parsed != "")
                            {
                                listParsed.Add(parsed);
                            }
                            state = ParseState.End;
                            curPos = i;
                        }
                        break;
                    case ParseState.End:
                        if ((template[i] == '$') &&
                            (i < template.Length - 1) &&
                            (template[i + 1] == '{'))
                        {
                            skipSymbols++;
                        }
                        else if (template[i] == '}')
                        {
                            if (skipSymbols > 0)
                            {
                                skipSymbols--;
                            }
                            else
                            {
                                string parsed = template.Substring(curPos, i + 1 - curPos);

                                listParsed.Add(parsed);

                                if (parsed.StartsWith("${templ::"))
                                {
                                    int indexFirstParen = parsed.IndexOf('(');
                                    // The name lies between the 9 characters of ${templ:: and the
                                    // first (, as with f in ${templ::f(${y})}.
                                    string funcName = parsed.Substring(9, indexFirstParen - 9);


                                    int indexOfLeftParen = indexFirstParen + 1, indexOfRightParen = indexOfLeftParen;

                                    // Counts unmatched ( after the first one, so the loop stops at
                                    // the ) matching the first. Every paren in the arguments
                                    // counts, including those inside nested text, so they must
                                    // balance.
                                    int adding = 0;
                                    for (; indexOfRightParen < parsed.Length; indexOfRightParen++)
                                    {
                                        char curParen = parsed[indexOfRightParen];
                                        if (curParen == '(')
                                        {
                                            adding++;
                                        }
                                        if (curParen == ')')
                                        {
                                            if (adding > 0)
                                            {
                                                adding--;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (indexOfRightParen == parsed.Length)
                                    {
                                        throw new Exception(" ) - not found in " + parsed);
                                    }

                                    // Every registered processor whose FunctionName equals the
                                    // name gets an instance built from the text between the
                                    // matched parens; a name with no match adds nothing.
                                    for (int curFunc = 0; curFunc < FuncProcessorFactory.Processors.Count; curFunc++)
                                    {
                                        if (FuncProcessorFactory.Processors[curFunc].FunctionName == funcName)
                                        {
                                            parsedProcessors.Add(FuncProcessorFactory.Processors[curFunc].Create(parsed.Substring(indexOfLeftParen, indexOfRightParen - indexFirstParen - 1)));
                                        }
                                    }
                                }


                                curPos = i + 1;
                                state = ParseState.Begin;
                            }
                        }
                        break;
                }
            }

            // After the loop i equals the template length, so any remaining text is added. An
            // unclosed ${ tail is added too, and Generate then treats it as a token because it
            // starts with ${.
            if (curPos < i)
            {
                string parsed = template.Substring(curPos, template.Length - curPos);
                listParsed.Add(parsed);
            }

            return listParsed;
        }

        /// <summary>
        /// Checks that str starts with ${ and ends with }, then returns what lies between; ${abc}
        /// gives abc.
        /// </summary>
        public static string OpenBrackets(string str)
        {
            if ((str[0] != '$') || (str[1] != '{'))
            {
                throw new Exception("string does not begin from ${ :" + str);
            }
            if (str[str.Length - 1] != '}')
            {
                throw new Exception("string does not end with } :" + str);
            }
            return str.Substring(2, str.Length - 3);
        }

    }
}
