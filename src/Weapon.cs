using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
    /// <summary>
    /// Fires bullet entities from its parent: at the target when one is set (WeaponController
    /// sets it), else along the nearest planet's surface in the direction the parent faces
    /// (PlanetWalker sends "Direction" every frame and "Shoot" while Space is held). A cooldown
    /// keeps it from firing every frame.
    /// </summary>
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Weapon")]
    public class Weapon : system
    {
        Ent parent;
        Ent currentTarget;
        /// <summary>
        /// 0 faces right and 1 left, as PlanetWalker sends it.
        /// </summary>
        int direction;
        Timer cooldownTimer;

        public float damage = 10f;
        public float bulletSpeed = 15f;
        public float bulletRadius = .1f;
        /// <summary>
        /// Milliseconds between two shots.
        /// </summary>
        public float cooldown = 250f;
        public string texture = "littleblock";

        public Weapon()
        {
        }

        public void target(Ent e)
        {
            currentTarget = e;
        }

        public void shoot()
        {
            if (cooldownTimer != null && !cooldownTimer.hasTriggered())
            {
                return;
            }
            Vector2 position = parent.getBody().lastPosition;
            Vector2 aim;
            if (currentTarget != null)
            {
                aim = currentTarget.getBody().lastPosition - position;
            }
            else
            {
                Ent planet = Game.closestPlanetTo(parent);
                if (planet == null)
                {
                    return;
                }
                // The surface normal turned a quarter turn: to the right for 0, the left for 1.
                Vector2 normal = position - planet.getBody().lastPosition;
                aim = direction == 0 ? new Vector2(-normal.Y, normal.X) : new Vector2(normal.Y, -normal.X);
            }
            if (aim == Vector2.Zero)
            {
                return;
            }
            aim.Normalize();
            fire(position, aim * bulletSpeed);
            cooldownTimer = new Timer(cooldown, TimerType.Milliseconds);
        }

        /// <summary>
        /// A bullet is a small sensor body, free of gravity, carrying this weapon's damage and
        /// the parent's team.
        /// </summary>
        private void fire(Vector2 position, Vector2 velocity)
        {
            Ent bullet = new Ent("Bullet");
            PhysBody body = new PhysBody(bullet, position, bulletRadius, .01f, true, false,
                WorldInfo.SENSOR_MASK, WorldInfo.getMaskBits(WorldInfo.SENSOR_MASK));
            body.pulledByGravity = false;
            body.setVelocity(velocity);
            Sprite sprite = new Sprite(texture, bullet);
            sprite.loadAssets();
            sprite.setScale(bulletRadius * 2 * WorldInfo.WORLD_TO_SCREEN / sprite.getTexture().Width);
            bullet.addSystem(body);
            bullet.addSystem(new Bullet(bullet, damage));
            bullet.addSystem(sprite);
            Team team = (Team)parent.getSystem("Team");
            if (team != null)
            {
                bullet.addSystem(new Team(bullet, team.getTeam()));
            }
            Game.addEnt(bullet);
        }

        public override void update(GameTime delta)
        {
            if (cooldownTimer != null)
            {
                cooldownTimer.increment(delta);
            }
        }

        public override void receiveMessage(Message m)
        {
            if (m.header == "Direction")
            {
                direction = (int)m.values[0];
            }
            else if (m.header == "Shoot")
            {
                shoot();
            }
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
            return "Weapon";
        }

        public override void render(GameTime delta)
        {
        }

        public override void loadAssets()
        {
        }

        public override void die()
        {
        }
    }
}
