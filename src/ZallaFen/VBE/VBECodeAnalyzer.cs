/*
 * Pulls pieces out of VBA procedure source text with regular expressions: the header's name,
 * return type and parameters, the variables declared with Dim, the comments, and the calls to
 * other procedures. The signature and the Dim list feed the two call extractors, which pass each
 * call's argument text to TryAddVBEParameterToCall. There each comma-separated argument is typed
 * from a matching parameter, then from a matching local variable, or else from its literal form.
 * Both call extractors skip calls named like the signature's own procedure. Any exception in a
 * call scan is swallowed, and the calls found until then are returned.
 */
using NetOffice.VBIDEApi.Enums;
using System;
using ZallaFen.VBE;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using NetOffice.VBIDEApi;
using System.Text.RegularExpressions;

namespace ZallaFen.VBE
{
    public static class VBECodeAnalyzer
    {
        /// <summary>
        /// Only the first header match counts. A function's return type is read by a second pattern
        /// that needs Public, Private or Friend before Function and ends its list at the first ')'.
        /// Where that pattern does not match, the type is "Unknown", and a Sub gets "None". If no
        /// header matches, name and return type keep the values a new signature object has.
        /// </summary>
        public static VBECodeProcedureSignature ExtractFunctionSignature(string vbaCode)
        {
            VBECodeProcedureSignature signature = new VBECodeProcedureSignature();

            // Funktionsnamen extrahieren
            Match functionMatch = Regex.Match(vbaCode, @"\b(?:public|private|friend)?\s*(function|sub)\s+(\w+)", RegexOptions.IgnoreCase);
            if (functionMatch.Success)
            {
                signature.FunctionName = functionMatch.Groups[2].Value;

                // Funktion mit Rückgabewert
                if (functionMatch.Groups[1].Value.Equals("function", StringComparison.OrdinalIgnoreCase))
                {
                    Match returnMatch = Regex.Match(vbaCode, @"(?:Public|Private|Friend)\s+Function\s+\w+\s*\((?:[^)]*)\)\s+As\s+(\w+)", RegexOptions.IgnoreCase);
                    if (returnMatch.Success)
                    {
                        signature.ReturnType = returnMatch.Groups[1].Value;
                    }
                    else
                    {
                        signature.ReturnType = "Unknown";
                    }
                }
                // Unterprozedur ohne Rückgabewert
                else
                {
                    signature.ReturnType = "None";
                }
            }

            // Parameter extrahieren: only from the header's list, up to its first ')' that
            // does not close an empty "()", so body lines such as "Dim a As Long, b As T" add none.
            string parameterList = Regex.Match(vbaCode, @"\b(?:function|sub|property\s+(?:get|let|set))\s+\w+\s*\(((?:\(\)|[^)])*)", RegexOptions.IgnoreCase).Groups[1].Value;
            // Each parameter is an optional Optional, ByVal or ByRef, then a name, "As" and a type
            // word, then an optional "= default" that runs lazily up to the next ')', ',' or list
            // end. Example: "Optional ByRef n As Long = 5, s As String" gives n (ByRef, Long,
            // optional, default "5") and s (ByVal, String).
            MatchCollection paramMatches = Regex.Matches(parameterList, @"\b(Optional\s+)?(ByVal|ByRef)?\s*(\w+)\s+As\s+(\w+)(?:\s*=\s*(.+?))?(?=\)|,|$)", RegexOptions.IgnoreCase);
            foreach (Match match in paramMatches)
            {
                bool isOptional = match.Groups[1].Success;
                string referenceType = match.Groups[2].Value;
                string name = match.Groups[3].Value;
                string dataType = match.Groups[4].Value;
                if (string.IsNullOrEmpty(referenceType))
                {
                    referenceType = "ByVal";
                }
                // Without a default, DefaultValue is the empty string, not null.
                string defaultValue = string.Empty;
                if (match.Groups[5].Success)
                {
                    defaultValue = match.Groups[5].Value;
                }
                VBEParameter param = new VBEParameter()
                {
                    Name = name,
                    DataType = dataType,
                    ReferenceType = referenceType,
                    IsOptional = isOptional,
                    DefaultValue = defaultValue
                };
                signature.Parameters.Add(param);
            }

            return signature;
        }

