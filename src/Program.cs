/*
 * Creates the Game, stores it in Program.game for global access, runs it, and disposes it on exit.
 */
using System;

namespace Moonwalk
{
    static class Program
    {
        public static Game game;

        [STAThread]
        static void Main(string[] args)
        {
            using (Game g = new Game())
            {
                game = g;
                game.Run();
            }
        }
    }
}
