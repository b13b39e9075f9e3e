/*
 * Chase state for an enemy Ent. It walks the enemy around its closest planet toward the player,
 * jumps when the player is airborne, and damages and knocks back the player on contact. The walk
 * direction comes from the sign of the player's offset along the planet's tangent at the enemy. A
 * 750 ms cooldown timer limits contact hits, and WalkToPlayerTransition returns to Wander once the
 * player leaves aggro range.
 */
using System;
using System.Collections.Generic;

using Moonwalk;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Box2DX.Dynamics;

namespace Moonwalk
{
    public class WalkToPlayer: State
    {
        private Timer hitTimer;
        public Ent parent;
        public Enemy enemySys;
        private bool hasWalked = false;
        public bool alwayswalks = false;
        public WalkToPlayer(Ent p, bool alwayswalks)
        {
            parent = p;
            // The Ent must already carry an Enemy system, whose attackSpeed, damage and puntForce
            // drive this state.
            enemySys = ((Enemy)parent.getSystem("Enemy"));
            this.alwayswalks = alwayswalks;
        }

        public override void enter(State sender)
        {
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            walker.walkForce = enemySys.attackSpeed;

            // Arriving from Wander clears hasWalked, so a fresh walk command is issued on the next
            // update.
            if (sender is Wander)
                hasWalked = false;
        }

        public override void render(GameTime delta)
        {
        }

        public override void update(GameTime delta)
        {
            Ent planet = Game.closestPlanetTo(parent);
            PlanetWalker walker = (PlanetWalker)parent.getSystem("PlanetWalker");
            Vector2 planetToPlayer = (Game.Player.getBody().getPosition() - planet.getBody().getPosition());
            Vector2 planetToParent = parent.getBody().getPosition() - planet.getBody().getPosition();
            // Rotating the planet-to-enemy vector by 90 degrees gives the tangent; a positive dot
            // product with the planet-to-player vector puts the player on the walkRight side.
            Vector2 tangentToPlanet = new Vector2(-1 * planetToParent.Y, planetToParent.X);
            // Without alwayswalks the walk command is issued once per entry; with it, the command
            // is reissued on every grounded frame.
            if (!hasWalked || (alwayswalks && !walker.inAir))
            {
                if (Vector2.Dot(planetToPlayer, tangentToPlanet) > 0)
                {
                    walker.walkRight();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH", new object[] { false }));
                    if (((PlanetWalker)Game.Player.getSystem("PlanetWalker")).inAir)
                    {
                        walker.jump();
                        parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Jump" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Run" }));
                    }
                }
                else
                {
                    walker.walkLeft();
                    parent.sendMessage(new Message(enemySys, "AnimationSystem", "DirectionH", new object[] { true }));
                    if (((PlanetWalker)Game.Player.getSystem("PlanetWalker")).inAir)
                    {
                        walker.jump();
                        parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Jump" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(enemySys, "AnimationSystem", "AnimationType", new object[] { "Run" }));
                    }
                }
                hasWalked = true;
            }

            //Attacking
            bool tobehit = false;
            // Any Player Ent among the overlapping bodies counts as a hit.
            foreach (Ent tohurt in listenHits())
            {
                if (tohurt.isPlayer)
                    tobehit = true;
            }
            // The timer exists only after a hit and is cleared once it fires, so at most one hit
            // lands per 750 ms.
            if (hitTimer != null)
            {
                hitTimer.increment(delta);
                if (hitTimer.hasTriggered())
                {
                    hitTimer = null;
                }
            }
            if (tobehit && hitTimer == null)
            {
                hitTimer = new Timer(750, TimerType.Milliseconds);
                Vector2 towardAway = tangentToPlanet;
                towardAway.Normalize();
                Vector2 towardPlanet = planetToParent;
                towardPlanet.Normalize();
                // planetToPlayer - planetToParent is the enemy-to-player vector. When its dot
                // product with the unnormalized outward vector falls below -0.2, the player lies
                // planetward of the enemy and the radial push is turned inward.
                if (Vector2.Dot((planetToPlayer - planetToParent), planetToParent) < -.2)
                    towardPlanet *= -1;
                // The tangential push is flipped toward the player's side, using the same test as
                // the walk direction.
                if (Vector2.Dot(planetToPlayer, tangentToPlanet) < 0)
                    towardAway *= -1;
                puntPlayer(towardAway, towardPlanet);
                Health health = (Health)Game.Player.getSystem("Health");
                health.damage(enemySys.damage);
            }
        }

        public System.Collections.Generic.List<Ent> listenHits()
        {
            // Bodies without user data are skipped; the rest are returned as their Ents.
            List<Body> hits = Game.physics.collisionsOf(parent.getBody());
            List<Ent> ents = new List<Ent>();
            foreach (Body b in hits)
            {
                Ent e;
                e = (Ent)b.GetUserData();
                if (e != null)
                {
                    ents.Add(e);
                }
            }
            return ents;
        }

        public void puntPlayer(Vector2 vec1, Vector2 vec2)
        {
            // Random weights, below 0.25 for the tangent and below 1 for the radial vector, make
            // the punt mostly radial. For example, 0.1 and 0.8 give a direction about 7 degrees
            // off radial, which is then normalized and scaled by puntForce.
            Vector2 vec = Vector2.Multiply(vec1, (float)(Game.rand.NextDouble() / 4)) + Vector2.Multiply(vec2, (float)(Game.rand.NextDouble()));
            vec.Normalize();
            Game.Player.getBody().applyForce(vec *  enemySys.puntForce);
        }

        public override void exit()
        {
        }
    }
}
