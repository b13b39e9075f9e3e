// A small replacement for the Neoforce Controls GUI library, written for this port.
// This file holds the concrete controls: windows, labels, buttons, text boxes, check boxes,
// combo boxes, spin boxes, context menus and tool tips.

using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// A window with a caption bar (drag it to move the window) and a close button. Closing it
    /// removes it from its manager and raises Closed. The wheel scrolls content taller than it.
    /// </summary>
    public class Window : Control
    {
        private bool dragging, closePressed;
        private Point dragOffset;
        private int scrollY;

        public Window(Manager manager) : base(manager)
        {
            width = 200; height = 120;
            CaptionVisible = BorderVisible = CloseButtonVisible = IconVisible = true;
        }

        public bool CaptionVisible { get; set; }
        public bool BorderVisible { get; set; }
        public bool CloseButtonVisible { get; set; }

        /// <summary>Shows a small square at the left of the caption.</summary>
        public bool IconVisible { get; set; }

        public event WindowClosedEventHandler Closed;

        /// <summary>
        /// Unless Width or Height were set, sizes the window to hold its children (up to the
        /// screen width and 3/4 of its height). Can be called again after adding children.
        /// </summary>
        public override void Init()
        {
            base.Init();
            int right = 0, bottom = 0;
            foreach (Control c in children)
            {
                int w = c.Width;
                // Labels and check boxes may show text wider than their Width.
                if ((c is Label || c is CheckBox) && Manager != null)
                    w = Math.Max(w, (int)Manager.MeasureText(c.Text).X + (c is CheckBox ? 22 : 2));
                right = Math.Max(right, c.Left + w);
                bottom = Math.Max(bottom, c.Top + c.Height);
            }
            Rectangle screen = Manager == null ? new Rectangle(0, 0, 800, 600) : Manager.ScreenBounds;
            if (!widthSet) width = Math.Min(Math.Max(200, right + 2 * BorderSize + 10), screen.Width);
            if (!heightSet) height = Math.Min(Math.Max(120, bottom + CaptionHeight + 2 * BorderSize + 10), screen.Height * 3 / 4);
        }

        public void Close()
        {
            dragging = closePressed = false;
            if (Manager != null) Manager.Remove(this);
            if (Closed != null) Closed(this, new WindowClosedEventArgs());
        }

        /// <summary>Moves the window so as much of it as fits lies on the screen.</summary>
        internal void KeepOnScreen(Rectangle screen)
        {
            Left = Math.Max(screen.X, Math.Min(Left, screen.Right - width));
            Top = Math.Max(screen.Y, Math.Min(Top, screen.Bottom - height));
        }

        internal int BorderSize { get { return BorderVisible ? 2 : 0; } }
        internal int CaptionHeight { get { return CaptionVisible ? (Manager == null ? 16 : Manager.LineHeight) + 8 : 0; } }
        internal override Point ClientOffset { get { return new Point(BorderSize, CaptionHeight + BorderSize - scrollY); } }

        internal override Rectangle ChildClip(Rectangle abs)
        {
            int b = BorderSize, cap = CaptionHeight;
            return new Rectangle(abs.X + b, abs.Y + b + cap, abs.Width - 2 * b, abs.Height - 2 * b - cap);
        }

        /// <summary>The close button, relative to the window's corner (top right even without a caption).</summary>
        private Rectangle CloseRect
        {
            get
            {
                int size = CaptionVisible ? CaptionHeight - 8 : 14;
                return new Rectangle(width - BorderSize - size - 4, BorderSize + 4, size, size);
            }
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            int b = BorderSize;
            if (CaptionVisible)
            {
                Rectangle cap = new Rectangle(abs.X + b, abs.Y + b, abs.Width - 2 * b, CaptionHeight);
                bool active = m.FocusedControl != null && m.FocusedControl.IsWithin(this);
                m.FillRect(cap, active ? Theme.CaptionFocused : Theme.Caption);
                if (IconVisible) m.FillRect(new Rectangle(cap.X + 5, cap.Y + (cap.Height - 10) / 2, 10, 10), Theme.Text);
                m.DrawTextIn(Text, cap, TextColor, false, IconVisible ? 20 : 6);
            }
            if (CloseButtonVisible)
            {
                Rectangle r = CloseRect;
                r.Offset(abs.X, abs.Y);
                m.FillRect(r, closePressed ? Theme.ButtonDown : Theme.Button);
                m.DrawBorder(r, Theme.Border);
                m.DrawTextIn("x", r, Theme.Text, true, 0);
            }
            if (b > 0)
            {
                m.DrawBorder(abs, Theme.Border);
                m.DrawBorder(new Rectangle(abs.X + 1, abs.Y + 1, abs.Width - 2, abs.Height - 2), Theme.Border);
            }
        }

        internal override void OnPress(Point local)
        {
            if (CloseButtonVisible && CloseRect.Contains(local)) closePressed = true;
            else if (CaptionVisible && Parent == null && local.Y < BorderSize + CaptionHeight)
            {
                dragging = true;
                dragOffset = local;
            }
        }

        internal override void OnHeld(Point mouse)
        {
            if (!dragging) return;
            Left = mouse.X - dragOffset.X;
            Top = mouse.Y - dragOffset.Y;
        }

        internal override void OnClick(Point local)
        {
            if (closePressed && CloseButtonVisible && CloseRect.Contains(local)) Close();
        }

        internal override void OnRelease() { dragging = closePressed = false; }

        internal override bool OnWheel(int delta)
        {
            int bottom = 0;
            foreach (Control c in children) bottom = Math.Max(bottom, c.Top + c.Height);
            int maxScroll = Math.Max(0, bottom + 5 - (height - CaptionHeight - 2 * BorderSize));
            if (maxScroll == 0 && scrollY == 0) return false;
            int step = 3 * (Manager == null ? 16 : Manager.LineHeight);
            scrollY = MathHelper.Clamp(scrollY - Math.Sign(delta) * step, 0, maxScroll);
            return true;
        }

        internal override void Layout() { if (scrollY > 0) OnWheel(0); }
    }

    /// <summary>A window with a Caption line and a word-wrapped Description below it.</summary>
    public class Dialog : Window
    {
        public Dialog(Manager manager) : base(manager)
        {
            width = 400; height = 150;
            widthSet = heightSet = true;
            Caption = new Label(manager) { Left = 8, Top = 6, TextColor = Color.White };
            Description = new Label(manager) { Left = 8, WordWrap = true };
            Add(Caption);
            Add(Description);
        }

        public Label Caption { get; private set; }
        public Label Description { get; private set; }

        internal override void Layout()
        {
            base.Layout();
            int clientWidth = width - 2 * BorderSize, clientHeight = height - 2 * BorderSize - CaptionHeight;
            int line = Manager == null ? 16 : Manager.LineHeight;
            Caption.width = Math.Max(0, clientWidth - 16 - (CaptionVisible ? 0 : 24));
            Caption.height = line + 2;
            Description.Top = Caption.Top + Caption.height + 6;
            Description.width = Math.Max(0, clientWidth - 16);
            Description.height = Math.Max(line, clientHeight - Description.Top - 4);
        }
    }

    /// <summary>A plain panel, usually along a screen edge. Its Text is not drawn.</summary>
    public class Sidebar : Control
    {
        public Sidebar(Manager manager) : base(manager)
        {
            width = 200; height = 400;
            BackColor = Theme.Sidebar;
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            m.FillRect(new Rectangle(abs.Right - 1, abs.Y, 1, abs.Height), Theme.Border);
        }
    }

    /// <summary>Text on a transparent background. Passive and unfocusable by default.</summary>
    public class Label : Control
    {
        public Label(Manager manager) : base(manager)
        {
            width = 100; height = 16;
            Passive = true;
            CanFocus = false;
            BackColor = Color.Transparent;
        }

        /// <summary>Breaks the text into lines at spaces to fit the width (used by Dialog).</summary>
        internal bool WordWrap { get; set; }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            Color color = Enabled ? TextColor : Theme.TextDisabled;
            if (!WordWrap) { m.DrawTextIn(Text, abs, color, false, 0); return; }
            int y = abs.Y;
            foreach (string paragraph in Text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && m.MeasureText(longer).X > abs.Width)
                    {
                        m.DrawText(line, new Vector2(abs.X, y), color);
                        y += m.LineHeight;
                        line = word;
                    }
                    else line = longer;
                }
                m.DrawText(line, new Vector2(abs.X, y), color);
                y += m.LineHeight;
            }
        }
    }

    public class Button : Control
    {
        public Button(Manager manager) : base(manager)
        {
            width = 72; height = 24;
            BackColor = Theme.Button;
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            bool hover = m.IsHovered(this);
            m.FillRect(abs, hover && m.IsPressed(this) ? Theme.ButtonDown : hover ? Theme.ButtonHover : BackColor);
            m.DrawBorder(abs, Focused ? Theme.Text : Theme.Border);
            m.DrawTextIn(Text, abs, Enabled ? TextColor : Theme.TextDisabled, true, 0);
        }
    }

    /// <summary>
    /// A one-line text field. While it has the focus, typed characters are appended and
    /// Backspace deletes the last one, unless ReadOnly.
    /// </summary>
    public class TextBox : Control
    {
        public TextBox(Manager manager) : base(manager)
        {
            width = 120; height = 20;
            BackColor = Theme.Field;
        }

        public bool ReadOnly { get; set; }

        internal virtual bool Accepts(char c) { return true; }

        internal void Type(char c)
        {
            if (ReadOnly) return;
            if (c == '\b') { if (Text.Length > 0) Text = Text.Substring(0, Text.Length - 1); }
            else if (!char.IsControl(c) && Accepts(c) && (Manager == null || Manager.CanPrint(c))) Text = Text + c;
        }

        /// <summary>The part of the control the text is drawn in.</summary>
        internal virtual int FieldWidth { get { return width; } }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            Rectangle field = new Rectangle(abs.X, abs.Y, FieldWidth, abs.Height);
            m.FillRect(field, BackColor);
            m.DrawBorder(field, Focused ? Theme.Text : Theme.Border);
            // When the text is too long, its end is shown.
            string shown = Text;
            while (shown.Length > 0 && m.MeasureText(shown).X > field.Width - 10) shown = shown.Substring(1);
            Color color = Enabled ? TextColor : Theme.TextDisabled;
            m.DrawTextIn(shown, field, color, false, 4);
            if (Focused && !ReadOnly && m.Time % 1.0 < 0.5)
            {
                int x = field.X + 5 + (shown.Length == 0 ? 0 : (int)m.MeasureText(shown).X);
                m.FillRect(new Rectangle(x, field.Y + 3, 1, field.Height - 6), color);
            }
        }
    }

    public class CheckBox : Control
    {
        public CheckBox(Manager manager) : base(manager)
        {
            width = 120; height = 18;
            BackColor = Color.Transparent;
        }

        public bool Checked { get; set; }

        internal override void OnClick(Point local) { Checked = !Checked; }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            int size = Math.Min(14, abs.Height);
            Rectangle box = new Rectangle(abs.X, abs.Y + (abs.Height - size) / 2, size, size);
            m.FillRect(box, Theme.Field);
            m.DrawBorder(box, m.IsHovered(this) || Focused ? Theme.Text : Theme.Border);
            if (Checked) m.FillRect(new Rectangle(box.X + 3, box.Y + 3, size - 6, size - 6), Theme.Text);
            m.DrawTextIn(Text, abs, Enabled ? TextColor : Theme.TextDisabled, false, size + 6);
        }
    }

    /// <summary>
    /// Shows the chosen item. Pressing it opens a list of the Items below it (the wheel scrolls
    /// a long list); choosing one sets ItemIndex and Text.
    /// </summary>
    public class ComboBox : Control
    {
        private const int MaxShown = 10;
        private int itemIndex = -1, listScroll;

        public ComboBox(Manager manager) : base(manager)
        {
            width = 120; height = 20;
            BackColor = Theme.Field;
            Items = new List<object>();
        }

        public List<object> Items { get; private set; }

        /// <summary>
        /// In this stub ItemIndex can only be set, while Neoforce's ComboBox also lets it be read.
        /// </summary>
        public int ItemIndex
        {
            set
            {
                itemIndex = value >= 0 && value < Items.Count ? value : -1;
                if (itemIndex >= 0) Text = ItemText(itemIndex);
            }
        }

        private string ItemText(int i) { return Convert.ToString(Items[i], CultureInfo.CurrentCulture); }
        private int Shown { get { return Math.Min(MaxShown, Items.Count); } }
        private int ItemHeight { get { return (Manager == null ? 16 : Manager.LineHeight) + 4; } }

        internal override void OnPress(Point local)
        {
            if (Manager == null || Items.Count == 0) return;
            listScroll = MathHelper.Clamp(itemIndex, 0, Items.Count - Shown);
            Manager.OpenList(this);
        }

        /// <summary>The open list, in screen coordinates: below the box, or above if no room.</summary>
        internal Rectangle ListRect()
        {
            Rectangle abs = AbsRect;
            Rectangle r = new Rectangle(abs.X, abs.Bottom, abs.Width, Shown * ItemHeight + 2);
            if (Manager != null && r.Bottom > Manager.ScreenBounds.Bottom && abs.Y - r.Height >= 0) r.Y = abs.Y - r.Height;
            return r;
        }

        internal int ListItemAt(Point p)
        {
            Rectangle r = ListRect();
            if (!r.Contains(p)) return -1;
            int index = listScroll + (p.Y - r.Y - 1) / ItemHeight;
            return index < Items.Count ? index : -1;
        }

        internal void ScrollList(int delta)
        {
            listScroll = MathHelper.Clamp(listScroll - Math.Sign(delta), 0, Items.Count - Shown);
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            m.DrawBorder(abs, Focused || m.IsListOpen(this) ? Theme.Text : Theme.Border);
            Rectangle button = new Rectangle(abs.Right - abs.Height, abs.Y, abs.Height, abs.Height);
            m.FillRect(button, m.IsHovered(this) ? Theme.ButtonHover : Theme.Button);
            m.DrawBorder(button, Theme.Border);
            m.DrawTextIn("v", button, Theme.Text, true, 0);
            m.DrawTextIn(Text, new Rectangle(abs.X, abs.Y, abs.Width - abs.Height, abs.Height),
                         Enabled ? TextColor : Theme.TextDisabled, false, 4);
        }

        internal void DrawList(Manager m, Point mouse)
        {
            Rectangle r = ListRect();
            m.FillRect(r, Theme.Panel);
            m.DrawBorder(r, Theme.Border);
            int hot = ListItemAt(mouse);
            for (int i = 0; i < Shown; i++)
            {
                int index = listScroll + i;
                Rectangle row = new Rectangle(r.X + 1, r.Y + 1 + i * ItemHeight, r.Width - 2, ItemHeight);
                if (index == hot || index == itemIndex) m.FillRect(row, index == hot ? Theme.Highlight : Theme.Button);
                m.DrawTextIn(ItemText(index), row, Theme.Text, false, 4);
            }
        }
    }

    public enum SpinBoxMode { Range }

    /// <summary>
    /// A text box holding a number, with up (+) and down (-) buttons at its right end that step
    /// Value by Step (0.1 unless set) within Minimum..Maximum. Only number characters can be typed.
    /// </summary>
    public class SpinBox : TextBox
    {
        private const int ButtonWidth = 18;

        /// <summary>
        /// The mode argument is ignored in this stub, so every SpinBox steps a number within
        /// Minimum..Maximum; Neoforce keeps the mode, and its List mode steps through a list of
        /// items instead.
        /// </summary>
        public SpinBox(Manager manager, SpinBoxMode mode) : base(manager)
        {
            Maximum = 100;
            Step = 0.1f;
            Text = "0";
        }

        public float Minimum { get; set; }
        public float Maximum { get; set; }
        public float Step { get; set; }

        /// <summary>The Text read as a number (0 when it is not one); setting it rewrites Text.</summary>
        public float Value
        {
            get
            {
                float v;
                return float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v) ? v : 0f;
            }
            set { Text = ((float)Math.Round(MathHelper.Clamp(value, Minimum, Maximum), 4)).ToString(CultureInfo.CurrentCulture); }
        }

        internal override bool Accepts(char c) { return char.IsDigit(c) || c == '.' || c == ',' || c == '-'; }
        internal override int FieldWidth { get { return Math.Max(0, width - ButtonWidth); } }

        internal override void OnPress(Point local)
        {
            if (local.X >= FieldWidth) Value = Value + (local.Y < height / 2 ? Step : -Step);
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            base.DrawSelf(m, abs);
            int half = abs.Height / 2;
            Rectangle up = new Rectangle(abs.X + FieldWidth, abs.Y, ButtonWidth, half);
            Rectangle down = new Rectangle(abs.X + FieldWidth, abs.Y + half, ButtonWidth, abs.Height - half);
            foreach (Rectangle r in new[] { up, down })
            {
                m.FillRect(r, Theme.Button);
                m.DrawBorder(r, Theme.Border);
            }
            m.DrawTextIn("+", up, Theme.Text, true, 0);
            m.DrawTextIn("-", down, Theme.Text, true, 0);
        }
    }

    /// <summary>One entry of a ContextMenu.</summary>
    public class MenuItem
    {
        public MenuItem(string text) { Text = text ?? ""; Enabled = true; }

        public string Text { get; set; }
        public bool Enabled { get; set; }

        public event EventHandler Click;

        internal void RaiseClick() { if (Click != null) Click(this, new EventArgs()); }
    }

    /// <summary>
    /// A list of MenuItems shown where it is placed once added to the manager; it sizes itself
    /// to its items. Clicking an item removes the menu and raises the item's Click; pressing the
    /// mouse anywhere else removes the menu.
    /// </summary>
    public class ContextMenu : Control
    {
        private int pressedItem = -1;

        public ContextMenu(Manager manager) : base(manager) { Items = new List<MenuItem>(); }

        public List<MenuItem> Items { get; private set; }

        private int ItemHeight { get { return (Manager == null ? 16 : Manager.LineHeight) + 6; } }

        internal override void Layout()
        {
            width = 100;
            foreach (MenuItem item in Items)
                if (Manager != null) width = Math.Max(width, (int)Manager.MeasureText(item.Text).X + 24);
            height = Items.Count * ItemHeight + 4;
            if (Manager == null || Parent != null) return;
            Rectangle screen = Manager.ScreenBounds;
            Left = Math.Max(0, Math.Min(Left, screen.Right - width));
            Top = Math.Max(0, Math.Min(Top, screen.Bottom - height));
        }

        private int ItemAt(Point local)
        {
            if (local.X < 0 || local.X >= width || local.Y < 2) return -1;
            int index = (local.Y - 2) / ItemHeight;
            return index < Items.Count ? index : -1;
        }

        internal override void OnPress(Point local) { pressedItem = ItemAt(local); }

        internal override void OnClick(Point local)
        {
            int index = ItemAt(local);
            if (index < 0 || index != pressedItem || !Items[index].Enabled) return;
            if (Manager != null) Manager.Remove(this);
            Items[index].RaiseClick();
        }

        internal override void DrawSelf(Manager m, Rectangle abs)
        {
            m.FillRect(abs, BackColor);
            m.DrawBorder(abs, Theme.Border);
            int hot = m.IsHovered(this) ? ItemAt(new Point(m.MousePosition.X - abs.X, m.MousePosition.Y - abs.Y)) : -1;
            for (int i = 0; i < Items.Count; i++)
            {
                Rectangle row = new Rectangle(abs.X + 2, abs.Y + 2 + i * ItemHeight, abs.Width - 4, ItemHeight);
                if (i == hot && Items[i].Enabled) m.FillRect(row, Theme.Highlight);
                m.DrawTextIn(Items[i].Text, row, Items[i].Enabled ? TextColor : Theme.TextDisabled, false, 10);
            }
        }
    }

    /// <summary>Text shown near the mouse while it rests on the control that owns the tip.</summary>
    public class ToolTip : Control
    {
        public ToolTip(Manager manager) : base(manager)
        {
            Passive = true;
            CanFocus = false;
            BackColor = Theme.ToolTipBack;
            TextColor = Theme.ToolTipText;
        }
    }
}
