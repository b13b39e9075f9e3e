/*
 * Component holding the sun boss's tuning values and its AI. loadAssets builds a wander state and
 * a walk state, with one transition each way, and starts the machine in wander. update then
 * advances the machine each frame, so it needs loadAssets to have run first. The states look up
 * this entity's PlanetWalker and SunBossEnemy systems when they are built.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Xml.Serialization;

namespace Moonwalk
{
    [System.Xml.Serialization.XmlRoot(IsNullable = true,
        ElementName = "SunBossEnemy", Namespace = null)]

    public class SunBossEnemy : system
    {
        Ent parent;
        
        public int puntForce;
        public int damage;
        public bool alwayswalks;
        public float aggroRad;
        public float attackSpeed;
        public float wanderSpeed;
        [XmlIgnore]
        FiniteStateMachine AI;
        /// <summary>
        /// Bounds in milliseconds for the wander turn wait, not read from XML. BossWander waits
        /// minWander plus a random value below maxWander.
        /// </summary>
        [XmlIgnore]
        public int minWander = 3000;
        [XmlIgnore]
        public int maxWander = 6000;
        
        public SunBossEnemy()
        {

        }
        public override void update(GameTime t)
        {
            AI.update(t);
            // With alwayswalks, the boss is also pushed toward the planet every frame, keeping it
            // pressed to the surface while it walks.
            if (alwayswalks)
            {
                PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
                walker.fall();
            }
        }

        public override void loadAssets()
        {
            BossWalk walk = new BossWalk(parent, alwayswalks);
            BossWander wander = new BossWander(parent);
            BossWalkTransition walkToWander = new BossWalkTransition(walk, wander, parent);
            BossWanderTransition wanderToWalk = new BossWanderTransition(wander, walk, parent);

            List<Transition> transitions = new List<Transition>();
            transitions.Add(walkToWander);
            transitions.Add(wanderToWalk);

            AI = new FiniteStateMachine(wander, transitions);
        }
        public override Ent getParent()
        {
            return parent;
        }
        public override void setParent(Ent p)
        {
            parent = p;
        }
        public override void render(GameTime t)
        {
        }
        public override void die()
        {
        }

        public override string getType()
        {
            return "SunBossEnemy";
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
