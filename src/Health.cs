/*
 * Tracks an entity's hit points. damage lowers them, clamped at zero, and notifies the entity
 * through a message. update kills the entity at zero and adds regeneration scaled by frame time,
 * capped at the maximum.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Box2DX.Dynamics;
using Box2DX.Common;
using Moonwalk.Info;


namespace Moonwalk
{
    [XmlRoot("Health", IsNullable = true)]
    public class Health : system
    {
        private Ent parent;
        public float currentHealth;
        public float maxHealth;
        public float regeneration;

        public Health()
        {

        }
        public Health(Ent parent, float current, float max, float regeneration)
        {
            this.parent = parent;
            this.currentHealth = current;
            this.maxHealth = max;
            this.regeneration = regeneration;
        }
        public override void loadAssets()
        {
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
            //do regen
            if (currentHealth <= 0)
            {
                // Checked before regeneration, so die runs on every update while health is at or
                // below zero, even if regeneration raises it later in the same update.
                parent.die();
            }
            // Regeneration is per millisecond of the frame: 0.01 over a 16 ms frame adds 0.16.
            if(regeneration > 0)
                currentHealth=Math.Min(maxHealth,currentHealth + regeneration * t.ElapsedGameTime.Milliseconds);
        }

        public override void render(GameTime t)
        {

        }
        public void damage(float amount)
        {
            this.currentHealth = Math.Max(0,this.currentHealth - amount);
            // The message carries the requested amount rather than the amount actually removed
            // after clamping, and it has no named receiver.
            this.parent.sendMessage(new Message(this,null,"Damage",amount));

        }

        public override void die()
        {

        }
        public override String getType()
        {
            return "Health";
        }
        public override void receiveMessage(Message m)
        {
        }
    }
}
