/*
 * Checks level content and play through the shared game: a map built by the content step read back
 * through the game's reader, the full level sequence with its entities, an ent without a body
 * joining and dying, winning a level by collecting its part and reaching the ship, and the dust a
 * walking player raises.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Moonwalk.Levels;
using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture f;

        public LevelTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void AMapBuiltByTheContentStepLoadsThroughTheGamesReader()
        {
            f.Run(() =>
            {
                // A new ContentManager over the game's services keeps its own cache, so the map is
                // read through the reader rather than handed back from the game's already loaded
                // assets.
                ContentManager content = new ContentManager(Game.contentManager.ServiceProvider, "Content");
                Map map = content.Load<Map>("Maps/level1");
                Assert.Contains(map.definedEnts, e => e.isPlayer);
                Assert.Contains(map.definedEnts, e => e.isPlanet);
                Assert.Contains(map.definedEnts, e => e.name == "Ship");
                Assert.NotNull(map.scrollingBackground);
            });
        }

        [Fact]
        public void EveryLevelLoadsItsMapAndFindsItsEntitiesThenTheGameWrapsToLevel1()
        {
            // The final Level1 checks that nextLevel after Credits wraps round to the start.
            string[] order = { "Level1", "Level2", "Level3", "Level4", "Level5", "SunBoss", "Credits", "Level1" };
            f.Run(() =>
            {
                Level.restartGame();
                for (int i = 0; i < order.Length; i++)
                {
                    if (i > 0)
                        Level.nextLevel();
                    Level level = Level.currentLevel;
                    Assert.Equal(order[i], level.GetType().Name);
                    Assert.NotNull(Game.Player);
                    Assert.NotEmpty(Game.Planets);
                    foreach (string name in new[] { "theShip", "thePart", "boss" })
                    {
                        // Fields are looked up by name, so a level that lacks one is skipped;
                        // Credits is exempt even if it declares them.
                        if (level.GetType().GetField(name) != null && !(level is Credits))
                            Assert.True(field(level, name) != null, order[i] + " lacks " + name);
                    }
                }
            });
        }

        [Fact]
        public void AnEntDefinedWithoutABodyJoinsTheGameAndDiesReleasingNothing()
        {
            f.Play(1);
            f.Run(() =>
            {
                EntDefinition definition = new EntDefinition();
                definition.name = "marker";
                // EntReleaser is the only system, so the ent gets no physics body.
                definition.systems = new List<system> { new EntReleaser() };
                Ent marker = definition.makeEnt(new Vector2(1, 1));
                Game.addEnt(marker);
                // Adds and deaths only show in Game.Ents after add_remove_ents, which is why each
                // step is followed by it.
                Game.add_remove_ents();
                Assert.Contains(marker, Game.Ents.Values);
                marker.die();
                Game.add_remove_ents();
                Assert.DoesNotContain(marker, Game.Ents.Values);
            });
        }

        private static object field(object o, string name)
        {
            return o.GetType().GetField(name).GetValue(o);
        }

        /// <summary>
        /// Touching the part collects it; then touching the ship moves on to the next level.
        /// </summary>
        private void collectThePartAndReachTheShip(int level, string next)
        {
            f.Play(level);
            Ent part = null, ship = null;
            f.Run(() =>
            {
                part = (Ent)field(Level.currentLevel, "thePart");
                ship = (Ent)field(Level.currentLevel, "theShip");
                // The part is moved onto the player, and five frames give the collision time to
                // collect it.
                part.getBody().setPosition(Game.Player.getBody().lastPosition);
            });
            f.Frames(5);
            f.Run(() =>
            {
                Assert.True((bool)field(Level.currentLevel, "partCollected"));
                Assert.DoesNotContain(part, Game.Ents.Values);
                Game.Player.getBody().setPosition(ship.getBody().lastPosition);
            });
            f.Frames(5);
            // The level must have moved on to the named one within five frames of the player
            // reaching the ship.
            f.Run(() => Assert.Equal(next, Level.currentLevel.GetType().Name));
        }

        [Fact]
        public void Level1IsWonByCollectingThePartThenTouchingTheShip()
        {
            collectThePartAndReachTheShip(1, "Level2");
        }

        [Fact]
        public void Level4IsWonByCollectingThePartThenTouchingTheShip()
        {
            collectThePartAndReachTheShip(4, "Level5");
        }

        [Fact]
        public void WalkingRaisesDust()
        {
            f.Play(1);
            PlanetWalker walker = null;
            f.Run(() => walker = (PlanetWalker)Game.Player.getSystem("PlanetWalker"));
            // 30 idle frames let the player settle before walking starts.
            f.Frames(30);
            for (int i = 0; i < 10; i++)
            {
                f.Run(() => walker.walkRight());
                f.Frames(1);
            }
            // Particles are summed over every emitter of the dust effect.
            f.Run(() => Assert.True(walker.dust.getEffect().Sum(emitter => emitter.ActiveParticlesCount) > 0));
            // Standing still, the dust dies away.
            f.Frames(60);
            f.Run(() => Assert.Equal(0, walker.dust.getEffect().Sum(emitter => emitter.ActiveParticlesCount)));
        }
    }
}
