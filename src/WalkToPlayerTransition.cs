/*
 * Leaves the chase state for the given wander state once the enemy is farther from the player than
 * its aggroRad; otherwise it keeps the chase state.
 */
using Moonwalk;
using Microsoft.Xna.Framework;

namespace Moonwalk
{
    public class WalkToPlayerTransition : Transition
    {
        private Ent parent;
        private State wander;
        private PlanetWalker myWalker;
        /// <summary>
        /// This is read during construction, so Game.Player must exist when the transition is
        /// built.
        /// </summary>
        private PlanetWalker playerWalker = (PlanetWalker)Game.Player.getSystem("PlanetWalker");
        public WalkToPlayerTransition(State s,State wanderState, Ent p)
        {
            sender = s;
            parent = p;
            wander = wanderState;
            myWalker = (PlanetWalker)parent.getSystem("PlanetWalker");
        }

        public override State getNextState()
        {
            // sender must be a WalkToPlayer, since its enemySys supplies the radius.
            if ((parent.getBody().getPosition() - Game.Player.getBody().getPosition()).Length() > (((WalkToPlayer)sender).enemySys.aggroRad))
            {
                return wander;
            }
            return sender;
        }
    }
}