        /// <summary>
        /// The pattern is case-sensitive and takes only the name right after each "Dim", so "Dim a
        /// As Long, b As T" yields a alone. ReferenceType, IsOptional and DefaultValue keep the
        /// values a new VBEParameter has.
        /// </summary>
        public static List<VBEParameter> ExtractVariables(string vbaCode)
        {
            List<VBEParameter> localVariables = new List<VBEParameter>();
            Regex localVariableRegex = new Regex(@"\bDim\s+(?<name>\w+)\s+As\s+(?<datatype>\w+)\b");
            MatchCollection localVariableMatches = localVariableRegex.Matches(vbaCode);
            foreach (Match match in localVariableMatches)
            {
                string varName = match.Groups["name"].Value;
                string varDataType = match.Groups["datatype"].Value;
                VBEParameter param = new VBEParameter()
                {
                    Name = varName,
                    DataType = varDataType
                };
                localVariables.Add(param);
            }
            return localVariables;
        }

        /// <summary>
        /// Each entry keeps its leading "'" or "Rem", and a comment after code on the same line is
        /// found too: "x = 1 ' note" gives "' note". "Rem" is matched case-sensitively.
        /// </summary>
        public static List<string> ExtractComments(string vbaCode)
        {
            List<string> comments = new List<string>();
            // With Multiline, $ matches before each '\n', so a comment runs to its own line end.
            // Trim drops the '\r' that '.' picks up. The lookbehind wants closed string literals
            // before it on its line, so a "'" inside a string starts no comment.
            Regex commentRegex = new Regex(@"(?<=^(?:[^""\r\n]|""[^""\r\n]*"")*)(?:'|Rem\b).*$", RegexOptions.Multiline);
            MatchCollection commentMatches = commentRegex.Matches(vbaCode);
            foreach (Match match in commentMatches)
            {
                comments.Add(match.Value.Trim());
            }
            return comments;
        }

