/*
 * Idle state for the sun boss. It walks the boss around its planet in one direction and reverses
 * after a random wait or when it comes near a force field. enter sets a zero-length turn timer and
 * a random direction. update flips the direction when the timer triggers, then checks the nearest
 * force field, then walks only if the boss is on the ground.
 */
using System;
using Microsoft.Xna.Framework;

namespace Moonwalk
{
    public class BossWander : State
    {
        private Timer turnTimer;
        public Ent parent;
        public SunBossEnemy enemySys;
        /// <summary>
        /// 1 walks right and 0 walks left; flipping uses 1 - direction.
        /// </summary>
        int direction = 1;
        
        public BossWander(Ent p)
        {
            parent = p;
            enemySys = (SunBossEnemy)parent.getSystem("SunBossEnemy");
        }
        
        public override void enter(State sender)
        {
            turnTimer = new Timer(0, TimerType.Milliseconds);
            direction = Game.rand.Next(2);
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            walker.walkForce = enemySys.wanderSpeed;
        }
        public override void update(GameTime delta)
        {
            parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType",
                new Object[] { "Run" }));
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            turnTimer.increment(delta);
            if (turnTimer.hasTriggered())
            {
                // The next wait is minWander plus a random value below maxWander; with the
                // defaults that is 3000 to 8999 ms.
                turnTimer = new Timer(Game.rand.Next(enemySys.maxWander) + enemySys.minWander, TimerType.Milliseconds);
                direction = 1 - direction;
            }
            Vector2 closestForceField = new Vector2(0, 0);
            Vector2 myPos = parent.getBody().getPosition();
            // Stays at float.MaxValue when no entity has a ForceField system, which skips the
            // avoidance below.
            float dis = float.MaxValue;
            foreach (Ent e in Game.Ents.Values)
            {
                if(e.getSystem("ForceField")!=null)
                {
                    Vector2 forcePos = e.getBody().getPosition();
                    float forceFieldDist = (myPos - forcePos).Length();
                    if (forceFieldDist < dis)
                    {
                        closestForceField = forcePos;
                        dis = forceFieldDist;
                    }
                }
            }
            if (dis < 3)
            {

                Vector2 myDir = myPos - Game.closestPlanetTo(parent).getBody().getPosition();
                Vector2 otherDir = closestForceField - Game.closestPlanetTo(parent).getBody().getPosition();
                Vector2 rotatedV = new Vector2(-1 * myDir.Y, myDir.X);

                // rotatedV is the counterclockwise tangent at the boss, and direction 1 is paired
                // with its positive side. When a field within 3 units lies on the side the boss is
                // heading toward, the boss turns around and its turn timer restarts.
                if (Vector2.Dot(rotatedV, otherDir) > 0 && direction == 1 
                    || Vector2.Dot(rotatedV, otherDir) < 0 && direction == 0)
                {
                    turnTimer = new Timer(Game.rand.Next(enemySys.maxWander) + enemySys.minWander, TimerType.Milliseconds);
                    direction = 1 - direction;
                }
            }
            // While airborne, no force or facing message is sent, so the boss steers only on the
            // ground.
            if (direction == 1)
            {
                if(!walker.inAir)
                {
                    walker.walkRight();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH",
                        new Object[] { false }));
                }

            }
            else
            {
                if (!walker.inAir)
                {
                    walker.walkLeft();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH",
                        new Object[] { true }));
                }

            }
        }
              

        public override void render(GameTime delta)
        {
        }

        public override void exit()
        {
        }
    }
}
