/*
 * RunningState is the in-game state. enter unpauses the game and exit pauses it. update always
 * refreshes the camera and its transform, runs the simulation only while unpaused, and always
 * applies queued entity changes and updates the background, editor, goals and GUI. render draws
 * the world in camera space, then the level, goals, GUI and editor in screen space.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Moonwalk.Info;
using Moonwalk.Levels;

namespace Moonwalk
{
    public class RunningState : State
    {
        public override void enter(State fromState)
        {
            Game.paused = false;
        }

        public override void exit()
        {
            Game.paused = true;
        }

        public override void update(GameTime gameTime)
        {
            Game.cameraController.update(gameTime);
            Game.transform = Game.camera.ViewTransformationMatrix();
            
            // Entities, physics, input, particles, the level and bloom freeze while paused, for
            // example while the options window is open.
            if (!Game.paused)
            {
                Game.update_ents(gameTime);
                Game.physics.update(gameTime);
                Game.input.update(gameTime);
                Game.pfxManager.update(gameTime);
                Level.currentLevel.update(gameTime);
                if (GameInfo.BLOOM_ACTIVE)
                    Game.bloom.Update(gameTime);
            }
            
            // Runs after update_ents so changes requested during the loop take effect at frame
            // end, even while paused.
            Game.add_remove_ents();
            Game.scrollingBackground.update(gameTime);
            Game.mapEditor.update(gameTime);
            Game.goalManager.update(gameTime);

            Game.guiManager.Update(gameTime);
        }

        public override void render(GameTime gameTime)
        {
            Game.scrollingBackground.render(gameTime);
            // Entities and deferred systems draw inside this camera-transformed batch, so
            // render_ents must stay between this Begin and End.
            Game.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, transformMatrix: Game.transform);
            Game.render_ents(gameTime);
            Game.spriteBatch.End();
            Game.pfxManager.render(gameTime);
            Game.physics.render();
            Game.cameraController.render(gameTime);
            // A second batch without the transform lets the level draw in screen coordinates.
            Game.spriteBatch.Begin();
            Level.currentLevel.render(gameTime);
            Game.spriteBatch.End();
            Game.goalManager.render(gameTime);
            Game.guiManager.Draw(gameTime);
            Game.mapEditor.render(gameTime);
        }
    }
}
