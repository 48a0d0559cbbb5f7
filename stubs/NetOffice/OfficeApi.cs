// Stand-in for NetOffice.OfficeApi (Office command bars) and the Office ribbon interfaces
// IRibbonExtensibility / IRibbonControl: in-memory bars and buttons; Execute() raises ClickEvent.
using System;
using System.Collections.Generic;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
}

namespace NetOffice.OfficeApi
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    public delegate void CommandBarButton_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : COMObject, IEnumerable<CommandBar>
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        public CommandBars(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private List<CommandBar> Bars { get { return ((CommandBars)UnderlyingObject)._bars; } }

        /// <summary>By name or 1-based index; an unknown name throws, as in Office.</summary>
        public CommandBar this[object index]
        {
            get
            {
                lock (Bars)
                {
                    if (index is int i)
                    {
                        return Bars[i - 1];
                    }
                    CommandBar bar = Bars.Find(b => string.Equals(b.Name, index as string, StringComparison.OrdinalIgnoreCase));
                    if (bar == null)
                    {
                        throw new ArgumentException("Invalid procedure call or argument: no command bar named '" + index + "'", nameof(index));
                    }
                    return bar;
                }
            }
        }

        /// <summary>
        /// Position, MenuBar and Temporary are ignored, and a name already in use is added again as
        /// a second bar. Office rejects a duplicate name with an error.
        /// </summary>
        public CommandBar Add(object Name, object Position = null, object MenuBar = null, object Temporary = null)
        {
            CommandBar bar = new CommandBar(this, null) { Name = Name as string ?? "" };
            lock (Bars)
            {
                Bars.Add(bar);
            }
            return bar;
        }

        internal void Remove(CommandBar bar)
        {
            lock (Bars)
            {
                Bars.Remove((CommandBar)bar.UnderlyingObject);
            }
        }

        public IEnumerator<CommandBar> GetEnumerator()
        {
            lock (Bars)
            {
                return new List<CommandBar>(Bars).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBar : COMObject
    {
        private string _name;
        private bool _visible;
        private CommandBarControls _controls;

        public CommandBar(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private CommandBar S { get { return (CommandBar)UnderlyingObject; } }

        public string Name { get { return S._name; } set { S._name = value; } }
        public bool Visible { get { return S._visible; } set { S._visible = value; } }
        public CommandBarControls Controls { get { return S._controls ?? (S._controls = new CommandBarControls(S, null)); } }

        /// <summary>First control of this bar matching the type and tag given (Type.Missing/null match all).</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            // Only Type and Tag are compared, and only among this bar's own controls. Office's
            // FindControl also matches Id and Visible and, with Recursive true, searches inside
            // popups.
            foreach (CommandBarControl ctl in Controls)
            {
                if ((!(Type is MsoControlType t) || ctl.Type == t) && (!(Tag is string tag) || ctl.Tag == tag))
                {
                    return ctl;
                }
            }
            return null;
        }

        public void Delete()
        {
            (S.ParentObject as CommandBars)?.Remove(this);
        }
    }

    public class CommandBarControls : COMObject, IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _items = new List<CommandBarControl>();

        public CommandBarControls(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        internal List<CommandBarControl> Items { get { return ((CommandBarControls)UnderlyingObject)._items; } }

        /// <summary>A button control for msoControlButton (wrap it as CommandBarButton), a plain control otherwise.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Id, Parameter, Before and Temporary are ignored, so the control is always appended.
            // In Office, Id selects a built-in control and Before sets the position.
            MsoControlType type = Type is MsoControlType t ? t : MsoControlType.msoControlButton;
            CommandBarControl ctl = type == MsoControlType.msoControlButton ? new CommandBarButton(this, null) : new CommandBarControl(this, null);
            ctl.Type = type;
            lock (Items)
            {
                Items.Add(ctl);
            }
            return ctl;
        }

        public IEnumerator<CommandBarControl> GetEnumerator()
        {
            lock (Items)
            {
                return new List<CommandBarControl>(Items).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBarControl : COMObject
    {
        private string _caption = "";
        private string _tag = "";
        private MsoControlType _type;

        public CommandBarControl(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private CommandBarControl S { get { return (CommandBarControl)UnderlyingObject; } }

        public string Caption { get { return S._caption; } set { S._caption = value; } }
        public string Tag { get { return S._tag; } set { S._tag = value; } }
        public MsoControlType Type { get { return S._type; } internal set { S._type = value; } }

        public void Delete()
        {
            CommandBarControls owner = S.ParentObject as CommandBarControls;
            if (owner != null)
            {
                lock (owner.Items)
                {
                    owner.Items.Remove(S);
                }
            }
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        private string _shortcutText = "";
        private MsoButtonStyle _style;
        private CommandBarButton_ClickEventHandler _click;

        public CommandBarButton(ICOMObject parentObject, object underlyingObject) : base(parentObject, underlyingObject) { }

        private CommandBarButton S { get { return (CommandBarButton)UnderlyingObject; } }

        public string ShortcutText { get { return S._shortcutText; } set { S._shortcutText = value; } }
        public MsoButtonStyle Style { get { return S._style; } set { S._style = value; } }

        public event CommandBarButton_ClickEventHandler ClickEvent
        {
            add { lock (S) { S._click += value; } }
            remove { lock (S) { S._click -= value; } }
        }

        /// <summary>Clicks the button: raises ClickEvent as Office does.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            S._click?.Invoke(this, ref cancelDefault);
        }
    }
}
