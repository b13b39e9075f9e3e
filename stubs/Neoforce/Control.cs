// A small replacement for the Neoforce Controls GUI library, written for this port.
// This file holds the event types, Component and the Control base class.

using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    public class EventArgs : System.EventArgs { }

    public class MouseEventArgs : EventArgs { }

    public class WindowClosedEventArgs : EventArgs { }

    public delegate void EventHandler(object sender, EventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void WindowClosedEventHandler(object sender, WindowClosedEventArgs e);

    /// <summary>Anything that belongs to a Manager.</summary>
    public class Component
    {
        public Component(Manager manager) { Manager = manager; }

        public Manager Manager { get; set; }

        /// <summary>Called by the game once a control is set up.</summary>
        public virtual void Init() { }
    }

    /// <summary>
    /// A rectangle on screen. Left and Top are relative to the parent's client area (or to
    /// the screen for a control added straight to the Manager). Children are drawn after and
    /// over their parent, in the order they were added, clipped to the parent's client area.
    /// </summary>
    public class Control : Component
    {
        internal int width = 100, height = 20;
        internal bool widthSet, heightSet;
        internal readonly List<Control> children = new List<Control>();
        private string text = "";
        private Control parent;
        private ToolTip toolTip;

        public Control(Manager manager) : base(manager)
        {
            Visible = Enabled = CanFocus = true;
            BackColor = Theme.Panel;
            TextColor = Theme.Text;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get { return width; } set { width = System.Math.Max(0, value); widthSet = true; } }
        public int Height { get { return height; } set { height = System.Math.Max(0, value); heightSet = true; } }
        public virtual string Text { get { return text; } set { text = value ?? ""; } }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }

        /// <summary>A passive control takes no mouse input; clicks go to what lies below it.</summary>
        public bool Passive { get; set; }
        public bool CanFocus { get; set; }
        public Color BackColor { get; set; }
        public Color TextColor { get; set; }

        public bool Focused
        {
            get { return Manager != null && Manager.FocusedControl == this; }
            set
            {
                if (Manager == null) return;
                if (value) Manager.SetFocus(this);
                else if (Manager.FocusedControl == this) Manager.SetFocus(null);
            }
        }

        /// <summary>Setting the parent moves the control into the parent's children.</summary>
        public Control Parent
        {
            get { return parent; }
            set
            {
                if (value == parent) return;
                if (parent != null) parent.children.Remove(this);
                else if (Manager != null) Manager.Detach(this);
                parent = value;
                if (parent != null && !parent.children.Contains(this)) parent.children.Add(this);
            }
        }

        /// <summary>Never null: an empty tool tip is made on first use.</summary>
        public ToolTip ToolTip
        {
            get { if (toolTip == null) toolTip = new ToolTip(Manager); return toolTip; }
            set { toolTip = value; }
        }

        public event EventHandler Click;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MousePress;
        public event EventHandler FocusGained;
        public event EventHandler FocusLost;

        public virtual void Add(Control control)
        {
            if (control != null && control != this) control.Parent = this;
        }

        // ---- internal plumbing used by the Manager ----

        internal ToolTip ToolTipIfAny { get { return toolTip; } }
        internal int AbsLeft { get { return parent == null ? Left : parent.AbsLeft + parent.ClientOffset.X + Left; } }
        internal int AbsTop { get { return parent == null ? Top : parent.AbsTop + parent.ClientOffset.Y + Top; } }
        internal Rectangle AbsRect { get { return new Rectangle(AbsLeft, AbsTop, width, height); } }

        /// <summary>Where the children's (0, 0) lies, relative to this control's corner.</summary>
        internal virtual Point ClientOffset { get { return Point.Zero; } }

        /// <summary>The screen area the children are clipped to.</summary>
        internal virtual Rectangle ChildClip(Rectangle abs) { return abs; }

        /// <summary>Called every frame before input and drawing, for controls that size themselves.</summary>
        internal virtual void Layout() { }

        internal virtual void DrawSelf(Manager m, Rectangle abs) { m.FillRect(abs, BackColor); }

        internal virtual void OnPress(Point local) { }
        internal virtual void OnHeld(Point mouse) { }
        internal virtual void OnRelease() { }
        internal virtual void OnClick(Point local) { }
        internal virtual bool OnWheel(int delta) { return false; }

        internal void RaiseClick() { if (Click != null) Click(this, new EventArgs()); }
        internal void RaiseMouseDown(MouseEventArgs e) { if (MouseDown != null) MouseDown(this, e); }
        internal void RaiseMousePress(MouseEventArgs e) { if (MousePress != null) MousePress(this, e); }
        internal void RaiseFocusGained() { if (FocusGained != null) FocusGained(this, new EventArgs()); }
        internal void RaiseFocusLost() { if (FocusLost != null) FocusLost(this, new EventArgs()); }

        internal bool IsWithin(Control ancestor)
        {
            for (Control c = this; c != null; c = c.parent)
                if (c == ancestor) return true;
            return false;
        }

        internal Control Root { get { Control c = this; while (c.parent != null) c = c.parent; return c; } }

        /// <summary>Visible and enabled up the whole chain and attached to its manager.</summary>
        internal bool IsLive
        {
            get
            {
                for (Control c = this; c != null; c = c.parent)
                    if (!c.Visible || !c.Enabled) return false;
                return Manager != null && Manager.Contains(Root);
            }
        }
    }

    /// <summary>The colours everything is drawn with.</summary>
    internal static class Theme
    {
        public static readonly Color Panel = new Color(42, 44, 54), Sidebar = new Color(30, 32, 40, 235);
        public static readonly Color Border = new Color(110, 115, 135), Field = new Color(20, 21, 26);
        public static readonly Color Caption = new Color(58, 62, 80), CaptionFocused = new Color(70, 92, 150);
        public static readonly Color Button = new Color(72, 76, 96), ButtonHover = new Color(95, 102, 135);
        public static readonly Color ButtonDown = new Color(52, 55, 70), Highlight = new Color(70, 92, 150);
        public static readonly Color Text = new Color(230, 230, 235), TextDisabled = new Color(130, 130, 140);
        public static readonly Color ToolTipBack = new Color(250, 245, 200), ToolTipText = new Color(20, 20, 20);
    }
}
