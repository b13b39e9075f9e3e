/*
 * Shows a sequence of dialog boxes for an entity. Each text, matched by index to an avatar asset
 * and a screen location, becomes a DialogTextDisplay, and these are shown one at a time. talk()
 * starts or restarts the sequence. update moves on once the current display reports done and a
 * further 500 ms have passed, and plays a random talk noise about every 500 ms. render pauses the
 * game's sprite batch so the dialog can be drawn with its own drawing. currentDialog and isDone
 * together track whether the sequence is idle, running or finished.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
   [XmlRoot(ElementName = "Talkable", Namespace = null, IsNullable = true)]
   public class Talkable : system
   {
      private Ent parent;
      private List<SoundEffect> talkNoises = new List<SoundEffect>();
      public List<String> texts;
      public List<String> avatarAssets;
      public List<ScreenLocation> dialogLocations;
      public List<String> talkAssets;

      /// <summary>
      /// -1 means not started or already ended; any other value is an index into displays.
      /// </summary>
      private int currentDialog = -1;
      private List<DialogTextDisplay> displays;
      private bool isDone = false;
      private Timer endTimer = new Timer(500, TimerType.Milliseconds);
      private Timer blabTimer = new Timer(500, TimerType.Milliseconds);

      public Talkable(Ent p, List<String> texts, List<String> avatarAssets)
      {
         this.parent = p;
         this.texts = texts;
         this.avatarAssets = avatarAssets;
         this.dialogLocations = new List<ScreenLocation>();
         for (int i = 0; i < texts.Count; i++)
         {
            dialogLocations.Add(ScreenLocation.TopRight);
         }

         // loadAssets runs here while talkAssets is still null, so no talk noises are loaded by
         // this constructor.
         this.loadAssets();
      }

      public Talkable() {}

      public override void loadAssets()
      {
         displays = new List<DialogTextDisplay>();
         if (texts == null || avatarAssets == null || dialogLocations == null)
         {
            throw new System.Exception("Cannot initialize talkable " +
               "system with null text, avatars or locations.");
         }
         int numDialogs = texts.Count;

         // texts, avatarAssets and dialogLocations are paired by index, so a length mismatch is
         // rejected rather than reading past the shorter list.
         if (avatarAssets.Count != numDialogs || dialogLocations.Count != numDialogs)
         {
            throw new System.Exception("Cannot initialize talkable " +
               "system with unequal avatar asset, location and text list lengths.");
         }
            
         float xOffset = 0;
         float yOffset = 0;
         // Each location sets the box's top-left corner. An unlisted location keeps the previous
         // entry's offsets, or (0, 0) for the first entry.
         for (int i = 0; i < numDialogs; i++)
         {
            switch (dialogLocations[i])
            {
               case ScreenLocation.TopRight:
                  xOffset = GameInfo.SCREENX - 450; yOffset = 25;
                  break;
               case ScreenLocation.TopLeft:
                  xOffset = 25; yOffset = 25;
                  break;
               case ScreenLocation.BottomRight:
                  xOffset = GameInfo.SCREENX - 450; yOffset = GameInfo.SCREENY - 200;
                  break;
               case ScreenLocation.BottomLeft:
                  xOffset = 25; yOffset = GameInfo.SCREENY - 200;
                  break;
               case ScreenLocation.Center:
                  // The 400 by 200 box is centred on the screen.
                  xOffset = GameInfo.SCREENX/2 - 200; yOffset = GameInfo.SCREENY/2 - 100;
                  break;
               default:
                  break;
            }
            // Every box is 400 by 200 and uses the "ZedFont" asset.
            displays.Add(new DialogTextDisplay(texts[i],
               avatarAssets[i], "ZedFont", xOffset, yOffset, 
               400, 200, .05f));
         }
         if (talkAssets != null)
         {
            foreach (String s in talkAssets)
            {
               talkNoises.Add(Game.contentManager.Load<SoundEffect>(s));
            }
         }
      }

      public override Ent getParent()
      {
         return this.parent;
      }

      public override void setParent(Ent p)
      {
         this.parent = p;
      }

      public override void update(GameTime t)
      {
         if (!isDone)
         {
            DialogTextDisplay current = currentDialogTextDisplay();
            if (current == null)
            {
               return;
            }
            //Potentially change the talk noise.
            if (talkNoises.Count > 0 && blabTimer.hasTriggered())
            {
               // The sound index is uniform over talkNoises, and the third argument falls in
               // [-0.25, 0).
               Game.soundManager.playAt(talkNoises[Helpers.generator.Next(talkNoises.Count)],
                  parent.getBody().getPosition(),
                  (float)Helpers.generator.NextDouble() * .25f - .25f,
                  .01f);
               blabTimer.reset();
            }
            blabTimer.increment(t);
            // Once the display is done, endTimer counts up; after 500 ms the next dialog begins
            // and the timer is reset for it.
            if (current.isDone && endTimer.hasTriggered())
            {
               increment();
               endTimer.reset();
            }
            else if (current.isDone)
            {
               endTimer.increment(t);
            }
            current.update(t);
         }
      }

      public override void render(GameTime t)
      {
         if (!isDone)
         {
            DialogTextDisplay current = currentDialogTextDisplay();
            if (current == null)
            {
               return;
            }
            // The caller's batch must already be begun. It is resumed afterwards with Immediate
            // sorting, NonPremultiplied blending and Game.transform, whatever settings it had
            // before.
            Game.spriteBatch.End();
            current.render(t);
            Game.spriteBatch.Begin(SpriteSortMode.Immediate,
                                   BlendState.NonPremultiplied,
                                   transformMatrix: Game.transform);
         }
      }

      /// <summary>
      /// A finished sequence restarts and an unstarted one starts. A call while dialog is showing
      /// does nothing.
      /// </summary>
      public void talk()
      {
         if (isDone)
         {
            restart();
            return;
         }
         if (currentDialog == -1)
         {
            start();
         }
      }

      public void increment()
      {
         currentDialog++;
         // Passing the last text ends the sequence, so with an empty texts list start ends it at
         // once.
         if (currentDialog >= texts.Count)
         {
            end();
         }
      }

      public void start()
      {
         this.isDone = false;
         this.increment();
      }

      /// <summary>
      /// The displays are reset so their text plays again from the beginning.
      /// </summary>
      public void restart()
      {
         this.isDone = false;
         this.currentDialog = -1;
         foreach (DialogTextDisplay d in displays)
         {
            d.reset();
         }
         this.increment();
      }

      public void end()
      {
         this.isDone = true;
         this.currentDialog = -1;
      }

      public bool isComplete()
      {
         return this.isDone;
      }

      public DialogTextDisplay currentDialogTextDisplay()
      {
         if (currentDialog == -1 || currentDialog >= displays.Count)
         {
            return null;
         }
         return displays[currentDialog];
      }

      public override void die()
      {}

      public override String getType()
      { return "Talkable"; }

      public override void receiveMessage(Message m)
      {}
   }
}
