/*
 * Attack state for the sun boss. Each update it pushes the boss along the nearest planet's surface
 * toward the side the player is on. When the boss body touches the player, it punts the player
 * away and deals damage. enter sets the walker's force to the attack speed. A 750 ms timer stops
 * one contact from hitting on every frame. The chosen side is kept in lastDir between frames, so
 * it changes only when the player is clearly to one side.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Moonwalk
{
    public class BossWalk : State
    {
        enum Dir
        {
            LEFT, RIGHT
        }
        /// <summary>
        /// Cooldown after a hit; null means a new hit may land. It is advanced and cleared before
        /// the hit check, so a hit can land in the same frame the cooldown ends.
        /// </summary>
        private Timer hitTimer;
        public Ent parent;
        public SunBossEnemy enemySys;
        /// <summary>
        /// Cleared only when entering from BossWander. Without alwayswalks, the boss therefore gets
        /// a single walking push per entry and then coasts.
        /// </summary>
        bool hasWalked = false;
        public bool alwayswalks;
        Dir lastDir;
 
        public BossWalk(Ent p, bool alwayswalks)
        {
            parent = p;
            enemySys = (SunBossEnemy)parent.getSystem("SunBossEnemy");
            this.alwayswalks = alwayswalks;
        }
        public override void enter(State sender)
        {
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            walker.walkForce = enemySys.attackSpeed;
            if (sender is BossWander)
            {
                hasWalked = false;
            }
            
        }
        
        /**
         * This doesn't do anything!
         */
        public override void render(GameTime delta)
        {
        }

        public override void update(GameTime delta)
        {

            Ent planet = Game.closestPlanetTo(parent);
            parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType",
                new Object[] { "Run" }));
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            Vector2 playerDir = Game.Player.getBody().getPosition() - planet.getBody().getPosition();
            Vector2 myDir = parent.getBody().getPosition() - planet.getBody().getPosition();
            // A quarter turn counterclockwise from the planet-to-boss direction. Its dot product
            // with playerDir tells which side of the boss the player is on.
            Vector2 playerSideDir = new Vector2(-1 * myDir.Y, myDir.X);
            playerSideDir.Normalize();
            playerDir.Normalize();

            if (!hasWalked || (alwayswalks && !walker.inAir))
            {
                float angle = Vector2.Dot(playerDir, playerSideDir);
                // Both vectors are unit length, so the dot product is the cosine of their angle. A
                // new side is taken only when the player's direction is within 60 degrees of the
                // tangent. Example: a player almost in line with the boss and planet centre gives
                // a dot near 0, and the old lastDir stays.
                if (Math.Abs(angle) >= .5f)
                {
                    if (Vector2.Dot(playerDir, playerSideDir) > 0)
                    {
                        lastDir = Dir.RIGHT;
                    }
                    else
                    {
                        lastDir = Dir.LEFT;
                    }
                }
                if (lastDir == Dir.RIGHT)
                {

                    walker.walkRight();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH",
                        new Object[] { false }));
                }
                else
                {

                    walker.walkLeft();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH",
                        new Object[] { true }));
                }
                hasWalked = true;
                
            }
            
            bool hit = false;
            List<Ent> hits = listenHits();
            foreach (Ent e in hits)
            {
                if (e.isPlayer)
                {
                    hit = true;
                }
            }
            if (hitTimer != null)
            {
                hitTimer.increment(delta);
                if (hitTimer.hasTriggered())
                {
                    hitTimer = null;
                }
            }
            if (hit && hitTimer == null)
            {
                hitTimer = new Timer(750, TimerType.Milliseconds);

                // The sideways part of the punt is turned toward the player's side of the tangent.
                Vector2 sideDir = playerSideDir;
                Vector2 normalizedDir = myDir;
                normalizedDir.Normalize();
                // When the player lies toward the planet relative to the boss (compared as unit
                // directions from the planet), the outward part of the punt is turned inward.
                if (Vector2.Dot(playerDir - normalizedDir, normalizedDir) < -.2)
                {
                    normalizedDir *= -1;
                }
                if (Vector2.Dot(playerDir, playerSideDir) < 0)
                {
                    sideDir *= -1;
                }
                puntPlayer(sideDir, normalizedDir);
                Health playerHealth = (Health)Game.Player.getSystem("Health");
                playerHealth.damage(enemySys.damage);
            }
        }
        /// <summary>
        /// Entities whose bodies currently touch the boss body; bodies with no user data are
        /// skipped.
        /// </summary>
        public List<Ent> listenHits()
        {
            List<Box2DX.Dynamics.Body> bodies = Game.physics.collisionsOf(parent.getBody());
            List<Ent> result = new List<Ent>();
            foreach (Box2DX.Dynamics.Body b in bodies)
            {
                Ent target = (Ent)b.GetUserData();
                if (target!= null)
                {
                    result.Add(target);
                }
            }
            return result;
        }
        /// <summary>
        /// Mixes the two directions with random weights, the side one in [0, 0.25) and the radial
        /// one in [0, 1), then normalizes and scales by puntForce. Example: draws of 0.8 and 0.5
        /// give 0.2*side + 0.5*radial before normalizing, a mostly radial punt.
        /// </summary>
        public void puntPlayer(Vector2 vec1, Vector2 vec2)
        {
            Vector2 res = (Vector2.Multiply(vec1, (float)Game.rand.NextDouble()/4)
                     + Vector2.Multiply(vec2, (float)Game.rand.NextDouble()));
            res.Normalize();
            Game.Player.getBody().applyForce(res * enemySys.puntForce);
        }
        public override void exit()   {   }

    }
}
