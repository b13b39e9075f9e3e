/*
 * Makes its parent Ent act as a projectile. Each update counts down an optional lifetime in
 * milliseconds, then asks the physics world which bodies touch the parent's body. It maps those
 * bodies back to Ents through their user data. It then damages the Health system of every hit Ent
 * not on the parent's team, or of every hit Ent when damagesAll is set. A bullet with a finite
 * life kills its parent when the life runs out or after any such hit.
 */
using System.Collections.Generic;
using Box2DX.Dynamics;
using System.Xml.Serialization;

namespace Moonwalk
{
    [XmlRoot(Namespace = null, IsNullable = true, ElementName="Bullet")]
    public class Bullet : system
    {
        Ent parent;
        public float damage; //this is how hard this bullet hits things
        private Timer deathTimer = new Timer(5000f, TimerType.Milliseconds);
        /// <summary>
        /// Remaining lifetime in milliseconds; -1 means the bullet never expires and is never
        /// removed by hitting something.
        /// </summary>
        public long maxLife = -1;
        public bool damagesAll = false; //if true, it hurts self and friends

        public Bullet(){
            if (maxLife != -1) {
                deathTimer = new Timer(5000f, TimerType.Milliseconds);
            } else {
                deathTimer = null;
            }
        }

        public Bullet(Ent parent, float damage)
        {
            this.parent = parent;
            this.damage = damage;
            // With 16 ms frames, 5000 ms runs out after about 313 updates.
            maxLife = 5000;
        }

        public override void loadAssets()
        {
            
        }

        public override void update(Microsoft.Xna.Framework.GameTime delta)
        {
            if (maxLife > -1)
            {
                maxLife -= delta.ElapsedGameTime.Milliseconds;
                if (maxLife <= 0)
                {
                    parent.die();
                    // An expired bullet returns before checking collisions, so it deals no damage
                    // in its last frame.
                    return;
                }
            }
            List<Ent> hits = listenHits();
            int hitsOnOthers = 0;
            foreach(Ent other in hits)
            {
                if (damagesAll || !Team.sameTeam(parent, other)) 
                {
                    Health h = (Health)other.getSystem("Health");
                    if (h != null) //otherwise can't hit
                    {
                        h.damage(damage);
                    }
                    // Counted even when the target has no Health, so such Ents still stop a finite
                    // bullet.
                    hitsOnOthers += 1;
                }
            }
            if (hitsOnOthers > 0 && maxLife != -1) {
                parent.die();
            }

        }

        /// <summary>
        /// Listens for collisions
        /// </summary>
        /// <returns>A list of Ents that parent has collided with (and thus should be killed)</returns>
        public List<Ent> listenHits()
        {
            List<Body> collisions = Game.physics.collisionsOf(parent.getBody());
            List<Ent> ents = new List<Ent>();
            foreach (Body b in collisions)
            {
                // Bodies without user data are skipped; user data that is not an Ent makes this
                // cast throw.
                Ent other = (Ent)b.GetUserData();
                if (other != null)
                {
                    ents.Add(other);
                }
            }
            return ents;
        }

        public override void render(Microsoft.Xna.Framework.GameTime delta)
        {
            //nothing to render here
        }

        public override void die()
        {
            //nothing should happen here, the death of the bullet is per-frame effects
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override string getType()
        {
            return "Bullet";
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
