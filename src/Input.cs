/*
 * Reads the keyboard and the first gamepad each frame, turning key releases into debug actions and
 * a held Tab or Y button into a zoomed-out map view. Each single-press action keeps a pressed flag
 * per key: pressing sets the flag, and releasing clears it and fires the action, so holding a key
 * triggers it only once. The zoom view drives the camera controller and sends ZoomOut and ZoomIn
 * messages to every Ent. A looping ambient sound tracks the camera zoom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


using Moonwalk.Info;
using Moonwalk.Levels;

namespace Moonwalk
{
    public class Input
    {
        public bool disabled = false;
        public bool cheats = true;
        public bool zoomActive;
        private bool zPressed;
        private bool rPressed;
        private bool bPressed;
        private bool oPressed;
        /// <summary>
        /// This is loaded in a field initializer, so Game.contentManager must exist before an Input
        /// is constructed.
        /// </summary>
        SoundEffect zoomEffect = Game.contentManager.Load<SoundEffect>("ambient_spacenoise");
        SoundEffectInstance zoomInstance;
        public Input()
        {
            zoomInstance = zoomEffect.CreateInstance();
            zoomInstance.IsLooped = true;
            zoomInstance.Resume();
        }

        public void update(GameTime delta)
        {
            // Volume and pitch follow the current zoom even while input is disabled; e.g. zoom 0.1
            // gives volume (1 - 0.01) * 0.5 = 0.495 and pitch -0.4. A value outside the open
            // range, such as volume 0 at zoom 1, leaves the previous setting in place.
            float volume = (1 - Game.cameraController.currentZoom * Game.cameraController.currentZoom) * .5f;
            float pitch = Game.cameraController.currentZoom - .5f;
            if (volume > 0 && volume < 1)
            {
                zoomInstance.Volume = volume;
            }
            if (pitch > -1 && pitch < 1)
            {
                zoomInstance.Pitch = pitch;
            }
            if (!disabled)
            {
                KeyboardState keys = Keyboard.GetState();
                GamePadState gamepad = GamePad.GetState(PlayerIndex.One);
                // Skipping a level with Z works only while cheats is set; B, R and O respond
                // regardless.
                if (cheats && keys.IsKeyDown(Keys.Z) && !zPressed)
                {
                    zPressed = true;
                }
                else if (cheats && keys.IsKeyUp(Keys.Z) && zPressed)
                {
                    Level.nextLevel();
                    zPressed = false;
                }
                if (keys.IsKeyDown(Keys.B) && !bPressed)
                {
                    bPressed = true;
                }
                else if (keys.IsKeyUp(Keys.B) && bPressed)
                {
                    GameInfo.BLOOM_ACTIVE = !GameInfo.BLOOM_ACTIVE;
                    bPressed = false;
                }
                if (keys.IsKeyDown(Keys.R) && !rPressed)
                {
                    rPressed = true;
                }
                else if (keys.IsKeyUp(Keys.R) && rPressed)
                {
                    Level.reloadLevel();
                    rPressed = false;
                }
                if (keys.IsKeyDown(Keys.O) && !oPressed)
                {
                    oPressed = true;
                }
                else if (keys.IsKeyUp(Keys.O) && oPressed)
                {
                    Game.options.popupOptions();
                    oPressed = false;
                }

                // zoomActive stops the zoom-out step from repeating every frame while the key is
                // held; the camera stops following its target and gets target zoom 0.1 and
                // rotation 0.
                if ((keys.IsKeyDown(Keys.Tab) || gamepad.IsButtonDown(Buttons.Y)) && !zoomActive)
                {
                    zoomActive = true;
                    Game.cameraController.targetZoom = .1f;
                    Game.cameraController.targetRotation = 0;
                    Game.cameraController.targetingEnt = false;
                    foreach (Ent e in Game.Ents.Values)
                    {
                        e.sendMessage(new Message(null, "HelpOverlay", "ZoomOut",new object[]{}) );
                        e.sendMessage(new Message(null, "KeplerOrbit", "ZoomOut", new object[] { }));
                    }
                }
                else if (!keys.IsKeyDown(Keys.Tab) && !gamepad.IsButtonDown(Buttons.Y) && zoomActive)
                {
                    // Targeting resumes only once both Tab and Y are released; targetZoom is not
                    // changed on this path.
                    foreach (Ent e in Game.Ents.Values)
                    {
                        e.sendMessage(new Message(null, "HelpOverlay", "ZoomIn", new object[] { }));
                        e.sendMessage(new Message(null, "KeplerOrbit", "ZoomIn", new object[] { }));
                    }
                    Game.cameraController.targetingEnt = true;
                    zoomActive = false;

                }
            }
        }

        public void render(GameTime delta)
        {
        }
    }
}
