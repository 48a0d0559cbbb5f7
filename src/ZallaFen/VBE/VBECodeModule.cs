/*
 * Wraps one code module of the active VBA project in Outlook's editor, reached through NetOffice,
 * and exposes its name, code text, parsed procedures and saved state. The constructor looks the
 * module up by name, reads its text, lists its procedures from that text and reads the saved
 * state, in that order, because each step uses what the one before stored. FillProcedures(module)
 * rebinds the object to another module and runs the same steps. _isValid gates the fill steps and
 * the lookups, and failures are swallowed. A failed lookup in the constructor leaves the object
 * invalid with Procedures null.
 */
using NetOffice.VBIDEApi.Enums;
using System;
using ZallaFen.VBE;
using NetOffice.VBIDEApi;
using NetOffice.OutlookApi;
using NetOffice.VBIDEApi.Events;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using VBIDE = NetOffice.VBIDEApi;
using Outlook = NetOffice.OutlookApi;

namespace ZallaFen.VBE
{
    /// <summary>
    /// ViewModel-Klasse zur Ansicht des Codes eines VBA-Modules
    /// </summary>
    public class VBECodeModule
    {
        #region Private Properties

        private string _sModuleName = "";
        /// <summary>
        /// Cached module text. Empty means not yet read, and FillCode uses that as its trigger.
        /// </summary>
        private string _sModuleCode = "";
        private Outlook.Application _application;
        private VBIDE.VBE _clsVBE;
        private VBIDE.CodeModule _codeModule;
        /// <summary>
        /// Set true once a code module has been obtained or assigned. The fill steps and both
        /// lookups check it first.
        /// </summary>
        private bool _isValid;
        private bool _isSaved;
        private List<VBECodeProcedure> _lstProcedures;

        #endregion


        #region Constructor

        public VBECodeModule(Outlook.Application Application, string ModuleName)
        {
            _sModuleName = ModuleName;
            _application = Application;

            SetCodeModule();
            FillCode();
            FillProcedures();
            FillDefaultProperties();
        }

        #endregion


        #region Public Properties

        public bool IsValid
        {
            get { return _isValid; }
        }

        public string ModuleName
        {
            get { return _sModuleName; }
        }

        public bool IsSaved
        {
            get { return _isSaved; }
        }

        public VBIDE.CodeModule CodeModule
        {
            get { return _codeModule; }
        }

        public string ModuleCode
        {
            get
            {
                // The text is read once and then cached, so later edits are not seen until
                // FillProcedures(module) clears it. An empty module is read again on each access.
                FillCode();

                return _sModuleCode;
            }
        }

        /// <summary>
        /// Null if the module lookup failed in the constructor or if listing the members threw.
        /// </summary>
        [TypeConverter(typeof(ListConverter))]
        public List<VBECodeProcedure> Procedures
        {
            get { return _lstProcedures; }
        }

        #endregion


        #region Private Methods

        private void SetApplicationObject()
        {
            try
            {
                //Find Application object from Project Codemodule
                VBIDE.VBComponent clsComp = _codeModule.Parent;
                // The component's parents lead up through the project and the editor to the Outlook
                // application, which the later saved-state lookup needs.
                NetOffice.ICOMObject clsParent = clsComp.ParentObject;
                // If the chain ends without an Application, ParentObject is read on null and
                // throws. The catch below takes that, and _application stays null.
                while (!(clsParent is Outlook.Application))
                {
                    clsParent = clsParent.ParentObject;
                }
                _application = (Outlook.Application)clsParent;

                _isValid = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void SetCodeModule()
        {
            try
            {
                _clsVBE = NetOfficeHelpers.GetVBE(_application);

                if (_clsVBE != null)
                {
                    // The component is looked up by name in the active project only. A failed
                    // lookup is swallowed and leaves _isValid false.
                    _codeModule = _clsVBE.ActiveVBProject.VBComponents[_sModuleName].CodeModule;
                    _isValid = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void FillCode()
        {
            int iLinesCount;

            if (string.IsNullOrEmpty(_sModuleCode) && _isValid)
            {
                iLinesCount = _codeModule.CountOfLines;
                _sModuleCode = _codeModule.Lines(1, iLinesCount);
            }
        }

        /// <summary>
        /// Public entry point for FillProcedures(module), doing the same rebinding.
        /// </summary>
        public void SetCodeModule(NetOffice.VBIDEApi.CodeModule module)
        {
            this.FillProcedures(module);
        }

        private void FillProcedures()
        {
            try
            {
                if (_isValid)
                {
                    // Works on the cached text, so FillCode must have filled _sModuleCode before
                    // this call.
                    _lstProcedures = NetOfficeHelpers.GetCode_ListAllMembers(_codeModule, _sModuleCode);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This path replaces the module, its name and its code, and makes the object valid. The
        /// application is resolved from the module only when none was given.
        /// </summary>
        public void FillProcedures(VBIDE.CodeModule module)
        {
            try
            {
                _codeModule = module;
                _sModuleName = _codeModule.Name;
                // Cleared so that FillCode reads the new module's text instead of keeping the old
                // one.
                _sModuleCode = "";
                _isValid = true;
                if (_application == null)
                {
                    SetApplicationObject();
                }
                FillCode();
                FillProcedures();
                FillDefaultProperties();
            }
            catch (Exception ex)
            {
            }
        }

        private void FillDefaultProperties()
        {
            try
            {
                if (_isValid)
                {
                    // Uses the application together with the module name, so it has to run after
                    // the application is known.
                    _isSaved = NetOfficeHelpers.GetObjectSavedState(_application, _sModuleName);
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Names are compared with case-sensitive ordinal equality, and the result is false when
        /// the object is invalid or has no list.
        /// </summary>
        public bool ProcedureExists(string sProcName)
        {
            bool bProcedureExists = false;

            try
            {
                if (_isValid && _lstProcedures != null)
                {
                    for (int i = 0; i < _lstProcedures.Count; i++)
                    {
                        if (_lstProcedures[i].ProcName == sProcName)
                        {
                            bProcedureExists = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return bProcedureExists;
        }

        /// <summary>
        /// Same first-match scan as ProcedureExists, but it returns the procedure itself, or null.
        /// </summary>
        public VBECodeProcedure GetProcedure(string sProcName)
        {
            VBECodeProcedure clsProcedure = null;

            try
            {
                if (_isValid && _lstProcedures != null)
                {
                    for (int i = 0; i < _lstProcedures.Count; i++)
                    {
                        if (_lstProcedures[i].ProcName == sProcName)
                        {
                            clsProcedure = _lstProcedures[i];
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            return clsProcedure;
        }

        #endregion
    }
}
