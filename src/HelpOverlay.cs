/*
 * HelpOverlay is a system attached to an entity that draws a sprite and a text label at the
 * entity's position, scaled by the inverse of the camera zoom. render works in two passes. The
 * first call in a frame defers the overlay through Game.deferRenderingOf and returns; the second
 * call, from the deferred list, draws it above every entity. ZoomOut and ZoomIn messages switch
 * active: overlays flagged rendersOnlyWhenZoomed show only after ZoomOut, the rest only after
 * ZoomIn. Credits overlays draw their text turned to face away from the nearest planet.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Moonwalk.Info;

using System;

namespace Moonwalk
{
    /// <summary>
    /// XmlSerializer fills the public fields (text, overlayAsset and the flags) from map XML.
    /// Parent, sprite and font are private and are set in code.
    /// </summary>
    [XmlRoot(Namespace=null,IsNullable=true,ElementName = "HelpOverlay")]
    public class HelpOverlay : system
    {
        Ent parent;
        public String text;
        public String overlayAsset; 
        Sprite overlay;
        SpriteFont font;
        /// <summary>
        /// Starts true so the first render call of a frame defers; it then alternates between
        /// deferring and drawing.
        /// </summary>
        bool hasRendered = true;

        public bool rendersOnlyWhenZoomed;
        public bool isCreditsOverlay;
        
        public bool active = true;

        public HelpOverlay()
        {
        }


        /// <summary>
        /// Must run before update or render, since the sprite and font are null until then.
        /// Zoom-only overlays start inactive until a ZoomOut arrives.
        /// </summary>
        public override void loadAssets()
        {
            overlay = new Sprite(overlayAsset);
            font = Game.contentManager.Load<SpriteFont>("ZedFont");
            if (rendersOnlyWhenZoomed)
                active = false;
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            this.parent = p;
        } 


        /// <summary>
        /// The sprite follows the parent body and shrinks as the zoom grows: zoom 2 gives scale
        /// 0.5. It turns with the camera.
        /// </summary>
        public override void update(GameTime t)
        {
            if (active)
            {
                overlay.setPosition(parent.getBody().getPosition());
                overlay.setScale(1.0f / Game.cameraController.currentZoom);
                overlay.setRotation(Game.camera.Rotation);
            }
        }

        public override void render(GameTime t)
        {
            if (active)
            {
                if (hasRendered)
                {
                    Game.deferRenderingOf(this);
                    hasRendered = false;
                    return;
                }

                overlay.render(t);

                if (rendersOnlyWhenZoomed)
                {
                    // Alpha is 10 divided by the zoom, so zoom 0.1 gives alpha 100 and the label
                    // fades in as the camera zooms out.
                    Game.spriteBatch.DrawString(font, text, Helpers.worldToScreen(parent.getBody().getPosition()) + new Vector2(25, 25), new Color((byte)255, (byte)255, (byte)255, (byte) (10.0f / Game.cameraController.currentZoom)), Helpers.FULLROTATION - Game.camera.Rotation, Vector2.Zero, 1.0f / Game.cameraController.currentZoom, 0, 0);
                }
                else if (isCreditsOverlay)
                {
                    // direction runs from the nearest planet to the parent, so Game.Planets must
                    // not be empty. Adding a quarter turn to its angle lays the text across the
                    // radius.
                    Vector2 direction = (parent.getBody().getPosition() - Game.closestPlanetTo(parent).getBody().getPosition());
                    float angle = (float)Math.Atan2(direction.Y, direction.X) + Helpers.QUARTERROTATION;
                    Vector2 screenPosition = Helpers.worldToScreen(parent.getBody().getPosition());
                    // offset is direction turned a quarter turn. Example: direction (0,5) gives
                    // offset (-5,0), normalized to (-1,0), which moves the text 100 pixels to the
                    // right on screen.
                    Vector2 offset = new Vector2(-1 * direction.Y, direction.X);
                    offset.Normalize();
                    screenPosition += offset * -100;
                    Game.spriteBatch.DrawString(font, text, screenPosition, new Color((byte)255, (byte)255, (byte)255, (byte) 100), angle, Vector2.Zero, 1.0f / Game.cameraController.currentZoom, 0, 0);

                }
                else
                {
                    Game.spriteBatch.DrawString(font, text, Helpers.worldToScreen(parent.getBody().getPosition()) + new Vector2(25, 25), new Color((byte)255, (byte)255, (byte)255, (byte) 100), Helpers.FULLROTATION - Game.camera.Rotation,
                    Vector2.Zero, 1.0f / Game.cameraController.currentZoom, 0, 0);
                }

                // Set only after a real draw, so the next frame's first render call defers again.
                hasRendered = true;
            }
        }

        public override void die()
        {
        }

        public override string getType()
        {
            return "HelpOverlay";
        }

        /// <summary>
        /// Any other header leaves active unchanged.
        /// </summary>
        public override void receiveMessage(Message m)
        {
            if(m.header == "ZoomOut")
            {
                if (rendersOnlyWhenZoomed)
                    active = true;
                else
                    active = false;
            }
            else if(m.header == "ZoomIn")
            {
                if (rendersOnlyWhenZoomed)
                    active = false;
                else
                    active = true;
            }
        }
    }
}
