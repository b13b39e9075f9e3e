/*
 * Gives an entity a two-state AI that switches between wandering and walking toward the player.
 * loadAssets builds the states and their transitions and starts the machine in the wander state.
 * update then steps the machine each frame, so loadAssets must run before the first update.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Moonwalk.Info;

namespace Moonwalk
{
    [XmlRoot("Enemy", IsNullable = true)]
    public class Enemy : system
    {
        private Ent parent;
        public int puntForce;
        public int damage;
        public bool alwayswalks;
        public float aggroRad;//aggro radius attacking range
        public float attackSpeed;
        public float wanderSpeed;
        /// <summary>
        /// Not written to XML; loadAssets rebuilds it from the serialized settings.
        /// </summary>
        [XmlIgnore]
        private FiniteStateMachine AI;
        [XmlIgnore]
        public int minWander = 3000, maxWander = 6000;

        public Enemy(){ }
        public override void update(GameTime t)
        {
            AI.update(t);
            // Entities flagged to always walk also have their PlanetWalker system's fall called
            // every frame, so such a system must be attached under that name.
            if (alwayswalks)
            {
                PlanetWalker pw = (PlanetWalker)(this.parent.getSystem("PlanetWalker"));
                pw.fall();
            }
        }
        public override void loadAssets()
        {
            //createStates
            WalkToPlayer attack = new WalkToPlayer(this.parent,alwayswalks);
            Wander wander = new Wander(this.parent);
            //createTransitions
            WalkToPlayerTransition attackToWander = new WalkToPlayerTransition(attack, wander, this.parent);
            
            WanderTransition wanderToAttack = new WanderTransition(wander, attack, this.parent);

            //create vector < Transitions > => add Transitions to vector
            List<Transition> transitions = new List<Transition>();
            // The machine receives a transition for each direction, so it can switch back and
            // forth between the two states any number of times.
            transitions.Add(attackToWander);
            transitions.Add(wanderToAttack);

            //set start state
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
        public override String getType()
        {
            return "Enemy";
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
