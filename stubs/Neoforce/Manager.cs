// A small replacement for the Neoforce Controls GUI library, written for this port.
// The Manager owns the top-level controls, routes mouse and keyboard input to them and
// draws them. It is not a game component: the game calls Update and Draw itself.

using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TomShane.Neoforce.Controls
{
    public class Manager
    {
        /// <summary>The SpriteFont asset loaded from the game's content for all GUI text.</summary>
        public const string FontAsset = "GuiFont";
        private const double ToolTipDelay = 0.5;

        // Every manager made, oldest first. A later one of the same game is taken to be drawn
        // over an earlier one, so where it has a control the earlier one ignores the mouse.
        private static readonly List<System.WeakReference<Manager>> all = new List<System.WeakReference<Manager>>();

        private readonly List<Control> controls = new List<Control>();
        private readonly List<char> typed = new List<char>();
        private readonly GraphicsDeviceManager graphics;
        private SpriteBatch batch;
        private Texture2D white;
        private SpriteFont font;
        private HashSet<char> fontChars;
        private RasterizerState clipState;
        private MouseState lastMouse;
        private bool lastBackDown, listPressed, toolTipSuppressed;
        private Control focused, pressed, hovered;
        private ComboBox openCombo;
        private double hoverTime;

        public Manager(Game game, GraphicsDeviceManager graphics) : this(game, graphics, "Default") { }

        /// <summary>The skin name is ignored: every skin looks the same here.</summary>
        public Manager(Game game, GraphicsDeviceManager graphics, string skin)
        {
            Game = game;
            this.graphics = graphics;
            Visible = Enabled = true;
            if (game != null && game.Window != null) game.Window.TextInput += OnTextInput;
            lastMouse = Mouse.GetState();
            lock (all)
            {
                Manager dead;
                all.RemoveAll(w => !w.TryGetTarget(out dead));
                all.Add(new System.WeakReference<Manager>(this));
            }
        }

        public Game Game { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return Game == null ? null : Game.GraphicsDevice; } }
        public bool Visible { get; set; }

        /// <summary>When false the controls get no input.</summary>
        public bool Enabled { get; set; }
        public Control FocusedControl { get { return focused; } }

        /// <summary>
        /// Does nothing in this stub, so every control keeps the same look; in Neoforce Controls,
        /// SetSkin loads the named skin and applies it to the controls.
        /// </summary>
        public void SetSkin(string skin) { }

        /// <summary>Loads the font and makes the drawing resources. Needs the graphics device.</summary>
        public void Initialize() { EnsureResources(); }

        /// <summary>
        /// Adds a top-level control. A window added this way is moved onto the screen if it
        /// stuck out, and focused.
        /// </summary>
        public void Add(Control control)
        {
            if (control == null || controls.Contains(control)) return;
            control.Parent = null;
            controls.Add(control);
            Window window = control as Window;
            if (window == null) return;
            window.KeepOnScreen(ScreenBounds);
            if (window.Visible) SetFocus(window);
        }

        /// <summary>Takes a top-level control away. Null or an unknown control is ignored.</summary>
        public void Remove(Control control) { if (control != null) Detach(control); }

        public void Update(GameTime gameTime)
        {
            foreach (Control c in controls.ToArray()) LayoutTree(c);
            MouseState ms = Mouse.GetState();
            KeyboardState ks = Keyboard.GetState();
            if (!Enabled)
            {
                lock (typed) typed.Clear();
                lastMouse = ms;
                lastBackDown = ks.IsKeyDown(Keys.Back);
                return;
            }

            Point p = new Point(ms.X, ms.Y);
            bool down = ms.LeftButton == ButtonState.Pressed, wasDown = lastMouse.LeftButton == ButtonState.Pressed;
            Control hit = CoveredAbove(p) ? null : HitTest(p);
            if (openCombo != null && !openCombo.IsLive) openCombo = null;

            // A tool tip shows once the mouse has rested on the same control for a moment.
            if (hit != hovered) { hovered = hit; hoverTime = 0; toolTipSuppressed = false; }
            else if (gameTime != null) hoverTime += gameTime.ElapsedGameTime.TotalSeconds;

            int wheel = ms.ScrollWheelValue - lastMouse.ScrollWheelValue;
            if (wheel != 0 && openCombo != null && openCombo.ListRect().Contains(p)) openCombo.ScrollList(wheel);
            else if (wheel != 0)
                for (Control c = hit; c != null && !c.OnWheel(wheel); c = c.Parent) { }

            if (down && !wasDown) Press(p, hit);
            if (down && pressed != null) pressed.OnHeld(p);
            if (!down && wasDown) Release(p, hit);
            DeliverTyping(ks);
            lastMouse = ms;
        }

        public void Draw(GameTime gameTime)
        {
            if (!Visible) return;
            EnsureResources();
            if (batch == null) return;
            foreach (Control c in controls.ToArray()) LayoutTree(c);
            GraphicsDevice gd = GraphicsDevice;
            Rectangle savedScissor = gd.ScissorRectangle, screen = gd.Viewport.Bounds;
            Time = gameTime == null ? 0 : gameTime.TotalGameTime.TotalSeconds;

            // Immediate mode, so each control can be clipped with its own scissor rectangle.
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clipState);
            foreach (Control c in controls.ToArray())
                if (c.Visible) DrawTree(c, screen);
            gd.ScissorRectangle = screen;
            if (openCombo != null && openCombo.IsLive) openCombo.DrawList(this, MousePosition);
            DrawToolTip(screen);
            batch.End();
            gd.ScissorRectangle = savedScissor;
        }

        // ---- focus, adding and removing ----

        internal bool Contains(Control control) { return controls.Contains(control); }

        /// <summary>Removes a top-level control without any events except focus loss.</summary>
        internal void Detach(Control control)
        {
            if (!controls.Remove(control)) return;
            if (focused != null && focused.IsWithin(control)) SetFocus(null);
            if (pressed != null && pressed.IsWithin(control)) pressed = null;
            if (hovered != null && hovered.IsWithin(control)) hovered = null;
            if (openCombo != null && openCombo.IsWithin(control)) openCombo = null;
        }

        /// <summary>
        /// Moves the focus. FocusLost goes to each control that held the focus or contained
        /// the focused control and no longer does; FocusGained to each that now does.
        /// </summary>
        internal void SetFocus(Control control)
        {
            if (control == focused) return;
            List<Control> oldChain = Chain(focused), newChain = Chain(control);
            focused = control;
            foreach (Control c in oldChain)
                if (!newChain.Contains(c)) c.RaiseFocusLost();
            for (int i = newChain.Count - 1; i >= 0; i--)
                if (!oldChain.Contains(newChain[i])) newChain[i].RaiseFocusGained();
        }

        private static List<Control> Chain(Control c)
        {
            List<Control> list = new List<Control>();
            for (; c != null; c = c.Parent) list.Add(c);
            return list;
        }

        internal void OpenList(ComboBox combo) { openCombo = combo; listPressed = false; }
        internal bool IsListOpen(ComboBox combo) { return openCombo == combo; }
        internal bool IsHovered(Control c) { return hovered == c; }
        internal bool IsPressed(Control c) { return pressed == c; }

        // ---- input ----

        private bool CoveredAbove(Point p)
        {
            List<Manager> managers = new List<Manager>();
            lock (all)
                foreach (System.WeakReference<Manager> w in all)
                {
                    Manager m;
                    if (w.TryGetTarget(out m)) managers.Add(m);
                }
            for (int i = managers.IndexOf(this) + 1; i < managers.Count; i++)
                if (managers[i].Game == Game && managers[i].Visible && managers[i].Enabled && managers[i].HitTest(p) != null)
                    return true;
            return false;
        }

        private Control HitTest(Point p)
        {
            Control hit = null;
            for (int i = controls.Count - 1; i >= 0 && hit == null; i--) hit = HitTest(controls[i], p, ScreenBounds);
            return hit;
        }

        /// <summary>The topmost visible, enabled, non-passive control under p, children first.</summary>
        private static Control HitTest(Control c, Point p, Rectangle clip)
        {
            Rectangle abs = c.AbsRect;
            if (!c.Visible || !c.Enabled || !clip.Contains(p) || !abs.Contains(p)) return null;
            Rectangle childClip = Rectangle.Intersect(c.ChildClip(abs), clip);
            for (int i = c.children.Count - 1; i >= 0; i--)
            {
                Control hit = HitTest(c.children[i], p, childClip);
                if (hit != null) return hit;
            }
            return c.Passive ? null : c;
        }

        private void Press(Point p, Control hit)
        {
            toolTipSuppressed = true;
            if (openCombo != null)
            {
                if (openCombo.ListRect().Contains(p)) { listPressed = true; return; }
                ComboBox closing = openCombo;
                openCombo = null;
                if (hit == closing) { pressed = null; return; }
            }

            // An open context menu closes when the mouse is pressed anywhere else.
            foreach (Control c in controls.ToArray())
                if (c is ContextMenu && (hit == null || hit.Root != c)) Detach(c);

            pressed = hit;
            if (hit == null) { SetFocus(null); return; }
            Control root = hit.Root;
            if (root is Window && controls.Remove(root)) controls.Add(root);
            Control focusTarget = hit;
            while (focusTarget != null && !focusTarget.CanFocus) focusTarget = focusTarget.Parent;
            SetFocus(focusTarget);

            MouseEventArgs args = new MouseEventArgs();
            hit.OnPress(new Point(p.X - hit.AbsLeft, p.Y - hit.AbsTop));
            hit.RaiseMouseDown(args);
            hit.RaiseMousePress(args);
        }

        private void Release(Point p, Control hit)
        {
            if (listPressed || (openCombo != null && openCombo.ListRect().Contains(p)))
            {
                listPressed = false;
                pressed = null;
                int index = openCombo == null ? -1 : openCombo.ListItemAt(p);
                if (index >= 0) { openCombo.ItemIndex = index; openCombo = null; }
                return;
            }
            Control target = pressed;
            pressed = null;
            if (target == null) return;
            // A click is a press and a release over the same control.
            if (hit == target && target.IsLive)
            {
                target.OnClick(new Point(p.X - target.AbsLeft, p.Y - target.AbsTop));
                target.RaiseClick();
            }
            target.OnRelease();
        }

        private void OnTextInput(object sender, TextInputEventArgs e) { lock (typed) typed.Add(e.Character); }

        /// <summary>
        /// Hands typed characters to the focused text box. Backspace normally arrives as '\b'
        /// through TextInput; if it did not this frame, a fresh Back key press counts instead.
        /// </summary>
        private void DeliverTyping(KeyboardState ks)
        {
            char[] chars;
            lock (typed) { chars = typed.ToArray(); typed.Clear(); }
            bool backDown = ks.IsKeyDown(Keys.Back), backPressed = backDown && !lastBackDown;
            lastBackDown = backDown;
            TextBox box = focused as TextBox;
            if (box == null || !box.IsLive) return;
            foreach (char ch in chars) box.Type(ch);
            if (backPressed && System.Array.IndexOf(chars, '\b') < 0) box.Type('\b');
        }

        private static void LayoutTree(Control c)
        {
            c.Layout();
            foreach (Control child in c.children.ToArray()) LayoutTree(child);
        }

        // ---- drawing ----

        internal double Time { get; private set; }
        internal Point MousePosition { get { return new Point(lastMouse.X, lastMouse.Y); } }
        internal int LineHeight { get { return font == null ? 16 : font.LineSpacing; } }

        internal Rectangle ScreenBounds
        {
            get
            {
                if (GraphicsDevice != null) return GraphicsDevice.Viewport.Bounds;
                if (graphics != null) return new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
                return new Rectangle(0, 0, 800, 600);
            }
        }

        private void EnsureResources()
        {
            GraphicsDevice gd = GraphicsDevice;
            if (gd == null) return;
            if (batch == null) batch = new SpriteBatch(gd);
            if (white == null) { white = new Texture2D(gd, 1, 1); white.SetData(new[] { Color.White }); }
            if (clipState == null) clipState = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
            if (font == null) { font = Game.Content.Load<SpriteFont>(FontAsset); fontChars = new HashSet<char>(font.Characters); }
        }

        private void DrawTree(Control c, Rectangle clip)
        {
            Rectangle abs = c.AbsRect;
            if (Rectangle.Intersect(abs, clip).IsEmpty) return;
            GraphicsDevice.ScissorRectangle = clip;
            c.DrawSelf(this, abs);
            Rectangle childClip = Rectangle.Intersect(c.ChildClip(abs), clip);
            if (childClip.IsEmpty) return;
            foreach (Control child in c.children.ToArray())
                if (child.Visible) DrawTree(child, childClip);
        }

        private void DrawToolTip(Rectangle screen)
        {
            if (hovered == null || toolTipSuppressed || hoverTime < ToolTipDelay || !hovered.IsLive) return;
            ToolTip tip = null;
            for (Control c = hovered; c != null && tip == null; c = c.Parent)
            {
                ToolTip t = c.ToolTipIfAny;
                if (t != null && t.Visible && !string.IsNullOrEmpty(t.Text)) tip = t;
            }
            if (tip == null) return;
            Vector2 size = MeasureText(tip.Text);
            Rectangle r = new Rectangle(lastMouse.X + 12, lastMouse.Y + 20, (int)size.X + 10, (int)size.Y + 6);
            if (r.Right > screen.Right) r.X = screen.Right - r.Width;
            if (r.Bottom > screen.Bottom) r.Y = lastMouse.Y - r.Height - 4;
            r.X = System.Math.Max(r.X, screen.X);
            r.Y = System.Math.Max(r.Y, screen.Y);
            FillRect(r, tip.BackColor);
            DrawBorder(r, Theme.Border);
            DrawText(tip.Text, new Vector2(r.X + 5, r.Y + 3), tip.TextColor);
        }

        internal void FillRect(Rectangle r, Color color)
        {
            if (color.A != 0 && r.Width > 0 && r.Height > 0) batch.Draw(white, r, color);
        }

        internal void DrawBorder(Rectangle r, Color color)
        {
            FillRect(new Rectangle(r.X, r.Y, r.Width, 1), color);
            FillRect(new Rectangle(r.X, r.Bottom - 1, r.Width, 1), color);
            FillRect(new Rectangle(r.X, r.Y, 1, r.Height), color);
            FillRect(new Rectangle(r.Right - 1, r.Y, 1, r.Height), color);
        }

        internal void DrawText(string text, Vector2 position, Color color)
        {
            if (font == null || string.IsNullOrEmpty(text) || color.A == 0) return;
            batch.DrawString(font, Printable(text), new Vector2((int)position.X, (int)position.Y), color);
        }

        /// <summary>Draws text vertically centred in r, either centred or pad pixels from the left.</summary>
        internal void DrawTextIn(string text, Rectangle r, Color color, bool centre, int pad)
        {
            if (font == null || string.IsNullOrEmpty(text)) return;
            Vector2 size = MeasureText(text);
            DrawText(text, new Vector2(centre ? r.X + (r.Width - size.X) / 2 : r.X + pad, r.Y + (r.Height - size.Y) / 2), color);
        }

        internal Vector2 MeasureText(string text)
        {
            if (string.IsNullOrEmpty(text)) return new Vector2(0, LineHeight);
            return font == null ? new Vector2(text.Length * 8, LineHeight) : font.MeasureString(Printable(text));
        }

        internal bool CanPrint(char c) { return fontChars == null || fontChars.Contains(c) || font.DefaultCharacter.HasValue; }

        /// <summary>Drops '\r', widens tabs and swaps characters the font lacks for '?'.</summary>
        private string Printable(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\r') continue;
                if (c == '\t') sb.Append("    ");
                else if (c == '\n' || CanPrint(c)) sb.Append(c);
                else if (fontChars.Contains('?')) sb.Append('?');
            }
            return sb.ToString();
        }
    }
}
