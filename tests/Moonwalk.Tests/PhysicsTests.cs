/*
 * Tests the physics layer in a world of its own: gravity bringing a body to rest on a planet,
 * which categories collide, the planet constraint's pull and its inward-only stop, and a body
 * keeping its angle and category through a mass change and a serialize round trip. Each test swaps
 * in a fresh 1000 by 1000 PhysicsManager and an empty planet list, steps bodies by hand with a
 * fixed 1/60 s time, and puts the level's world back afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moonwalk.Info;
using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class PhysicsTests
    {
        private readonly GameFixture f;

        public PhysicsTests(GameFixture f)
        {
            this.f = f;
        }

        /// <summary>
        /// Each update advances 1/60 s with zero total time, the same for every call.
        /// </summary>
        private static readonly GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        /// <summary>Runs the action with a physics world and planet list of its own.</summary>
        private void inAWorldOfItsOwn(Action action)
        {
            f.Run(() =>
            {
                // The level's world and planets are restored in finally even when the action fails
                // an assertion.
                PhysicsManager levelPhysics = Game.physics;
                List<Ent> levelPlanets = Game.Planets;
                try
                {
                    Game.physics = new PhysicsManager(new Vector2(1000, 1000));
                    Game.Planets = new List<Ent>();
                    action();
                }
                finally
                {
                    Game.physics = levelPhysics;
                    Game.Planets = levelPlanets;
                }
            });
        }

        /// <summary>A static planet of radius 5 at the origin.</summary>
        private static Ent planet()
        {
            Ent planet = new Ent("planet");
            planet.addSystem(new PhysBody(planet, Vector2.Zero, 5f, 0f));
            Game.Planets.Add(planet);
            return planet;
        }

        [Fact]
        public void ABodyPulledByAPlanetComesToRestOnItsSurfaceTouchingIt()
        {
            inAWorldOfItsOwn(() =>
            {
                Ent planet = PhysicsTests.planet();
                PhysBody ground = planet.getBody();
                GravityField field = new GravityField(planet, GravityField.CONSTANT, 10f, false);
                planet.addSystem(field);

                Ent ball = new Ent("ball");
                // The ball, radius 0.5, starts 3 units above the planet's surface at 5.
                PhysBody body = new PhysBody(ball, new Vector2(0, 8), 0.5f, 1f);
                ball.addSystem(body);
                Game.physics.add(body);

                // 600 steps of 1/60 s give ten seconds of simulated time; each step updates the
                // ents before the physics world.
                for (int i = 0; i < 600; i++)
                {
                    ball.update(step);
                    planet.update(step);
                    Game.physics.update(step);
                }
                // One more ent update follows the last physics step before lastPosition and
                // lastVelocity are read.
                ball.update(step);

                // Resting means the centre distance equals the planet's radius 5 plus the ball's
                // 0.5.
                Assert.Equal(5.5f, body.lastPosition.Length(), 1);
                Assert.True(body.lastVelocity.Length() < 0.01f);
                Assert.Contains(ground.getBody(), Game.physics.collisionsOf(body));
                Assert.True(Game.physics.collides(body, ground));
            });
        }

        [Fact]
        public void NpcsAndSensorsPassThroughTheirOwnKindAndNpcsThroughEnemiesWhileBothTouchTheGround()
        {
            inAWorldOfItsOwn(() =>
            {
                Func<ushort, float, float, PhysBody> body = (category, x, y) =>
                {
                    Ent e = new Ent();
                    // Only sensor-category bodies are made sensors, and each body's mask comes
                    // from getMaskBits of its category.
                    PhysBody b = new PhysBody(e, new Vector2(x, y), 0.5f, 1f, category == WorldInfo.SENSOR_MASK, false,
                        category, WorldInfo.getMaskBits(category));
                    e.addSystem(b);
                    return b;
                };
                // Each overlaps its neighbour; only the first of a pair overlaps the ground.
                PhysBody ground = body(WorldInfo.GROUND_MASK, 0, 0);
                // Radii are 0.5, so centres under 1 apart overlap: npc and enemy are 0.6 apart,
                // but the enemy is 1.4 from the ground; otherNpc is 0.7 from npc and about 1.06
                // from the ground.
                PhysBody npc = body(WorldInfo.NPC_MASK, 0.8f, 0), enemy = body(WorldInfo.ENEMY_MASK, 1.4f, 0);
                PhysBody otherNpc = body(WorldInfo.NPC_MASK, 0.8f, 0.7f);
                PhysBody sensor = body(WorldInfo.SENSOR_MASK, -0.8f, 0), otherSensor = body(WorldInfo.SENSOR_MASK, -1.4f, 0);
                // updateFrozen works out contacts without moving any body.
                Game.physics.updateFrozen();

                Assert.True(Game.physics.collides(npc, ground));
                Assert.True(Game.physics.collides(sensor, ground));
                Assert.False(Game.physics.collides(npc, enemy));
                Assert.False(Game.physics.collides(npc, otherNpc));
                Assert.False(Game.physics.collides(sensor, otherSensor));
            });
        }

        [Fact]
        public void APlanetConstraintPullsByTheCubeOfTheExcessAndStopsOnlyInwardMotionUpClose()
        {
            inAWorldOfItsOwn(() =>
            {
                planet();
                Ent probe = new Ent("probe");
                PhysBody body = new PhysBody(probe, new Vector2(0, 5.2f), 0.1f, 1f);
                probe.addSystem(body);
                PlanetConstraint constraint = new PlanetConstraint();
                constraint.constraintDistance = 1;
                constraint.constraintForce = 1;
                constraint.maxRadialVelocity = 100;
                constraint.setParent(probe);
                probe.addSystem(constraint);

                // 0.2 above the surface, under half the constraint distance.
                foreach (float outward in new[] { 2f, -2f })
                {
                    body.setVelocity(new Vector2(0, outward));
                    body.update(step);
                    constraint.update(step);
                    // Outward velocity 2 is kept, and inward -2 is cut to 0.
                    Assert.Equal(Math.Max(outward, 0), body.getBody().GetLinearVelocity().Y, 3);
                }

                // 1.5 above the surface: 0.5 past the constraint distance, pulled by 0.5 cubed.
                body.setPosition(new Vector2(0, 6.5f));
                body.setVelocity(Vector2.Zero);
                body.update(step);
                constraint.update(step);
                Game.physics.update(step);
                // The expected velocity is the 0.125 pull applied over one 1/60 s step, about
                // -0.00208.
                Assert.Equal(-0.125f / 60, body.getBody().GetLinearVelocity().Y, 4);
            });
        }

        [Fact]
        public void ABodyKeepsItsRotationWhenItsMassChangesAndItsCategoryThroughACopy()
        {
            inAWorldOfItsOwn(() =>
            {
                Ent wheel = new Ent("wheel");
                PhysBody body = new PhysBody(wheel, new Vector2(0, 8), 0.5f, 1f);
                wheel.addSystem(body);
                // Turned by the world, not by setAngle.
                body.getBody().SetXForm(body.getBody().GetPosition(), 1f);
                // After setMass both the angle read from the body and the stored body_angle must
                // still be 1.
                body.setMass(2f, 0.5f);
                Assert.Equal(1f, body.getAngle(), 3);
                Assert.Equal(1f, body.body_angle, 3);

                Ent shot = new Ent("Bullet");
                shot.addSystem(new PhysBody(shot, new Vector2(3, 0), .1f, .01f, true, false,
                    WorldInfo.SENSOR_MASK, WorldInfo.getMaskBits(WorldInfo.SENSOR_MASK)));
                // The bullet goes through SerializeEnt and loadEntFromSource, and the copy must
                // keep the sensor category.
                Ent copy = Game.fileSystem.loadEntFromSource(Game.fileSystem.SerializeEnt(new EntDefinition(shot, "", false, Vector2.Zero)));
                Assert.Equal(WorldInfo.SENSOR_MASK, copy.getBody().categoryBits);
            });
        }
    }
}
