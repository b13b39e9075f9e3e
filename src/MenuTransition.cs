/*
 * Three Transition subclasses link the menu, running and startup states for the state machine.
 * Each has one sender and one receiver. getNextState returns the receiver when its condition holds
 * and the current state otherwise. The menu goes to running when its start or resume flag is set,
 * running goes to the menu on Escape or pad B, and startup goes to the menu when it is done or on
 * Space or pad A.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Levels;
namespace Moonwalk
{
    public class MenuTransition : Transition
    {
        MainMenuState menu;
        public MenuTransition(MainMenuState menu, RunningState running)
        {
            this.menu = menu;
            sender = menu;
            recievers = new List<State>();
            recievers.Add(running);
        }

        public override State getNextState()
        {
            if(menu.startGameButtonPressed || menu.resumeGameButtonPressed)
            {
                // New game and resume both lead to the same running state; MainMenuState.exit
                // decides whether to restart.
                return recievers[0];
            }
            return menu;
        }
    }

    public class GameToMenuTransition : Transition
    {
        public GameToMenuTransition(RunningState running, MainMenuState menu)
        {
            sender = running;
            recievers = new List<State>();
            recievers.Add(menu);
        }

        public override State getNextState()
        {
            // Input is polled directly with no edge detection, so this returns the menu on every
            // call while the key is held.
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.B))
            {
                return recievers[0];
            }
            return sender;
        }
    }

    public class StartupToMenuTransition : Transition
    {
        StartupState start;
        public StartupToMenuTransition(StartupState start, MainMenuState m)
        {
            sender = start;
            this.start = start;
            recievers = new List<State>();
            recievers.Add(m);
        }

        public override State getNextState()
        {
            // Space or pad A skips the splash screens before the startup timers finish.
            if(start.isDone || Keyboard.GetState().IsKeyDown(Keys.Space) || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.A))
            {
                return recievers[0];
            }
            return start;
        }
    }
}
