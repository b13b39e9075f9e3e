/*
 * MenuButton draws one of two textures, normal or selected, in a rectangle sized to the normal
 * texture. MainMenuState draws the background, the logo and four buttons stacked 50 pixels apart,
 * and moves the selection with Up/Down or the D-pad. Navigation acts on release: a press only sets
 * a flag, and the index moves once when the keys are let go, wrapping at both ends. Confirm input
 * is ignored until a two-second timer has triggered after entering. A confirm then sets a start or
 * resume flag for MenuTransition to read, quits, or opens options, and exit restarts the game when
 * new game was chosen.
 */
using System;
using System.Linq;
using Moonwalk.Info;
using Moonwalk.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TomShane.Neoforce.Controls;

namespace Moonwalk
{
    public class MenuButton
    {
        Texture2D tex;
        Texture2D tex_selected;
        Rectangle rect;
        bool selected;
        /// <summary>
        /// Both textures load through Game.contentManager, so a button can only be built after the
        /// Game constructor has run.
        /// </summary>
        public MenuButton(int left, int top, String texture, String selectedTexture)
        {
            tex = Game.contentManager.Load<Texture2D>(texture);
            tex_selected = Game.contentManager.Load<Texture2D>(selectedTexture);
            rect = new Rectangle(left, top, tex.Width, tex.Height);
        }
        bool isMouseOver(Rectangle r)
        {
            MouseState mouse = Mouse.GetState();

            return r.Contains(mouse.X, Mouse.GetState().Y);

        }
        public bool isSelected()
        {
            return selected;
        }
        public void setSelected(bool s)
        {
            selected = s;
        }
        /// <summary>
        /// Selects the button while the cursor is inside its rectangle; it never clears the
        /// selection.
        /// </summary>
        public void checkMouse()
        {
            if (isMouseOver(rect))
            {
                setSelected(true);
            }
        }
        public void render(GameTime t)
        {
            if (selected)
                Game.spriteBatch.Draw(tex_selected, rect, Color.White);
            else
                Game.spriteBatch.Draw(tex, rect, Color.White);
        }
    }

    public class MainMenuState : State
    {
        public bool shouldQuit;
        /// <summary>
        /// Starts true so that the first enter resets the flags.
        /// </summary>
        public bool hasExited = true;
        public bool startGameButtonPressed;
        public bool resumeGameButtonPressed;
        /// <summary>
        /// Counts two seconds from entering; confirm presses are ignored until it triggers.
        /// </summary>
        private Timer enterTimer = new Timer(2, TimerType.Seconds);
        /// <summary>
        /// Buttons sit 100 pixels left of centre and 300, 250, 200 and 150 pixels above the bottom.
        /// Example: a 1280x720 screen puts the first at (540, 420).
        /// </summary>
        MenuButton newGameButton = new MenuButton(GameInfo.SCREENX / 2 - 100, GameInfo.SCREENY - 300, "MenuAssets/newgame", "MenuAssets/newgame_selected");
        MenuButton resumeGameButton = new MenuButton(GameInfo.SCREENX / 2 - 100, GameInfo.SCREENY - 250, "MenuAssets/resume", "MenuAssets/resume_selected");
        MenuButton quitGameButton = new MenuButton(GameInfo.SCREENX / 2 - 100, GameInfo.SCREENY - 200, "MenuAssets/quit", "MenuAssets/quit_selected");
        MenuButton optionsButton = new MenuButton(GameInfo.SCREENX / 2 - 100, GameInfo.SCREENY - 150, "MenuAssets/options", "MenuAssets/options_selected");
        bool downpressed;
        bool uppressed;
        int currentlySelected;
        /// <summary>
        /// Field initializers load textures when the state is built in Game.Initialize, after the
        /// content manager is set.
        /// </summary>
        Texture2D logo = Game.contentManager.Load<Texture2D>("MenuAssets/moonlogo");
        Texture2D menubackground = Game.contentManager.Load<Texture2D>("MenuAssets/menubackground");
        Vector2 logoPosition = new Vector2(GameInfo.SCREENX / 2 - 200, GameInfo.SCREENY / 2 - 250);

