/*
 * Models one procedure of a VBA code module. It finds the procedure through the NetOffice
 * CodeModule line queries and cuts its text out of the module's lines. The constructor takes the
 * member kind and parses a signature from the given header line, then runs the lookup. ProcExists
 * loads and splits the module text and finds the start index, the module supplies the body line
 * and line count, and GetProcCode gathers the lines and sets the end index. VBECodeAnalyzer then
 * parses local variables and called functions from that text. Failures during lookup are caught
 * and dropped, leaving Exists false or the text empty, and small data classes for signatures,
 * calls, parameters and selections follow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using NetOffice;
using NetOffice.VBIDEApi;
using NetOffice.VBIDEApi.Enums;

namespace ZallaFen.VBE
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid unfold an instance into its public
    /// properties, some of which parse the procedure text on first read.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VBECodeProcedure
    {
        private string _ProcName;
        private CodeModule _CodeModule;
        private bool _exists;
        private MemberAccessibility _accessibility = MemberAccessibility.ma_Unknown;
        private MemberType _memberType = MemberType.mt_Unknown;
        /// <summary>
        /// Passed to every CodeModule line query below, so it must be set before InitFromNonDefault
        /// runs.
        /// </summary>
        private vbext_ProcKind _ProcKind;
        private VBECodeProcedureSignature _signature;
        private List<VBEParameter> _localVariables;
        private List<VBECallFunction> _callFunctions;
        /// <summary>
        /// Full module text; when empty, ProcExists reads it from the code module instead.
        /// </summary>
        private string _moduleCode = "";
        /// <summary>
        /// The 0-based lines that _StartLine, _EndLine and GetProcCode index into.
        /// </summary>
        private string[] _moduleCodeLines;
        private int _StartLine;
        /// <summary>
        /// Kept as the module's 1-based header line, not reduced by one as _StartLine is.
        /// </summary>
        private int _ProcBodyStartLine;
        /// <summary>
        /// Counted from ProcStartLine, so it includes the comment lines above the header.
        /// </summary>
        private int _ProcNoOfLines;
        /// <summary>
        /// 0-based index of the last gathered line, set by GetProcCode.
        /// </summary>
        private int _EndLine;
        private string _ProcCode;

        /// <summary>
        /// startLine is the 0-based index of the header in the module lines; zero asks the code
        /// module for the header line, and the signature is parsed from signatureLine before any
        /// procedure code is read.
        /// </summary>
        public VBECodeProcedure(string ProcName, CodeModule codeModule, string ModuleCode, MemberAccessibility memberAccessibility, 
                                MemberType memberType, string signatureLine, int startLine)
        {
            _ProcName = ProcName;
            _CodeModule = codeModule;
            _accessibility = memberAccessibility;
            _memberType = memberType;
            _moduleCode = ModuleCode;
            _StartLine = startLine;
            // Parsed from the header line alone; InitSignatur reparses the whole procedure text
            // only when this yields null.
            _signature = VBECodeAnalyzer.ExtractFunctionSignature(signatureLine);
            // The line queries find a property only by its kind (Get, Let or Set).
            _ProcKind = memberType == MemberType.mt_PropertyGetter ? vbext_ProcKind.vbext_pk_Get
                      : memberType == MemberType.mt_PropertyLetter ? vbext_ProcKind.vbext_pk_Let
                      : memberType == MemberType.mt_PropertySetter ? vbext_ProcKind.vbext_pk_Set : vbext_ProcKind.vbext_pk_Proc;
            // When the procedure is found, its text, signature, locals and calls are all filled
            // before the constructor returns.
            InitFromNonDefault();
        }

        public string ProcName { get { return _ProcName; } }
        public CodeModule CodeModule { get { return _CodeModule; } }
        public bool Exists { get { return _exists; } }
        public MemberAccessibility Accessibility { get { return _accessibility; } }
        public MemberType MemberType { get { return _memberType; } }
        /// <summary>
        /// An empty result is not cached, so each read of a missing or empty procedure calls
        /// GetProcCode again, which for a found procedure also recomputes _EndLine.
        /// </summary>
        public string ProcCode { get { if (string.IsNullOrEmpty(_ProcCode)) { _ProcCode = GetProcCode(); } return _ProcCode; } }
        public int StartLine { get { return _StartLine; } internal set { _StartLine = value; } }
        public int EndLine { get { return _EndLine; } internal set { _EndLine = value; } }
        public int ProcBodyStartLine { get { return _ProcBodyStartLine; } internal set { _ProcBodyStartLine = value; } }
        /// <summary>
        /// Null only when the header line parsed to null and no lookup filled it; the whole
        /// procedure text is then parsed instead.
        /// </summary>
        public VBECodeProcedureSignature Signature { get { if (_signature == null) { InitSignatur(); } return _signature; } }
        [TypeConverter(typeof(ListConverter))]
        public List<VBEParameter> LocalVariables { get { if (_localVariables == null) { InitLocalVariables(); } return _localVariables; } }
        /// <summary>
        /// Parsing calls needs the signature and locals, so reading this first fills those two as
        /// well.
        /// </summary>
        [TypeConverter(typeof(ListConverter))]
        public List<VBECallFunction> CallFunctions { get { if (_callFunctions == null) { InitCallFunctions(); } return _callFunctions; } }

        /// <summary>
        /// Fuller lookup that re-derives accessibility and member type from the module's line text
        /// via NetOfficeHelpers, replacing the caller's values, before choosing the procedure kind.
        /// </summary>
        private void Init()
        {
            try
            {
                ProcExists();
                if (_exists)
                {
                    string lineText = _moduleCodeLines[_StartLine + 1];
                    _accessibility = NetOfficeHelpers.GetCode_Accessibility(lineText);
                    _memberType = NetOfficeHelpers.GetCode_MemberType(lineText);
                    if ((_memberType == MemberType.mt_Function) || (_memberType == MemberType.mt_Sub))
                    {
                        _ProcKind = vbext_ProcKind.vbext_pk_Proc;
                    }
                    else if ((_memberType == MemberType.mt_Default) || (_memberType == MemberType.mt_PropertyGetter))
                    {
                        _ProcKind = vbext_ProcKind.vbext_pk_Get;
                    }
                    else if (_memberType == MemberType.mt_PropertyLetter)
                    {
                        _ProcKind = vbext_ProcKind.vbext_pk_Let;
                    }
                    else if (_memberType == MemberType.mt_PropertySetter)
                    {
                        _ProcKind = vbext_ProcKind.vbext_pk_Set;
                    }
                    // Still zero only for a header on the module's first line, where the start line
                    // is the header line; less one gives its 0-based index.
                    if (_StartLine == 0)
                    {
                        _StartLine = _CodeModule.ProcStartLine(_ProcName, _ProcKind) - 1;
                    }
                    _ProcBodyStartLine =  _CodeModule.ProcBodyLine(_ProcName,_ProcKind);
                    _ProcNoOfLines =  _CodeModule.ProcCountLines(_ProcName, _ProcKind);
                    _ProcCode = GetProcCode();
                    InitSignatur();
                    InitLocalVariables();
                    InitCallFunctions();
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Lookup the constructor uses: it keeps the caller's accessibility and member type and
        /// only asks the code module for positions.
        /// </summary>
        private void InitFromNonDefault()
        {
            // A failure after ProcExists leaves the fields set so far, so a found procedure can
            // end up with empty text.
            try
            {
                ProcExists();
                if (_exists)
                {
                    if (_StartLine == 0)
                    {
                        _StartLine = _CodeModule.ProcStartLine(_ProcName, _ProcKind) - 1;
                    }
                    _ProcBodyStartLine = _CodeModule.ProcBodyLine(_ProcName, _ProcKind);
                    // GetProcCode uses this count, so it has to be read before the text is
                    // gathered.
                    _ProcNoOfLines = _CodeModule.ProcCountLines(_ProcName, _ProcKind);
                    // Signature, locals and calls all parse this text, so it is read before them.
                    _ProcCode = GetProcCode();
                    InitSignatur();
                    InitLocalVariables();
                    InitCallFunctions();
                }
            }
            catch (Exception e) { }
        }

        private void InitSignatur()
        {
            if (_signature == null)
            {
                // Parses the whole procedure text, so it yields something only once ProcCode has
                // found the header.
                _signature = VBECodeAnalyzer.ExtractFunctionSignature(ProcCode);
            }
        }

        private void InitLocalVariables()
        {
            if (_localVariables == null)
            {
                _localVariables = VBECodeAnalyzer.ExtractVariables(ProcCode);
            }
        }

        private void InitCallFunctions()
        {
            if (_callFunctions == null)
            {
                // Signature and LocalVariables go through their properties, so each is built first
                // if still null.
                _callFunctions = VBECodeAnalyzer.ExtractFunctionCalls(ProcCode, Signature, LocalVariables);
            }
        }

        /// <summary>
        /// Loads the full module text only when none was given, then marks the procedure as
        /// existing when it has a start line (index 0 included).
        /// </summary>
        private void ProcExists()
        {
            try
            {
                if (string.IsNullOrEmpty(_moduleCode))
                {
                    _moduleCode = _CodeModule.Lines(1, _CodeModule.CountOfLines);
                }
                // Split on every call, so the lines always match the current _moduleCode.
                _moduleCodeLines = StringUtilities.SplitInLines(_moduleCode);
                if (_StartLine == 0)
                {
                    // The module gives the 1-based header line; less one is its index in the lines.
                    // A name the module does not know throws, and the procedure counts as not found.
                    _StartLine = _CodeModule.ProcBodyLine(_ProcName, _ProcKind) - 1;
                }
                // A positive start line from the caller is accepted without asking the module, and
                // a negative one leaves Exists false.
                if (_StartLine >= 0)
                {
                    _exists = true;
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Collects the lines from _StartLine, each followed by CRLF, and stops at the first line
        /// equal to the matching End statement or at the counted end, whichever comes first; a
        /// procedure not found gives an empty string.
        /// </summary>
        public string GetProcCode()
        {
            string procStr = "";
            // A failure midway returns the lines gathered up to that point.
            try
            {
                if (_exists)
                {
                    string ending = "";
                    // mt_Default and other kinds get no ending, so their text runs to the counted
                    // end.
                    switch (_memberType)
                    {
                        case MemberType.mt_PropertyGetter:
                        case MemberType.mt_PropertyLetter:
                        case MemberType.mt_PropertySetter:
                            ending = "End Property";
                            break;
                        case MemberType.mt_Function:
                            ending = "End Function";
                            break;
                        case MemberType.mt_Sub:
                            ending = "End Sub";
                            break;
                    }
                    // The line count runs from the module's 1-based start line (the comment lines
                    // above the header included) through the End line, whose 0-based index is
                    // therefore start + count - 2. Example: start 10, header at 12, 8 lines gives
                    // the indexes 11 (_StartLine) through 16.
                    _EndLine = _CodeModule.ProcStartLine(_ProcName, _ProcKind) + _ProcNoOfLines - 2;
                    for (int i = _StartLine; i <= _EndLine; i++)
                    {
                        // Past the last line the text gathered so far is kept, and _EndLine is its
                        // last line.
                        if (i >= _moduleCodeLines.Length)
                        {
                            _EndLine = i - 1;
                            break;
                        }

                        procStr += _moduleCodeLines[i] + "\r\n";
                        // The match is exact, so an End line with indentation, trailing spaces or
                        // a trailing comment does not stop the loop.
                        if ((!string.IsNullOrEmpty(ending)) && (_moduleCodeLines[i] == ending))
                        {
                            _EndLine = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception e) { }

            return procStr;
        }

        /// <summary>
        /// Jump target at the header: Line holds the 0-based index _StartLine, not a 1-based module
        /// line; null when the procedure was not found.
        /// </summary>
        public VBECodePosition GetCodePosition()
        {
            VBECodePosition pos = null;
            if (_exists)
            {
                pos = new VBECodePosition();
                pos.Modulename = _CodeModule.Name;
                pos.Line = _StartLine;
                pos.Column = 1;
            }
            return pos;
        }

        /// <summary>
        /// The whole procedure as a range of 0-based line indexes from _StartLine to _EndLine, with
        /// EndColumn set to the last line's length; null when not found.
        /// </summary>
        public VBECodeSelection GetCodeSelection()
        {
            VBECodeSelection pos = null;
            if (_exists)
            {
                pos = new VBECodeSelection();
                pos.Modulename = _CodeModule.Name;
                // Read before EndLine below, because an empty cached text makes ProcCode rerun
                // GetProcCode, which sets _EndLine.
                pos.Code = ProcCode;
                pos.StartLine = _StartLine;
                pos.StartColumn = 1;
                pos.EndLine = _EndLine;
                pos.EndColumn = _moduleCodeLines[pos.EndLine].Length;
            }
            return pos;
        }

        public override string ToString()
        {
            return ProcName;
        }

    }

    /// <summary>
    /// Parsed procedure header; the parameter list starts empty and can be replaced, even by null.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VBECodeProcedureSignature
    {
        public string FunctionName { get; set; }
        public string ReturnType { get; set; }
        private List<VBEParameter> lstParameters;

        public VBECodeProcedureSignature()
        {
            lstParameters = new List<VBEParameter>();
        }

        [TypeConverter(typeof(ListConverter))]
        public List<VBEParameter> Parameters {
            get
            {
                return lstParameters;
            }
            set
            {
                lstParameters = value;
            }
        }

        /// <summary>
        /// Example: name Foo with parameters a (String) and b (Long) gives "Foo: a (String), b
        /// (Long)"; with no parameters it gives "Foo: ".
        /// </summary>
        public override string ToString()
        {
            string temp = "";
            if (Parameters != null)
            {
                for (int p = 0; p < Parameters.Count; p++)
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += Parameters[p].Name + " (" + Parameters[p].DataType + ")";
                }
            }
            return FunctionName + ": " + temp;
        }
    }

    /// <summary>
    /// Unlike the signature, Parameters stays null until it is set.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VBECallFunction
    {
        public string FunctionName { get; set; }

        [TypeConverter(typeof(ListConverter))]
        public List<VBEParameter> Parameters { get; set; }
        /// <summary>
        /// Same format as the signature but with a space after the name, e.g. "Bar x (Long)".
        /// </summary>
        public override string ToString()
        {
            string temp = "";
            if (Parameters != null)
            {
                for (int p = 0; p < Parameters.Count; p++)
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += Parameters[p].Name + " (" + Parameters[p].DataType + ")";
                }
            }
            return FunctionName + " " + temp;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VBEParameter
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string ReferenceType { get; set; }
        public bool IsOptional { get; set; }
        public string DefaultValue { get; set; }

        /// <summary>
        /// IsOptional starts false; the string properties stay null until set.
        /// </summary>
        public VBEParameter()
        {
            this.IsOptional = false;
        }

        public override string ToString()
        {
            return Name + " (" + DataType + ")";
        }
    }

    /// <summary>
    /// Filled by GetCodeSelection: line values are 0-based indexes into the module lines,
    /// StartColumn is 1 and EndColumn is the last line's length.
    /// </summary>
    public class VBECodeSelection
    {
        public string Modulename { get; set; }
        public string Code { get; set; }
        public int StartLine { get; set; }
        public int StartColumn { get; set; }
        public int EndLine { get; set; }
        public int EndColumn { get; set; }
    }
}