        /// <summary>
        /// Takes the name and the argument text in one pattern: an identifier, optionally after
        /// "Call ", then parentheses around text without ')'. Matches do not overlap, so "f(g(x))"
        /// yields only f, with argument text "g(x". Calls with empty parentheses are not added.
        /// </summary>
        public static List<VBECallFunction> ExtractFunctionCallsAlternativ(string vbaCode, VBECodeProcedureSignature signature, List<VBEParameter> localVariables)
        {
            List<VBECallFunction> callFunctions = new List<VBECallFunction>();
            string currentFunc = "";

            try
            {
                string patternOnlyFunction = @"(?:\bCall\s+)?([A-Za-z_][A-Za-z_0-9]*)\s*\(\s*([^)]*)\s*\)";
                MatchCollection matches = Regex.Matches(vbaCode, patternOnlyFunction);
                foreach (Match match in matches)
                {
                    currentFunc = match.Groups[1].Value;
                    string parameterList = "";
                    if (match.Groups.Count > 1)
                    { parameterList = match.Groups[2].Value; }

                    // The test is case-sensitive, and it keeps the declaration line, whose name
                    // equals the signature's, out of the result.
                    if (currentFunc != signature.FunctionName)
                    {
                        VBECallFunction callFunction = new VBECallFunction();
                        callFunction.FunctionName = currentFunc;

                        if (!string.IsNullOrEmpty(parameterList))
                        {
                            TryAddVBEParameterToCall(ref callFunction, parameterList, signature, localVariables);
                            callFunctions.Add(callFunction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return callFunctions;
        }

        /// <summary>
        /// Matches consume only the name and '(', so nested calls are each found: "Bar(Foo(a, b))"
        /// yields both Bar and Foo. Each call's argument text comes from the rest of its line and
        /// is cut by counting parentheses.
        /// </summary>
        public static List<VBECallFunction> ExtractFunctionCalls(string vbaCode, VBECodeProcedureSignature signature, List<VBEParameter> localVariables)
        {
            List<VBECallFunction> callFunctions = new List<VBECallFunction>();
            string currentFunc = "";

            // An exception ends the whole scan, and the calls found so far are returned.
            try
            {
                string patternOnlyFunction = @"\b[A-Za-z_][A-Za-z0-9_]*\s*\(";
                string[] lines = StringUtilities.SplitInLines(vbaCode);
                MatchCollection matches = Regex.Matches(vbaCode, patternOnlyFunction);
                foreach (Match match in matches)
                {
                    // The match may hold spaces or tabs before '('. TrimEnd drops spaces and '(',
                    // and Trim removes what is left.
                    currentFunc = match.Value.TrimEnd(new char[] { ' ', '(' }).Trim();
                    if (currentFunc != signature.FunctionName)
                    {
                        VBECallFunction callFunction = new VBECallFunction();
                        callFunction.FunctionName = currentFunc;
                        // GetLineNumber is 1-based, hence the -1 when indexing the split lines.
                        string currentLine = lines[GetLineNumber(vbaCode, match.Index) - 1];
                        // The rest of the line is taken after this match's name (its column is
                        // counted from the last '\n' before it), and it keeps the opening '('.
                        currentLine = currentLine.Substring(match.Index - vbaCode.LastIndexOf('\n', match.Index) - 1 + currentFunc.Length);
                        // Example: for "x = Foo(a, b)" at the start of the text, the match is at 4
                        // and LastIndexOf gives -1. The column is 4, so the remainder starts at 7
                        // as "(a, b)", with one '(' and one ')'.
                        int numberOfOpenParentheses = CountChar(currentLine, "(");
                        int numberOfClosedParentheses = CountChar(currentLine, ")");
                        string parameterList = "";
                        // If the parentheses balance, the whole remainder is used, including any
                        // trailing text. Example: "(a) Then" stays as it is. So is a remainder with
                        // more '(' than ')', as in a call continued on the next line: "(a, _".
                        if (numberOfOpenParentheses >= numberOfClosedParentheses)
                        {
                            parameterList = currentLine;
                        }
                        else
                        {
                            // More ')' than '(' means this call sits inside another, so the text
                            // is cut before the ')' that closes it. Example: for Foo in
                            // "Bar(Foo(a, b))", the remainder "(a, b))" has 1 '(' and 2 ')', so it
                            // is cut at index 5 to "(a, b".
                            parameterList = currentLine.Substring(0, GetOccurrencePosition(currentLine, ')', numberOfOpenParentheses));
                        }

                        // The argument text keeps its '(' and, in the balanced case, its ')'.
                        // Whole-word matching in TryAddVBEParameterToCall still finds a and b
                        // inside "(a" and " b)".
                        if (!string.IsNullOrEmpty(parameterList))
                        {
                            TryAddVBEParameterToCall(ref callFunction, parameterList, signature, localVariables);
                            callFunctions.Add(callFunction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

            return callFunctions;
        }

        /// <summary>
        /// Splits the argument text at every ',', commas inside strings or nested calls included,
        /// and adds one VBEParameter per piece. A piece that names a signature parameter or a local
        /// variable as a whole word, matched case-sensitively, copies that name and type. Any other
        /// piece gets Name "Unknown" and type "String" if it holds a quote, "Numeric" if
        /// DataHandler.IsNumeric accepts it, else "Unknown", with the piece text through
        /// DataHandler.CString as DefaultValue. An exception stops the loop silently and keeps the
        /// pieces already added.
        /// </summary>
        private static void TryAddVBEParameterToCall(ref VBECallFunction callFunction, string parameterList, VBECodeProcedureSignature signature, List<VBEParameter> localVariables)
        {
            try
            {
                string[] parameters = parameterList.Split(',');
                foreach (string parameter in parameters)
                {
                    VBEParameter matchingParameter = null;

                    //Parameterprüfung
                    if (signature != null && signature.Parameters != null)
                    {
                        for (int i = 0; i < signature.Parameters.Count; i++)
                        {
                            // Matching is by whole word and the first hit wins, with signature
                            // parameters checked before local variables. Example: the argument
                            // "idx + i" matches a parameter named "i" if that parameter is listed
                            // before "idx".
                            if (Regex.IsMatch(parameter, @"\b" + Regex.Escape(signature.Parameters[i].Name) + @"\b"))
                            {
                                matchingParameter = signature.Parameters[i];
                                break;
                            }
                        }
                    }
                  
                    //lokale Variablen
                    if (matchingParameter == null && localVariables != null)
                    {
                        for (int i = 0; i < localVariables.Count; i++)
                        {
                            if (Regex.IsMatch(parameter, @"\b" + Regex.Escape(localVariables[i].Name) + @"\b"))
                            {
                                matchingParameter = localVariables[i];
                                break;
                            }
                        }
                    }

                    if (callFunction.Parameters == null)
                    {
                        callFunction.Parameters = new List<VBEParameter>();
                    }
                    if (matchingParameter != null)
                    {
                        VBEParameter callFuncPara = new VBEParameter();
                        callFuncPara.Name = matchingParameter.Name;
                        callFuncPara.DataType = matchingParameter.DataType;
                        callFunction.Parameters.Add(callFuncPara);
                    }
                    else
                    {
                        //wenn nicht als Parameter oder Variablen gefunden, dann direkt als Variablen oder Textkonstante
                        VBEParameter callFuncPara = new VBEParameter();
                        callFuncPara.Name = "Unknown";
                        callFuncPara.DataType = "Unknown";
                        // The quote test runs first, so a piece such as Len("ab") counts as String
                        // although it is a call.
                        if (parameter.Contains("\""))
                        {
                            callFuncPara.DataType = "String";
                        }
                        else if (DataHandler.IsNumeric(parameter))
                        {
                            callFuncPara.DataType = "Numeric";
                        }
                        callFuncPara.DefaultValue = DataHandler.CString(parameter);
                        callFunction.Parameters.Add(callFuncPara);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private static int GetLineNumber(string text, int charIndex)
        {
            int lineCounter = 1;
            for (int i = 0; i < charIndex; i++)
            {
                if (text[i] == '\n')
                {
                    lineCounter++;
                }
            }
            return lineCounter;
        }

        /// <summary>
        /// Escaping makes "(" and ")" count as literal characters, not as regex groups.
        /// </summary>
        private static int CountChar(string sText, string sChar)
        {
            string sRegex = Regex.Escape(sChar);
            int iCount = Regex.Matches(sText, sRegex).Count;
            return iCount;
        }

        /// <summary>
        /// Returns the index of the occurrenceCount-th separator, or -1 if there are fewer. A count
        /// of zero also gives -1 because the loop never runs. Example: ')' in "(a, b))" with a
        /// count of 2 is found at 5 and then at 6, so the result is 6.
        /// </summary>
        private static int GetOccurrencePosition(string input, char separator, int occurrenceCount)
        {
            int index = -1;  // Initial auf -1 setzen, um mit IndexOf zu beginnen.

            for (int i = 0; i < occurrenceCount; i++)
            {
                index = input.IndexOf(separator, index + 1);  // Das letzte Vorkommen + 1, um nach dem letzten Vorkommen zu suchen.
                if (index == -1)
                {
                    return -1;  // Separator wurde nicht so oft gefunden.
                }
            }

            return index;
        }
    }
}
