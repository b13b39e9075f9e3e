/*
 * Switches from the wander state to the aggro state only when the enemy and the player share the
 * same closest planet and are within the enemy's aggroRad of each other; otherwise it stays in
 * wander.
 */
using Moonwalk;
using Microsoft.Xna.Framework;

namespace Moonwalk
{
    public class WanderTransition: Transition
    {
        private Ent parent;
        private State aggro;
        private PlanetWalker myWalker;
        private PlanetWalker playerWalker = (PlanetWalker)Game.Player.getSystem("PlanetWalker");
        public WanderTransition(State thisState, State aggroState, Ent p)
        {
            sender = thisState;
            aggro = aggroState;
            parent = p;
            myWalker = (PlanetWalker)parent.getSystem("PlanetWalker");
        }

        public override State getNextState()
        {
            Ent parentClosestPlanet = Game.closestPlanetTo(parent);
            Ent playerClosestPlanet = Game.closestPlanetTo(Game.Player);
            // The shared-planet check applies only on entry; leaving the chase state in
            // WalkToPlayerTransition depends on distance alone.
            if (playerClosestPlanet == parentClosestPlanet)
                if ((parent.getBody().getPosition() - Game.Player.getBody().getPosition()).Length() < ((Wander)sender).enemySys.aggroRad)
                {
                    return aggro;
                }
            return sender;
        }
    }
}
