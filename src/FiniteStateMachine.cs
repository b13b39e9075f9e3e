/*
 * Runs one state at a time, with one transition per state choosing the next state after each
 * update. A change calls exit on the old state and enter on the new one, passing the old state.
 * exit clears the current state so update and render do nothing. restart returns to the entry
 * state without calling enter.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moonwalk.Info;
using System.Xml.Serialization;

namespace Moonwalk
{
    [XmlRootAttribute("FiniteStateMachine", IsNullable = true)]
    public class FiniteStateMachine
    {
        protected State currentState;
        private State entryState;
        protected Dictionary<State, Transition> transitionTable;

        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        public Dictionary<State, Transition> TransitionTable
        {
            get { return transitionTable; }
            set { transitionTable = value; }
        }

        public FiniteStateMachine(State enterState, List<Transition> transitions)
        {
            currentState = enterState;
            entryState = enterState;
            // The entry state enters with itself passed as its previous state.
            currentState.enter(enterState);
            TransitionTable = new Dictionary<State, Transition>();
            foreach (Transition t in transitions)
                TransitionTable.Add(t.sender, t);
        }

        public void restart()
        {
            currentState = entryState;
        }

        public void exit()
        {
            currentState = null;
        }

        public void update(GameTime t)
        {
            if (currentState != null)
            {
                currentState.update(t);
                State nextState = TransitionTable[currentState].getNextState();
                // When the transition returns the same state, it stays without exit or enter being
                // called.
                if (nextState != currentState)
                {
                    currentState.exit();
                    nextState.enter(currentState);
                    currentState = nextState;
                }
            }
        }

        public void render(GameTime t)
        {
            if (currentState != null)
            {
                currentState.render(t);
            }
        }
    }
}
