/*
 * Drives running levels through the shared fixture: each test loads a level with Play, lets the
 * game step with Frames, and reads or changes game objects inside Run. The helpers find a
 * non-player entity by one of its systems, place a point along the ground beside the player, and
 * wrap an entity's physics body as the list of touched bodies that PlayerInteract.interact takes.
 * The tests cover carrying and throwing, dialog, contact punts, reloads after death or drifting
 * away, shooting, the turret, the game keys and the credits after the boss. The punt test swaps
 * Game.rand and puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Box2DX.Common;
using Box2DX.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Info;
using Moonwalk.Levels;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Moonwalk.Tests
{
    /// <summary>
    /// The jobs of a running level, driven through the systems the keys would reach.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        /// <summary>
        /// The fixture is shared by every class in the Game collection, so a level loaded or a
        /// value changed here is still there for the next test unless something resets it.
        /// </summary>
        private readonly GameFixture f;

        public PlayTests(GameFixture f)
        {
            this.f = f;
        }

        private static Ent with(string system)
        {
            // Takes the first match in the dictionary's enumeration order; First throws
            // InvalidOperationException when no non-player entity has the system.
            return Game.Ents.Values.First(e => e.hasSystem(system) && !e.isPlayer);
        }

        /// <summary>
        /// A point the given distance from the player along the planet's surface.
        /// </summary>
        private static Vector2 besideThePlayer(float distance)
        {
            Vector2 planet = Game.closestPlanetTo(Game.Player).getBody().lastPosition;
            // Unit vector from the planet's centre to the player, the local "up".
            Vector2 up = Vector2.Normalize(Game.Player.getBody().lastPosition - planet);
            // (-up.Y, up.X) is up turned a quarter turn counterclockwise, a tangent to the
            // surface; with up (0,1) and distance 2 the point lies 2 units to the player's left.
            // Because the offset is a straight tangent, larger distances rise slightly off the
            // curved ground.
            return Game.Player.getBody().lastPosition + new Vector2(-up.Y, up.X) * distance;
        }

        private static List<Body> touching(Ent e)
        {
            // interact takes the bodies the player is in contact with, so one entity's inner
            // physics body stands for touching that entity.
            return new List<Body> { e.getBody().getBody() };
        }

        [Fact]
        public void OnLevel3ThePartIsCarriedThrownAndCarriedToTheShip()
        {
            f.Play(3);
            // Thirty frames let the level settle before anything is picked up.
            f.Frames(30);
            Ent part = null;
            PlayerInteract hands = null;
            f.Run(() =>
            {
                part = with("Liftable");
                hands = (PlayerInteract)Game.Player.getSystem("PlayerInteract");
                // Interacting while touching a liftable part and holding nothing puts it in the
                // player's hands.
                hands.interact(touching(part));
                Assert.Same(part, hands.getHeldItem());
            });
            f.Frames(10);
            f.Run(() =>
            {
                // It rides above the player, on the side away from the planet.
                Vector2 planet = Game.closestPlanetTo(Game.Player).getBody().lastPosition;
                // Held above the player means farther from the planet's centre than the player is.
                Assert.True((part.getBody().lastPosition - planet).Length() > (Game.Player.getBody().lastPosition - planet).Length());
                // Interacting with nothing in contact while holding the part lets it go, and it
                // leaves with some speed.
                hands.interact(new List<Body>());
                Assert.Null(hands.getHeldItem());
            });
            f.Frames(10);
            f.Run(() =>
            {
                Assert.True(part.getBody().lastVelocity.Length() > 0.1f);
                hands.interact(touching(part));
                // With the part held again, moving the player onto the ship completes the level,
                // and within five frames the next level is current.
                Game.Player.getBody().setPosition(((Level3)Level.currentLevel).theShip.getBody().lastPosition);
            });
            f.Frames(5);
            f.Run(() => Assert.IsType<Level4>(Level.currentLevel));
        }

        [Fact]
        public void TalkingOpensTheNpcsDialogWhichInteractionAdvancesToItsEnd()
        {
            f.Play(1);
            f.Frames(5);
            f.Run(() =>
            {
                Ent npc = with("Talkable");
                Talkable talk = (Talkable)npc.getSystem("Talkable");
                PlayerInteract hands = (PlayerInteract)Game.Player.getSystem("PlayerInteract");
                // Touching a talkable NPC and interacting starts its dialog.
                hands.interact(touching(npc));
                Assert.NotNull(talk.currentDialogTextDisplay());
                Assert.False(talk.isComplete());
                // Each interaction with no body in contact steps the dialog on; texts.Count steps
                // reach its end.
                for (int i = 0; i < talk.texts.Count; i++)
                    hands.interact(new List<Body>());
                Assert.True(talk.isComplete());
            });
        }

        [Fact]
        public void DialogsWithoutAnAvatarReadFromXmlOrCentredOnTheScreenAreShown()
        {
            f.Play(1);
            f.Run(() =>
            {
                // Total time 1 s and elapsed 0.1 s per tick, so the 20 updates below add up to two
                // seconds of text display.
                GameTime tick = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.1));
                // No avatar asset is passed, which is one of the two dialog forms checked.
                DialogTextDisplay noAvatar = new DialogTextDisplay("Hello", "", "ZedFont", 25, 25, 400, 200, .05f);
                // Deserialized from XML with only some fields set; the rest keep what the
                // parameterless constructor gives them.
                DialogTextDisplay fromXml = (DialogTextDisplay)new XmlSerializer(typeof(DialogTextDisplay)).Deserialize(new StringReader(
                    "<DialogTextDisplay><Text>Hello</Text><font>ZedFont</font><avatarAsset>pixel</avatarAsset>" +
                    "<width>400</width><height>200</height><displayRate>0.05</displayRate></DialogTextDisplay>"));
                foreach (DialogTextDisplay d in new[] { noAvatar, fromXml })
                {
                    for (int i = 0; i < 20; i++)
                        d.update(tick);
                    d.render(tick);
                    Assert.True(d.isDone);
                }

                // Built directly with one text and one avatar, so index 0 is the only dialog
                // location.
                Talkable centred = new Talkable(with("Talkable"), new List<string> { "Hi" }, new List<string> { "pixel" });
                centred.dialogLocations[0] = ScreenLocation.Center;
                centred.loadAssets();
                centred.talk();
                DialogTextDisplay box = centred.currentDialogTextDisplay();
                // The box's centre, position plus half its size, must land on the screen's centre
                // in both axes.
                Assert.Equal(GameInfo.SCREENX / 2f, box.xPosition + box.width / 2);
                Assert.Equal(GameInfo.SCREENY / 2f, box.yPosition + box.height / 2);
            });
        }

        /// <summary>Gives 0.5 for every random draw, so a punt's mix of directions is fixed.</summary>
        private class HalfRandom : Random
        {
            public override double NextDouble()
            {
                return 0.5;
            }
        }

        /// <summary>
        /// Puts the chaser against the player and lets a chase state of its own meet the contact.
        /// Returns the share of the force on the player that points away from the chaser's planet.
        /// </summary>
        private float outwardShareOfThePunt(Func<Ent> chaserOf, Func<Ent, State> chaseOf)
        {
            float share = 0;
            f.Run(() =>
            {
                Ent chaser = chaserOf();
                ((Health)Game.Player.getSystem("Health")).currentHealth = 1e6f;
                // The sum of the two radii less 0.05 makes the circles overlap by 0.05, so the
                // physics step finds a contact between them.
                chaser.getBody().setPosition(besideThePlayer(Game.Player.getBody().getRadius() + chaser.getBody().getRadius() - 0.05f));
                // Finds the contact without moving anything.
                Game.physics.updateFrozen();
                // Box2DX keeps a body's accumulated force in the non-public Force field;
                // reflection is used to clear it and read it back.
                FieldInfo force = typeof(Body).GetField("Force", BindingFlags.NonPublic | BindingFlags.Instance);
                Body player = Game.Player.getBody().getBody();
                // Cleared first, so what is read after the update is only the push from the chase
                // state.
                force.SetValue(player, new Vec2(0, 0));
                // One 1/60 s tick is enough for the chase state to meet the contact and punt.
                chaseOf(chaser).update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
                Vector2 punt = ((Vec2)force.GetValue(player)).toVector2();
                // Outward direction at the chaser, from its planet's centre.
                Vector2 up = Vector2.Normalize(chaser.getBody().lastPosition - Game.closestPlanetTo(chaser).getBody().lastPosition);
                // Dot product over the punt's length is the cosine between the punt and up: 1
                // straight out, -1 straight in, 0 along the ground.
                share = Vector2.Dot(punt, up) / punt.Length();
            });
            return share;
        }

        [Fact]
        public void TheEnemyPuntsThePlayerMostlyRadiallyAndTheBossAwayFromThePlanet()
        {
            // Kept so the real random source can be restored for later tests whatever happens.
            Random random = Game.rand;
            try
            {
                // With every draw fixed, the punt's direction is the same on every run.
                Game.rand = new HalfRandom();
                f.Play(2);
                // The enemy, a little higher than the player beside it, punts it down.
                Assert.InRange(Math.Abs(outwardShareOfThePunt(() => with("Enemy"), e => new WalkToPlayer(e, false))), 0.9f, 1f);
                f.Play(6);
                // The boss's share keeps its sign: it must push the player away from its planet,
                // not toward it.
                Assert.InRange(outwardShareOfThePunt(() => ((SunBoss)Level.currentLevel).boss, e => new BossWalk(e, false)), 0.9f, 1f);
            }
            finally
            {
                Game.rand = random;
            }
        }

        [Fact]
        public void AnEnemyChasesAndHurtsThePlayerAndADeadPlayerReloadsTheLevel()
        {
            f.Play(2);
            Level before = null;
            Health health = null;
            f.Run(() =>
            {
                before = Level.currentLevel;
                health = (Health)Game.Player.getSystem("Health");
                Ent enemy = with("Enemy");
                // Two units along the ground from the player, close enough for the enemy to reach
                // it.
                enemy.getBody().setPosition(besideThePlayer(2));
            });
            // Up to 60 batches of 10 frames, stopping as soon as the player's health drops below
            // its maximum.
            for (int i = 0; i < 60 && health.currentHealth >= health.maxHealth; i++)
                f.Frames(10);
            f.Run(() =>
            {
                Assert.True(health.currentHealth < health.maxHealth);
                // Zero health counts as death, which reloads the level.
                health.currentHealth = 0;
            });
            // Ninety frames give the reload time to finish.
            f.Frames(90);
            f.Run(() =>
            {
                // A new Level2 instance shows the level was reloaded, not left as it was.
                Assert.NotSame(before, Level.currentLevel);
                Assert.IsType<Level2>(Level.currentLevel);
            });
        }

        [Fact]
        public void DriftingOutOfSignalRangeReloadsTheLevel()
        {
            f.Play(1);
            Level before = null;
            f.Run(() =>
            {
                before = Level.currentLevel;
                Ent planet = Game.closestPlanetTo(Game.Player);
                // Forty units above the planet's surface is out of signal range, and the level is
                // reloaded within three frames.
                Game.Player.getBody().setPosition(planet.getBody().lastPosition + new Vector2(0, planet.getBody().getRadius() + 40));
            });
            f.Frames(3);
            f.Run(() =>
            {
                Assert.NotSame(before, Level.currentLevel);
                Assert.IsType<Level1>(Level.currentLevel);
            });
        }

        [Fact]
        public void BulletsHurtAnEnemyUntilItDiesAndReleasesWhatItCarries()
        {
            f.Play(2);
            Ent enemy = null;
            Health health = null;
            Weapon weapon = null;
            List<Ent> carried = null;
            bool hurt = false;
            f.Run(() =>
            {
                enemy = with("Enemy");
                health = (Health)enemy.getSystem("Health");
                // What the enemy carries is recorded before death, since afterwards it must be
                // back in the world.
                carried = ((EntReleaser)enemy.getSystem("EntReleaser")).aggregates.Select(a => a.ent).ToList();
                weapon = (Weapon)Game.Player.getSystem("Weapon");
                // Aims the player's weapon at this enemy for the shots below.
                weapon.target(enemy);
                // The enemy hits back; the player is kept alive for the length of the fight.
                ((Health)Game.Player.getSystem("Health")).currentHealth = 1e6f;
            });
            float start = health.currentHealth;
            // Up to 400 single-frame rounds, ending once the enemy's ID is among the dead.
            for (int i = 0; i < 400 && !Game.deadEnts.Contains(enemy.ID); i++)
            {
                f.Run(() =>
                {
                    // Held beside the player, so every shot can land.
                    enemy.getBody().setPosition(besideThePlayer(3));
                    weapon.shoot();
                    // Any drop below the starting health is remembered across the rounds.
                    hurt |= health.currentHealth < start;
                });
                f.Frames(1);
            }
            // Two more frames let the dead enemy be removed and what it carried be released.
            f.Frames(2);
            f.Run(() =>
            {
                Assert.True(hurt);
                Assert.Contains(enemy.ID, Game.deadEnts);
                Assert.DoesNotContain(enemy, Game.Ents.Values);
                Assert.NotEmpty(carried);
                Assert.All(carried, e => Assert.Contains(e, Game.Ents.Values));
            });
        }

        [Fact]
        public void TheTurretFiresAtAnEnemyInsideItsRadiusAndAtNoneOutsideIt()
        {
            f.Play(4);
            Ent turret = null, enemy = null;
            Vector2 along = Vector2.Zero;
            f.Run(() =>
            {
                turret = with("WeaponController");
                enemy = with("Enemy");
                ((Health)enemy.getSystem("Health")).currentHealth = 1e6f;
                ((Health)Game.Player.getSystem("Health")).currentHealth = 1e6f;
                // Outward direction at the turret; along is its tangent, the line the enemy is
                // held on.
                Vector2 up = Vector2.Normalize(turret.getBody().lastPosition - Game.closestPlanetTo(turret).getBody().lastPosition);
                along = new Vector2(-up.Y, up.X);
            });
            // Read once: the enemy is later placed at half and at twice this distance.
            float radius = ((WeaponController)turret.getSystem("WeaponController")).targetingRadius;
            // Held at a distance from the turret for a second; returns the bullets fired meanwhile.
            System.Func<float, List<Ent>> holdEnemyAt = distance =>
            {
                // IDs present before the hold, so only bullets made during it are counted.
                HashSet<int> before = new HashSet<int>(Game.Ents.Keys);
                List<Ent> fired = new List<Ent>();
                for (int i = 0; i < 60; i++)
                {
                    f.Run(() =>
                    {
                        enemy.getBody().setPosition(turret.getBody().lastPosition + along * distance);
                        // A bullet stays in Ents for several frames; the Contains check counts
                        // each one once.
                        fired.AddRange(Game.Ents.Values.Where(e => e.name == "Bullet" && !before.Contains(e.ID) && !fired.Contains(e)));
                    });
                    f.Frames(1);
                }
                return fired;
            };

            List<Ent> inside = holdEnemyAt(radius * 0.5f);
            Assert.NotEmpty(inside);
            // A cosine above 0.9 means each bullet flew within about 26 degrees of the direction
            // toward the enemy.
            Assert.All(inside, b => Assert.True(Vector2.Dot(Vector2.Normalize(b.getBody().lastVelocity), along) > 0.9f));
            // At twice the targeting radius the enemy is out of reach and nothing is fired.
            Assert.Empty(holdEnemyAt(radius * 2));

            // A target killed inside the radius is let go: nothing is fired at where it was.
            Assert.NotEmpty(holdEnemyAt(radius * 0.5f));
            f.Run(() => enemy.die());
            f.Frames(2);
            HashSet<int> earlier = null;
            // Taken two frames after the death, so bullets already in flight are not counted
            // against the turret.
            f.Run(() => earlier = new HashSet<int>(Game.Ents.Keys));
            f.Frames(60);
            f.Run(() => Assert.DoesNotContain(Game.Ents.Values, e => e.name == "Bullet" && !earlier.Contains(e.ID)));
        }

        [Fact]
        public void TheGameKeysMoveOnReloadSwitchBloomOpenTheOptionsAndLeaveForTheMenu()
        {
            f.Play(1);
            Level level2 = null;
            // Z moves on to the next level.
            f.Tap(Keys.Z);
            f.Run(() => level2 = Level.currentLevel);
            Assert.IsType<Level2>(level2);
            // R reloads the current level as a new instance of the same type.
            f.Tap(Keys.R);
            f.Run(() =>
            {
                Assert.IsType<Level2>(Level.currentLevel);
                Assert.NotSame(level2, Level.currentLevel);
            });

            bool bloom = GameInfo.BLOOM_ACTIVE;
            // B toggles bloom; pressed twice it is back where it started.
            f.Tap(Keys.B);
            Assert.NotEqual(bloom, GameInfo.BLOOM_ACTIVE);
            f.Tap(Keys.B);
            Assert.Equal(bloom, GameInfo.BLOOM_ACTIVE);

            Window before = null;
            // The window found before O is kept to show that O opens a different one.
            f.Run(() => before = GameFixture.OptionsWindow());
            f.Tap(Keys.O);
            f.Run(() =>
            {
                Assert.True(Game.paused);
                Assert.NotSame(before, GameFixture.OptionsWindow());
                // Closed so the open window does not get in the way of the keys that follow.
                GameFixture.OptionsWindow().Close();
            });

            f.Tap(Keys.Escape);
            f.Run(() => Assert.IsType<MainMenuState>(Game.gameStates.CurrentState));
            // Back to a running game, since the fixture is shared with the following tests.
            f.EnterRunning();
        }

        [Fact]
        public void KillingTheSunBossWinsAndLeadsToTheCreditsWhereTheNamesOrbit()
        {
            f.Play(6);
            f.Run(() => ((SunBoss)Level.currentLevel).boss.die());
            // Five frames let the level register the win.
            f.Frames(5);
            f.Run(() => Assert.True(((SunBoss)Level.currentLevel).levelWon));
            // 620 frames carry the game from the win to the credits.
            f.Frames(620);
            Ent name = null;
            Vector2 start = Vector2.Zero;
            f.Run(() =>
            {
                Assert.IsType<Credits>(Level.currentLevel);
                // A credit name is an entity with both a Kepler orbit and a help overlay.
                name = Game.Ents.Values.First(e => e.hasSystem("KeplerOrbit") && e.hasSystem("HelpOverlay"));
                start = name.getBody().lastPosition;
            });
            f.Frames(60);
            f.Run(() =>
            {
                // The name goes round the origin: it moves along its orbit, not away from it.
                Vector2 now = name.getBody().lastPosition;
                Assert.True((now - start).Length() > 0.1f);
                // Over one second the distance from the origin may change by less than a quarter
                // of the distance moved; moving 1 unit, the radius may change by at most 0.25.
                Assert.True(System.Math.Abs(now.Length() - start.Length()) < 0.25f * (now - start).Length());
            });
        }
    }
}
