/*
 * Patrol state for an enemy Ent. It walks left or right around its planet at wanderSpeed,
 * reversing after random intervals, and steers only while on the ground. While airborne it calls
 * fall and shows the Jump_Down animation.
 */
using Moonwalk;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Box2DX.Dynamics;

namespace Moonwalk
{
    public class Wander: State
    {
        private Timer turnTimer;
        public Ent parent;
        public Enemy enemySys;
        private int direction = 1;
        public Wander(Ent p)
        {
            parent = p;
            enemySys = (Enemy)parent.getSystem("Enemy");
        }

        public override void enter(State sender)
        {
            // A zero-length timer fires on the first update, which flips the random starting
            // direction and draws the first real interval.
            turnTimer = new Timer(0, TimerType.Milliseconds);
            direction = Game.rand.Next(2);
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            walker.walkForce = enemySys.wanderSpeed;
        }

        public override void update(GameTime delta)
        {
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            turnTimer.increment(delta);
            if (turnTimer.hasTriggered())
            {
                // Each interval is minWander plus a random value below maxWander; e.g. minWander
                // 500 and maxWander 1000 give 500 to 1499 ms.
                turnTimer = new Timer(Game.rand.Next(enemySys.maxWander) + enemySys.minWander, TimerType.Milliseconds);
                // direction toggles between 0, which walks left, and 1, which walks right.
                direction = 1 - direction;
            }
            if (walker.inAir)
            {
                walker.fall();
                parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Jump_Down" }));
            }
            if (direction == 1)
                if (!walker.inAir)
                {
                    // Direction 1 walks right and reports DirectionH false; direction 0 walks left
                    // with DirectionH true, the same mapping WalkToPlayer uses.
                    walker.walkRight();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Run" }));
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH", new object[] { false }));
                }
                else
                    ;
            else
                if (!walker.inAir)
                {
                    walker.walkLeft();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Run" }));
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH", new object[] { true }));
                }
                else
                    ;
        }

        public override void render(GameTime delta)
        {
        }

        public override void exit()
        {
        }
    }
}