        public MainMenuState()
        {
            // Array order fixes the index: 0 new game, 1 resume, 2 quit, 3 options. This runs
            // after the field initializer at its declaration, so this array replaces the empty
            // one.
            this.buttons = new MenuButton[] { newGameButton, resumeGameButton, quitGameButton, optionsButton};
        }

        private MenuButton[] buttons = new MenuButton[4];
        bool inOptionsMode = false;


        /// <summary>
        /// Flags and the timer reset only when coming from another state after a completed exit.
        /// </summary>
        public override void enter(State fromState)
        {
            if (fromState != this && hasExited)
            {
                shouldQuit = false;
                startGameButtonPressed = false;
                resumeGameButtonPressed = false;
                enterTimer.reset();
                hasExited = false;
            }
        }

        /// <summary>
        /// Resume keeps the current level; only new game calls Level.restartGame. The mouse is
        /// hidden on every exit.
        /// </summary>
        public override void exit()
        {
            if (shouldQuit)
                Game.quit();
            Program.game.IsMouseVisible = false;
            hasExited = true;
            if (startGameButtonPressed)
            {
                Level.restartGame();
            }
        }

        public override void render(GameTime delta)
        {
            Game.spriteBatch.Begin();
            Game.spriteBatch.Draw(menubackground, new Rectangle(0,0,GameInfo.SCREENX,GameInfo.SCREENY), Color.White);

            Game.spriteBatch.Draw(logo, logoPosition, Color.White);

            foreach (MenuButton but in buttons)
            {
                but.render(delta);
            }
            if (!enterTimer.hasTriggered())
            {
                // The message flashes while the entry timer is still running.
                SimpleGraphics.flashMessage(enterTimer,delta,"");
            }
            Game.spriteBatch.End();
        }

        public override void update(GameTime delta)
        {
            MouseState mouse = Mouse.GetState();
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            enterTimer.increment(delta);
            // While a key is held, only the flags are set. On the first frame with neither held,
            // the index moves. Example: at index 3, pressing and releasing Down gives 4, which
            // wraps to 0.
            if (keyboard.IsKeyDown(Keys.Down) || keyboard.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.DPadDown)
                || pad.IsButtonDown(Buttons.DPadUp))
            {
                if (keyboard.IsKeyDown(Keys.Down) || pad.IsButtonDown(Buttons.DPadDown))
                {
                    downpressed = true;
                }
                if (keyboard.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.DPadUp))
                {
                    uppressed = true;
                }

            }
            else if (downpressed || uppressed)
            {
                if (downpressed)
                {
                    currentlySelected++;
                    if (currentlySelected >= buttons.Length)
                    {
                        currentlySelected = 0;
                    }
                    downpressed = false;
                }
                if (uppressed)
                {
                    currentlySelected--;
                    if (currentlySelected < 0)
                    {
                        currentlySelected = buttons.Length - 1;
                    }
                    uppressed = false;
                }
            }
            // The selected state is rebuilt from currentlySelected every frame, so the index alone
            // decides which button is highlighted.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i == currentlySelected)
                {
                    buttons[i].setSelected(true);
                }
                else
                    buttons[i].setSelected(false);
            }
            // A left click confirms whichever button the keys selected; the cursor position is not
            // checked here.
            if(enterTimer.hasTriggered())
            if (pad.IsButtonDown(Buttons.A) || mouse.LeftButton == ButtonState.Pressed || keyboard.IsKeyDown(Keys.Enter) || keyboard.IsKeyDown(Keys.Space))
            {
                // The checks run in button order and each returns, so one press acts on a single
                // button.
                if (newGameButton.isSelected())
                {
                    startGameButtonPressed = true;
                    return;
                }
                if (resumeGameButton.isSelected())
                {
                    resumeGameButtonPressed = true;
                    return;
                }
                if (quitGameButton.isSelected())
                {
                    shouldQuit = true;
                    // exit is called directly so that Game.quit runs without waiting for a
                    // transition.
                    exit();
                    return;
                }
                // inOptionsMode keeps a held press from opening the options window again every
                // frame.
                if (optionsButton.isSelected() && !inOptionsMode)
                {
                    Game.options.popupOptions();
                    inOptionsMode = true;
                }
            }
            // Once the options window has closed (which unpauses) and the press is released, the
            // options can be opened again.
            else if (!Game.paused)
            {
                inOptionsMode = false;
            }
        }
    }
}
