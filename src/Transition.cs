/*
 * Transitions decide which state comes next: getNextState returns sender to stay, or another state
 * to switch to. The boss uses two transitions with different rules. Leaving the walk state depends
 * only on distance. Entering it also needs the boss and player to share a nearest planet.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Moonwalk
{
    [System.Xml.Serialization.XmlRoot(IsNullable = true,
        ElementName = "Transition", Namespace = null)]
    public abstract class Transition
    {
        public State sender;
        public List<State> recievers;
        public string name;
        public abstract State getNextState();
    }

    public class BossWalkTransition : Transition
    {
        
        Ent parent;
        State wander;
        /// <summary>
        /// Field initializers run at construction, so Game.Player must exist when the transition is
        /// built.
        /// </summary>
        PlanetWalker playerWalker = (PlanetWalker)Game.Player.getSystem("PlanetWalker");
        PlanetWalker myWalker;
        
        public BossWalkTransition(State s, State wanderState, Ent p)
        {
            sender = s;
            parent = p;
            wander = wanderState;
            myWalker = (PlanetWalker)parent.getSystem("PlanetWalker");
        }

        public override State getNextState()
        {
            // sender must be a BossWalk, as set up by SunBossEnemy.
            SunBossEnemy enemysys = ((BossWalk)sender).enemySys;
            
            // Leaves for wander once the player is farther than aggroRad, measured centre to
            // centre.
            if ((parent.getBody().getPosition() - Game.Player.getBody().getPosition()).Length()
                > enemysys.aggroRad)
            {
                return wander;
            }
            return sender;
        }
    }
    public class BossWanderTransition : Transition
    {
        Ent parent;
        State aggro;
        PlanetWalker playerWalker = (PlanetWalker)Game.Player.getSystem("PlanetWalker");
        PlanetWalker myWalker;

        public BossWanderTransition(State thisState, State aggroState, Ent p)
        {
            sender = thisState;
            aggro = aggroState;
            parent = p;
            myWalker = (PlanetWalker)parent.getSystem("PlanetWalker");
        }

        public override State getNextState()
        {
            Ent aggroPlanet = Game.closestPlanetTo(parent);
            Ent playerAggroPlanet = Game.closestPlanetTo(Game.Player);
            // Planets are compared by reference, then the centre distance is checked against
            // aggroRad.
            if (playerAggroPlanet == aggroPlanet)
            {
                if ((parent.getBody().getPosition() - Game.Player.getBody().getPosition()).Length()
                    < ((BossWander)sender).enemySys.aggroRad)
                {
                    return aggro;
                }
            }
            return sender;
        }
    }
}
