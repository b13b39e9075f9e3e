using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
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

        [Fact]
        public void ABodyPulledByAPlanetComesToRestOnItsSurfaceTouchingIt()
        {
            f.Run(() =>
            {
                PhysicsManager levelPhysics = Game.physics;
                List<Ent> levelPlanets = Game.Planets;
                try
                {
                    Game.physics = new PhysicsManager(new Vector2(1000, 1000));
                    Game.Planets = new List<Ent>();
                    Ent planet = new Ent("planet");
                    PhysBody ground = new PhysBody(planet, Vector2.Zero, 5f, 0f);
                    planet.addSystem(ground);
                    GravityField field = new GravityField(planet, GravityField.CONSTANT, 10f, false);
                    planet.addSystem(field);
                    Game.Planets.Add(planet);

                    Ent ball = new Ent("ball");
                    PhysBody body = new PhysBody(ball, new Vector2(0, 8), 0.5f, 1f);
                    ball.addSystem(body);
                    Game.physics.add(body);

                    GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
                    for (int i = 0; i < 600; i++)
                    {
                        ball.update(step);
                        planet.update(step);
                        Game.physics.update(step);
                    }
                    ball.update(step);

                    Assert.Equal(5.5f, body.lastPosition.Length(), 1);
                    Assert.True(body.lastVelocity.Length() < 0.01f);
                    Assert.Contains(ground.getBody(), Game.physics.collisionsOf(body));
                    Assert.True(Game.physics.collides(body, ground));
                }
                finally
                {
                    Game.physics = levelPhysics;
                    Game.Planets = levelPlanets;
                }
            });
        }
    }
}
