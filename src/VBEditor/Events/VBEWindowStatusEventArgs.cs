/*
 * Event data carrying whether the window an event reports on is active.
 */
using System;

namespace VBEditor.Events
{
    public class VBEWindowStatusEventArgs : EventArgs
    {
        public VBEWindowStatusEventArgs(bool isActive)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; private set; }
    }
}
