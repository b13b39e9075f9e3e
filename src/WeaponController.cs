/*
 * Automatic targeting. A sensor body of targetingRadius is moved to the owner each update, and the
 * closest enemy touching it is aimed at and fired on through the owner's Weapon system. A chosen
 * target is kept each frame until it leaves the game or moves out of range. Only then is a new
 * target sought. The sensor is made by the radius constructor and by loadAssets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2DX.Collision;
using System.Xml;
using System.Xml.Serialization;

namespace Moonwalk
{
    [System.Xml.Serialization.XmlRoot(IsNullable = true,
        ElementName = "WeaponController", Namespace = null)]
    public class WeaponController : system
    {
        Ent parent;
        /// <summary>
        /// Current target; null means the next update searches the sensor contacts.
        /// </summary>
        Ent lastTarget;
        PhysBody targetingSensor;
        public float targetingRadius;
        /// <summary>
        /// Parameterless constructor for XmlSerializer; the sensor is then built in loadAssets once
        /// parent is set.
        /// </summary>
        public WeaponController()
        {

        }
        public WeaponController(Ent p, float targetingRadius)
        {
            setParent(p);
            this.targetingRadius = targetingRadius;
            targetingSensor = new PhysBody();
            targetingSensor.makeSensor(p.getBody().lastPosition, targetingRadius);
        }
        public override void setParent(Ent p)
        {
            parent = p;
        }
        public override Ent getParent()
        {
            return parent;
        }

        public override string getType()
        {
            return "WeaponController";
        }
        public override void die() { targetingSensor.die(); }
        public override void update(GameTime delta)
        {
            targetingSensor.setPosition(parent.getBody().lastPosition);
            shootAtEnemies();
        }
        public override void render(GameTime delta)
        {
        }
        private void shootAtEnemies()
        {
            // A newly found target is fired on in the same update it is picked.
            if (lastTarget == null)
            {
                List<Ent> enemies = getEnemiesInRange();
                if (enemies.Count > 0)
                {
                    Weapon w = (Weapon)parent.getSystem("Weapon");
                    Ent target = closest(enemies);
                    lastTarget = target;
                    w.target(target);
                    w.shoot();
                }
            }
            else
            {
                // Range is checked by centre distance against the radius; a target that left the
                // game (killed or removed) is dropped too. Dropping the target here skips firing
                // for this frame, and a new one is picked next update.
                if (!Game.Ents.ContainsKey(lastTarget.ID) || Vector2.Distance(lastTarget.getBody().lastPosition,
                    parent.getBody().lastPosition) > targetingRadius)
                {
                    lastTarget = null;
                }
                else
                {
                    Weapon w = (Weapon)parent.getSystem("Weapon");
                    w.target(lastTarget);
                    w.shoot();
                }
            }
        }
        /// <summary>
        /// Linear scan for the smallest centre distance. Ties keep the earlier entity. An empty
        /// list would give null, but it is called only with at least one enemy.
        /// </summary>
        private Ent closest(List<Ent> enemies)
        {
            float min = float.MaxValue;
            Ent result = null;
            foreach(Ent e in enemies)
            {
                float dist = Vector2.Distance(e.getBody().lastPosition, 
                    parent.getBody().lastPosition);
                if (dist < min)
                {
                    min = dist;
                    result = e;
                }
            }
            return result;
        }
        private List<Ent> getEnemiesInRange()
        {
            // Contact bodies of the sensor, kept only when Team.enemyTeam reports their entity as
            // an enemy of the owner.
            List<Box2DX.Dynamics.Body> bodies = Game.physics.collisionsOf(targetingSensor);
            List<Ent> result = new List<Ent>();
            foreach(Box2DX.Dynamics.Body b in bodies)
            {
                Ent target = (Ent)b.GetUserData();
                if (Team.enemyTeam(target, parent))
                {
                    result.Add(target);
                }
            }
            return result;
        }
        public override void loadAssets()
        {
            targetingSensor = new PhysBody();
            targetingSensor.makeSensor(parent.getBody().lastPosition, targetingRadius);
        }
        public override void receiveMessage(Message m)
        {

        }
    }
}
