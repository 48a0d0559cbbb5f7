/*
 * Loads the code modules of the active VBA project behind an Outlook application and keeps them in
 * two shared views. One is a dictionary from component name to VBECodeModule; the other is a
 * DataTable with one row per procedure holding module name, procedure name and whether it is
 * public. ReloadEnvironment rebuilds both on a background thread, while ReloadSingleModule
 * replaces one module and its rows. Each sets IsLoaded false, then true again just before raising
 * its finish event on the worker thread. GetModuleByName answers only while loaded, and progress
 * and errors go to an optional StreamWriter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

using ZallaFen;
using NetOffice.OutlookApi;
using NetOffice.VBIDEApi;
using NetOffice.VBIDEApi.Enums;


namespace ZallaFen.VBE
{
    public class VBEEnvironment
    {
        private NetOffice.OutlookApi.Application _outlookApplication;
        private NetOffice.VBIDEApi.VBE _clsVBE;
        private Dictionary<string, VBECodeModule> _dicModules;
        private DataTable _dtModules;
        private bool _isLoaded = false;

        /// <summary>
        /// Name handed to the single-module worker; cleared once that worker finishes.
        /// </summary>
        private string _msReloadableModuleName = "";
        private string _sLastLoadedModule = "";
        /// <summary>
        /// Last single-module worker, kept so ReloadEnvironment can wait for it.
        /// </summary>
        private Thread _singleModuleThread;

        public event EventHandler<EventArgs> ReloadEnvironmentTask_Finished;
        public event EventHandler<EventArgs> ReloadSingleModuleTask_Finished;

        private StreamWriter _logFileHandler;

        public VBEEnvironment(NetOffice.OutlookApi.Application application)
        {
            _outlookApplication = application;

            _clsVBE = NetOfficeHelpers.GetVBE(_outlookApplication);
        }

        public bool IsLoaded { get { return _isLoaded; } }

        public StreamWriter LogFileHandler { get { return _logFileHandler; } set { _logFileHandler = value; } }
        public Dictionary<string, VBECodeModule> Modules { get { return _dicModules; } }
        public DataTable MappingTable { get { return _dtModules; } }

        public string LastLoadedModule { get { return _sLastLoadedModule; } }

        /// <summary>
        /// Waits for a single-module reload that still runs (unless called from its finish
        /// event), then clears the state before the thread starts, so IsLoaded, Modules and
        /// MappingTable show unloaded until the finish event fires.
        /// </summary>
        public void ReloadEnvironment()
        {
            // The single-module finish event runs on that worker thread, and a thread joining
            // itself would never return.
            if (_singleModuleThread != Thread.CurrentThread)
            {
                _singleModuleThread?.Join();
            }
            _isLoaded = false;
            _dicModules = null;
            _dtModules = null;

            // Each call starts its own thread.
            Thread t = new Thread(FillMethodBackground);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Fills a fresh DataTable from the dictionary; with no dictionary the loop throws, the
        /// error is logged and the table stays empty.
        /// </summary>
        public void RebuildProcTable()
        {
            LogEvent("Rebuild ProcTable...", false);
            _dtModules = GetDefaultTable();

            try
            {
                List<VBECodeProcedure> lstProc;
                foreach (KeyValuePair<string, VBECodeModule>  v in _dicModules)
                {
                    lstProc = v.Value.Procedures;
                    for (int i = 0; i < lstProc.Count; i++)
                    {
                        _dtModules.Rows.Add(new object[] { v.Value.ModuleName, lstProc[i].ProcName, lstProc[i].Accessibility == MemberAccessibility.ma_Public });
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error in RebuildProcTable (" + ExHandlerFunctions.ExMessage(ex, true) + ")", false);
            }

            LogEvent("Rebuild ProcTable - End...", false);
        }

        private void RebuildSingleModuleProcTable(string sModuleName)
        {
            if (_dtModules != null)
            {
                LogEvent("Rebuild Single Module ProcTable...", false);
                try
                {
                    // Quotes are doubled for the DataTable filter syntax, e.g. Mod'A becomes
                    // 'Mod''A'; a null name is matched as an empty one.
                    DataRow[] rows = _dtModules.Select("ModuleName = '" + (sModuleName ?? "").Replace("'", "''") + "'");
                    foreach (DataRow row in rows)
                    {
                        // Select returns an array, so the loop is unaffected by the deletions;
                        // rows never accepted are in the Added state and Delete removes them
                        // outright.
                        row.Delete();
                    }
                    VBECodeModule clsCodeMod = null;
                    List<VBECodeProcedure> lstProc;

                    // A null name throws here and is logged, so no rows are added.
                    if (_dicModules.TryGetValue(sModuleName, out clsCodeMod))
                    {
                        lstProc = clsCodeMod.Procedures;
                        for (int i2 = 0; i2 < lstProc.Count; i2++)
                        {
                            _dtModules.Rows.Add(new object[] { clsCodeMod.ModuleName, lstProc[i2].ProcName, lstProc[i2].Accessibility == MemberAccessibility.ma_Public });
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEvent("Error in RebuildSingleModuleProcTable (" + ExHandlerFunctions.ExMessage(ex, true) + ")", false);
                }
                LogEvent("Rebuild Single Module ProcTable - End...", false);
            }
        }

        /// <summary>
        /// Does nothing while no writer is set; every call in this class passes false, so no
        /// separator lines are written.
        /// </summary>
        private void LogEvent(string sEventMessage, bool bAddEndLine = true)
        {
            if (_logFileHandler != null) 
            {
                // The timestamp is DateTime.Now in the current culture's format.
                _logFileHandler.WriteLine(sEventMessage + " (" + DateTime.Now.ToString() + ")");
                if(bAddEndLine){ _logFileHandler.WriteLine("------------------------------------"); }
            }
        }

        /// <summary>
        /// Schema shared by the full and single-module rebuilds.
        /// </summary>
        private DataTable GetDefaultTable()
        {
            DataTable dtModules = new DataTable("VBEProcedures");
            dtModules.Columns.Add(new DataColumn("ModuleName", Type.GetType("System.String")));
            dtModules.Columns.Add(new DataColumn("ProcedureName", Type.GetType("System.String")));
            dtModules.Columns.Add(new DataColumn("IsPublic", Type.GetType("System.Boolean")));

            return dtModules;
        }

        /// <summary>
        /// Only drops references and event subscribers; worker threads already running keep going.
        /// </summary>
        public void Dispose()
        {
            _logFileHandler = null;
            _dtModules = null;
            _dicModules = null;
            _outlookApplication = null;
            UnsubscribeEvents();
        }

        public void UnsubscribeEvents()
        {
            // Detaches every subscriber.
            ReloadEnvironmentTask_Finished = null;
            ReloadSingleModuleTask_Finished = null;
        }

        /// <summary>
        /// Builds the dictionary locally and publishes it in one assignment, so Modules never shows
        /// a half-filled set.
        /// </summary>
        private void FillMethodBackground()
        {
            // MappingTable becomes an empty table here, before any module loads; RebuildProcTable
            // later replaces it.
            _dtModules = GetDefaultTable();
            Dictionary<string, VBECodeModule> dicModules = new Dictionary<string, VBECodeModule>();

            // Without a VBE the result is an empty but loaded environment, and the finish event
            // still fires.
            if (_clsVBE != null)
            {
                VBECodeModule clsCodeMod;
                foreach (VBComponent component in _clsVBE.ActiveVBProject.VBComponents)
                {
                    clsCodeMod = GetModule(component.Name);
                    // Components that fail to load were logged in GetModule and are left out.
                    if (clsCodeMod != null)
                    {
                        dicModules.Add(component.Name, clsCodeMod);
                        LogEvent("module " + component.Name + " loaded",false);
                    }
                }
            }
            _dicModules = dicModules;
            RebuildProcTable();
            _isLoaded = true;
            EventArgs e = new EventArgs();
            // Raised on this background thread, so handlers that touch a UI must marshal to it
            // themselves.
            OnReloadEnvironmentTask_Finished(e);
        }

        /// <summary>
        /// Any exception while building the module is logged and turned into null.
        /// </summary>
        private VBECodeModule GetModule(string moduleName)
        {
            VBECodeModule clsCodeMod = null;
            try
            {
                clsCodeMod = new VBECodeModule(_outlookApplication, moduleName);
            }
            catch (Exception e)
            {
                LogEvent("Error in loading module: " + moduleName + " (" + ExHandlerFunctions.ExMessage(e, true) + ")", false);
            }
            return clsCodeMod;
        }

        protected virtual void OnReloadEnvironmentTask_Finished(EventArgs e)
        {
            if (ReloadEnvironmentTask_Finished != null)
            {
                ReloadEnvironmentTask_Finished(this, e);
            }
        }

        /// <summary>
        /// Ignored unless loaded, so a request made while any reload is running is dropped; the old
        /// entry is removed at once so the worker's Add cannot collide with it.
        /// </summary>
        public void ReloadSingleModule(string sModuleName)
        {
            if (_isLoaded)
            {
                _isLoaded = false;
                if(_dicModules != null && _dicModules.ContainsKey(sModuleName))
                {
                    _dicModules.Remove(sModuleName);
                }
                _msReloadableModuleName = sModuleName;
                Thread t = new Thread(FillSingleMethodBackground);
                t.IsBackground = true;
                // Stored before Start, so a ReloadEnvironment call can Join it from that moment
                // on.
                _singleModuleThread = t;
                t.Start();
            }
        }

        private void FillSingleMethodBackground()
        {
            if (!string.IsNullOrEmpty(_msReloadableModuleName))
            {
                // As in the full load, a module that fails to load is logged and left out; its old
                // rows still leave the table.
                VBECodeModule clsCodeMod = GetModule(_msReloadableModuleName);
                if (clsCodeMod != null)
                {
                    _dicModules.Add(_msReloadableModuleName, clsCodeMod);
                }
                // Runs after the dictionary update because the rows are rebuilt from the
                // dictionary.
                RebuildSingleModuleProcTable(_msReloadableModuleName);
                _isLoaded = true;
                // Set before the event so its handlers can read LastLoadedModule.
                _sLastLoadedModule = _msReloadableModuleName;
                _msReloadableModuleName = "";
                EventArgs e = new EventArgs();
                OnReloadSingleModuleTask_Finished(e);
            }
        }

        protected virtual void OnReloadSingleModuleTask_Finished(EventArgs e)
        {
            if (ReloadSingleModuleTask_Finished != null)
            {
                ReloadSingleModuleTask_Finished(this, e);
            }
        }


        /// <summary>
        /// Returns null while a reload runs and for names not in the dictionary.
        /// </summary>
        public VBECodeModule GetModuleByName(string moduleName)
        {
            VBECodeModule module = null;
            if (_isLoaded && _dicModules != null)
            {
                _dicModules.TryGetValue(moduleName, out module);
            }
            return module;
        }
    }
}
