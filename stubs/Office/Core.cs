// Stand-in for Microsoft Office: the shared Office library (Microsoft.Office.Core), only the command bars and
// enumerations that the mail merger uses. Command bars are plain objects; the stand-in Word shows the buttons of
// its "Menu Bar" (and of the pop-up menus on it) in each document window, and a click there raises Click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Control types.
    /// </summary>
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    /// <summary>
    /// Document property types.
    /// </summary>
    public enum MsoDocProperties
    {
        msoPropertyTypeString = 4
    }

    /// <summary>
    /// Line styles.
    /// </summary>
    public enum MsoLineStyle
    {
        msoLineSingle = 1
    }

    /// <summary>
    /// Office tri-state values.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2
    }

    /// <summary>
    /// Raised when a command-bar button is clicked; setting CancelDefault stops the built-in action.
    /// </summary>
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>
    /// The command bars of an application, by name.
    /// </summary>
    public class CommandBars
    {
        private List<CommandBar> bars = new List<CommandBar>();

        /// <summary>
        /// Raised when a control is added, removed or renamed, so that windows show the new buttons.
        /// </summary>
        internal event EventHandler Changed;

        internal CommandBars(params string[] names)
        {
            foreach (string name in names)
            {
                bars.Add(new CommandBar(this, name));
            }
        }

        /// <summary>
        /// The command bar of that name.
        /// </summary>
        public CommandBar this[object index]
        {
            get
            {
                return bars.Find(delegate(CommandBar bar) { return string.Equals(bar.Name, Convert.ToString(index), StringComparison.OrdinalIgnoreCase); });
            }
        }

        /// <summary>
        /// The first control, on any command bar, of that type, id and tag (Missing matches all).
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            foreach (CommandBar bar in bars)
            {
                CommandBarControl control = bar.FindControl(Type, Id, Tag, Visible, true);
                if (control != null)
                {
                    return control;
                }
            }
            return null;
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// One command bar (menu bar or toolbar).
    /// </summary>
    public class CommandBar
    {
        private CommandBarControls controls;

        internal CommandBar(CommandBars owner, string name)
        {
            Name = name;
            controls = new CommandBarControls(owner);
        }

        /// <summary>
        /// Name of the bar.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Its controls.
        /// </summary>
        public CommandBarControls Controls
        {
            get { return controls; }
        }

        /// <summary>
        /// The first control of that type, id and tag (Missing or null matches all), searching pop-ups when Recursive.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            bool recursive = Recursive is bool && (bool)Recursive;
            return controls.Find(Type, Id, Tag, recursive);
        }
    }

    /// <summary>
    /// The controls of a command bar or pop-up menu.
    /// </summary>
    public class CommandBarControls
    {
        private List<CommandBarControl> list = new List<CommandBarControl>();
        private CommandBars owner;

        internal CommandBarControls(CommandBars bars)
        {
            owner = bars;
        }

        /// <summary>
        /// Number of controls.
        /// </summary>
        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// The control at a 1-based position.
        /// </summary>
        public CommandBarControl this[object index]
        {
            get { return list[Convert.ToInt32(index) - 1]; }
        }

        /// <summary>
        /// Adds a button or pop-up menu (msoControlButton when Type is Missing) at the end.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control;
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup(owner);
            }
            else
            {
                control = new CommandBarButton();
            }
            control.Init(this, Id is int ? (int)Id : 1);
            list.Add(control);
            Changed();
            return control;
        }

        internal void Remove(CommandBarControl control)
        {
            list.Remove(control);
            Changed();
        }

        internal void Changed()
        {
            owner.OnChanged();
        }

        internal IEnumerable<CommandBarControl> Items
        {
            get { return list; }
        }

        internal CommandBarControl Find(object type, object id, object tag, bool recursive)
        {
            foreach (CommandBarControl control in list)
            {
                if (Matches(type, control is CommandBarPopup ? MsoControlType.msoControlPopup : MsoControlType.msoControlButton)
                    && Matches(id, control.Id) && Matches(tag, control.Tag))
                {
                    return control;
                }
                CommandBarPopup popup = control as CommandBarPopup;
                if (recursive && popup != null)
                {
                    CommandBarControl found = popup.Controls.Find(type, id, tag, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static bool Matches(object wanted, object value)
        {
            return wanted == null || wanted is Missing || Equals(wanted, value);
        }
    }

    /// <summary>
    /// A control of a command bar.
    /// </summary>
    public class CommandBarControl
    {
        private string caption;
        private CommandBarControls parent;

        internal void Init(CommandBarControls owner, int id)
        {
            parent = owner;
            Id = id;
        }

        /// <summary>
        /// Built-in control id (1 for added controls).
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Text shown.
        /// </summary>
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
                parent.Changed();
            }
        }

        /// <summary>
        /// Free text used to find the control again.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Removes the control from its bar.
        /// </summary>
        public void Delete(object Temporary)
        {
            parent.Remove(this);
        }
    }

    /// <summary>
    /// A button; the stand-in raises Click when its button in a document window is pressed.
    /// </summary>
    public class CommandBarButton : CommandBarControl
    {
        /// <summary>
        /// Raised on a click.
        /// </summary>
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>
        /// Clicks the button: raises Click and tells whether a handler cancelled the built-in action.
        /// </summary>
        internal bool Execute()
        {
            bool cancelDefault = false;
            if (Click != null)
            {
                Click(this, ref cancelDefault);
            }
            return cancelDefault;
        }
    }

    /// <summary>
    /// A pop-up menu holding further controls.
    /// </summary>
    public class CommandBarPopup : CommandBarControl
    {
        private CommandBarControls controls;

        internal CommandBarPopup(CommandBars owner)
        {
            controls = new CommandBarControls(owner);
        }

        /// <summary>
        /// The menu's controls.
        /// </summary>
        public CommandBarControls Controls
        {
            get { return controls; }
        }
    }

    /// <summary>
    /// The custom properties of a document (kept while it is open).
    /// </summary>
    public class DocumentProperties : IEnumerable
    {
        private List<DocumentProperty> list = new List<DocumentProperty>();

        /// <summary>
        /// Enumerates the properties.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Adds a property.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value)
        {
            DocumentProperty property = new DocumentProperty();
            property.Name = Name;
            property.Value = Value;
            list.Add(property);
            return property;
        }
    }

    /// <summary>
    /// One custom property.
    /// </summary>
    public class DocumentProperty
    {
        /// <summary>
        /// Its name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Its value.
        /// </summary>
        public object Value { get; set; }
    }
}
