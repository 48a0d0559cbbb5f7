/*
 * Event data carrying the name of the module an event reports on.
 */
using System;

namespace VBEditor.Events
{
    public class VBEModuleStatusEventArgs : EventArgs
    {
        public VBEModuleStatusEventArgs(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
