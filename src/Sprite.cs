/*
 * Draws a texture for an entity. Each update it copies the parent's physics position and picks a
 * rotation using one of several modes. update adds rotspeed to the rotation, then may replace it
 * with the angle to the closest planet, then with the body's angle or its direction of motion.
 * render uses Game.spriteBatch and draws either scaled and rotated about the centre of the source
 * rectangle, or stretched into a destination rectangle using scaleX and scaleY. loadAssets loads
 * the texture by asset name and sets the default source rectangle. receiveMessage sets the
 * horizontal flip from the "Direction" and "DirectionH" messages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
   /// <summary>
   /// Represents an image along with its data (position, rotation, etc).
   /// </summary>
   [Serializable]
   [XmlRoot(ElementName = "Sprite", Namespace = null, IsNullable = true)]
   public class Sprite : system
   {
      [XmlIgnore]
      public Texture2D texture; //XML saves the name of this texture.
      [XmlIgnore]
      public Vector2 pos;
      public float rot;
      public float scaleX;
      public float scaleY;
      [XmlIgnore]
      public Ent parent;
      public bool flipped;
      public float layer;
      public float rotspeed;
      public bool rotatesWithParent;
      public bool simpleRotation;

      /// <summary>
      /// On by default, so every update replaces rot with the planet-facing angle unless this is
      /// switched off.
      /// </summary>
      public bool rotatesAlignedWithZero = true;
      //Rectangle defenition for drawing only a part of the whole.
      public Vector2 topLeft = Vector2.Zero;
      /// <summary>
      /// A zero size stands for "the whole texture"; loadAssets fills it in from the texture size.
      /// </summary>
      public Vector2 dimensions = Vector2.Zero;

      /// <summary>
      /// Chooses the stretched draw path, which uses scaleX and scaleY and ignores scale, rot, flip
      /// and layer.
      /// </summary>
      public bool drawInRectangle;
      public String textureAssetName = "";
      public float scale = 1f;
      public Color tint = Color.White;

      public bool flipsWithMotion;

      public Sprite() { }

      /// <summary>
      /// The constructors load the texture but leave dimensions at zero; only loadAssets sets the
      /// full-texture source rectangle.
      /// </summary>
      public Sprite(String t)
      {
         texture = Game.contentManager.Load<Texture2D>(t);
         textureAssetName = t;
      }

      public Sprite(String t, Ent p)
      {
         texture = Game.contentManager.Load<Texture2D>(t);
         textureAssetName = t;
         parent = p;
      }

      public Sprite(String t, Vector2 ps)
      {
         texture = Game.contentManager.Load<Texture2D>(t);
         textureAssetName = t;
         pos = ps;
      }

      public Sprite(String t, Vector2 ps, float l)
      {
         texture = Game.contentManager.Load<Texture2D>(t);
         textureAssetName = t;
         pos = ps;
         layer = l;
      }

      public void setRectangle(Rectangle r)
      {
         this.topLeft = new Vector2(r.Left, r.Top);
         this.dimensions = new Vector2(r.Width, r.Height);
      }

      public void setAssetName(String asset)
      {
         this.textureAssetName = asset;
      }

      public void computeAlignment()
      {
         Ent closestPlanet = Game.closestPlanetTo(this.parent);
         if (closestPlanet != null)
         {
            // The offset is taken from the planet's centre to this sprite's pos, so the result
            // depends on update having set pos first.
            Vector2 difference = this.pos - closestPlanet.getBody().lastPosition;
            Vector2 polarDifference = Helpers.rectangularToPolar(difference);
            this.rot = polarDifference.Y + Helpers.QUARTERROTATION;
         }
      }

      public override void loadAssets()
      {
         if (textureAssetName != null && !textureAssetName.Equals(""))
         {
            texture = Game.contentManager.Load<Texture2D>(textureAssetName);
         }
         else
         {
            texture = Game.contentManager.Load<Texture2D>("ERROR");
         }
         // Only an unset rectangle is filled, so a rectangle from setRectangle or from the XML is
         // kept.
         if (this.dimensions == Vector2.Zero)
         {
            this.topLeft = Vector2.Zero;
            this.dimensions = new Vector2(texture.Width, texture.Height);
         }
      }

      /// <summary>
      /// Unlike the override, this leaves topLeft and dimensions as they are.
      /// </summary>
      public void loadAssets(String name)
      {
         this.textureAssetName = name;
         texture = Game.contentManager.Load<Texture2D>(name);
      }

      public void rotateWithParent(bool p)
      {
         rotatesWithParent = p;
      }

      public override void setParent(Ent p)
      {
         parent = p;
      }

      public void setScale(float s)
      {
         this.scale = s;
      }

      public void setRotation(float r)
      {
         this.rot = r;
      }

      public void setLayer(float layer)
      {
         this.layer = layer;
      }

      public void rotate(float r)
      {
         this.rot += r;
      }

      public void setTint(byte r, byte g, byte b)
      {
         this.tint = new Color(r, g, b);
      }

      public void setTint(Color c)
      {
         this.tint = c;
      }

      public void setPosition(Vector2 p)
      {
         this.pos = p;
      }

      public void setRotSpeed(float speed)
      {
         rotspeed = speed;
      }

      public override void render(GameTime delta)
      {
         Vector2 front = Helpers.worldToScreen(pos);
         SpriteEffects flip = SpriteEffects.None;
         if (flipped)
         {
            flip = SpriteEffects.FlipHorizontally;
         }
         // This can only switch flipping on: moving right faster than 0.1 flips the sprite, and
         // otherwise the flipped field decides.
         if (this.flipsWithMotion && 
            this.parent != null &&
            this.parent.getBody() != null &&
            this.parent.getBody().lastVelocity.X > .1)
         { 
            flip = SpriteEffects.FlipHorizontally; 
         }

         // With a null texture and drawInRectangle false, nothing is drawn.
         if (texture != null && !this.drawInRectangle)
         {
            // The origin is the centre of the source rectangle, so pos is the sprite's centre and
            // it rotates about that point.
            Game.spriteBatch.Draw(texture, front,
                                 new Rectangle((int)topLeft.X, (int)topLeft.Y,
                                               (int)dimensions.X, (int)dimensions.Y),
                                 this.tint, rot,
                                 new Vector2(dimensions.X / 2, dimensions.Y / 2),
                                 scale, flip, layer);
         }
         else if (this.drawInRectangle)
         {
            // The destination is centred on the screen position and sized dimensions ×
            // scaleX/scaleY. For example, 64×32 with scales 2 and 1 at (100, 100) gives the
            // rectangle (36, 84, 128, 32).
            Game.spriteBatch.Draw(texture, new Rectangle((int)(front.X - (dimensions.X / 2.0f) * this.scaleX),
                                                                (int)(front.Y - ((dimensions.Y / 2.0f) * this.scaleY)),
                                                                (int)((dimensions.X) * this.scaleX),
                                                                (int)((dimensions.Y) * this.scaleY)),
                                 new Rectangle((int)topLeft.X, (int)topLeft.Y,
                                               (int)dimensions.X, (int)dimensions.Y),
                                 this.tint);
         }
      }

      public override void update(GameTime delta)
      {
         if (this.parent != null)
         {
            // Reads the Box2D body directly, so a parent must have a body with an underlying Box2D
            // body.
            this.pos = new Vector2(parent.getBody().getBody().GetPosition().X, parent.getBody().getBody().GetPosition().Y); 
         }
         // rotspeed is added once per update and is not scaled by elapsed time.
         rotate(rotspeed);
         if (rotatesAlignedWithZero) { computeAlignment(); }

         // Each later step overwrites the one before. simpleRotation takes priority over
         // rotatesWithParent and points the sprite along its velocity. Neither branch checks
         // parent for null.
         if (this.rotatesWithParent && !simpleRotation)
         {
            this.setRotation(parent.getBody().getBody().GetAngle());
         }
         else if (simpleRotation)
         {
            this.setRotation((float)Math.Atan2(
               parent.getBody().getBody().GetLinearVelocity().Y,
               parent.getBody().getBody().GetLinearVelocity().X
               ));
         } 
      }

      public Texture2D getTexture()
      {
         return texture;
      }

      public override String getType()
      {
         return "Sprite";
      }

      public override void die() { }

      public override Ent getParent()
      {
         return this.parent;
      }

      public override void receiveMessage(Message m)
      {
         if (m.header == null)
            throw new InvalidOperationException("Null header recieved by Sprite.");
         if (m.header.Equals("Direction"))
         {
            try
            {
               // Values 1 and 3 flip the sprite and every other value unflips it. The (int)
               // unboxing needs a boxed int, or the catch only logs the error.
               int direction = (int)m.values[0];
               if (direction == 1 || direction == 3)
               {
                  this.flipped = true;
               }
               else
               {
                  this.flipped = false;
               }
            }
            catch (Exception e)
            {
               Console.Error.WriteLine("Error in Sprite recieve message. Invalid arguments.");
               Console.Error.WriteLine(e.Message);
            }
         }
         else if (m.header.Equals("DirectionH"))
         {
            try
            {
               bool direction = (bool)m.values[0];
               // true means unflipped and false means flipped.
               this.flipped = !direction;
            }
            catch(Exception e)
            {
               Console.Error.WriteLine("Error in Sprite recieve message. Invalid arguments.");
               Console.Error.WriteLine(e.Message);
            }
         }
      }
   }
}
