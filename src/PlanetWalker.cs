/*
 * Moves an entity over the surface of whichever planet is closest to it by applying forces rather
 * than setting positions. Walking, jumping, falling and stopping each take their force direction
 * from getWalkForce. getWalkForce raycasts from the walker toward the planet centre and, as a side
 * effect, updates inAir. A keyboard-controlled walker reads keyboard and gamepad input on every
 * update and picks the matching animation. AI states call walkRight, walkLeft and fall themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Box2DX.Collision;
using Box2DX.Common;
using System.Xml;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
    [System.Xml.Serialization.XmlRoot(IsNullable = true,
        ElementName = "PlanetWalker", Namespace = null)]
    public class PlanetWalker : system
    {
        Ent parent = null;
        public bool controlledByKeyboard;
        bool init = false;
        public float maxSpeed;
        public float walkForce;
        public float jumpForce;
        /// <summary>
        /// Runs for 150 ms after a Throw action resets it; until it triggers, update keeps
        /// requesting the Throw animation.
        /// </summary>
        Timer throwCoolDown = new Timer(150, TimerType.Milliseconds);

        [XmlIgnore]
        Timer jumpTimer = null;
        [XmlIgnore]
        float maxJumpTime = 200; //how long the player can charge their jump
        [XmlIgnore]
        float jumpDecayFactor = 200; //how much your jump decays
        bool lastWalkDirection; //true is right, false is left
        /// <summary>
        /// Written by getWalkForce whenever it finds a planet, so it reflects the most recent force
        /// query.
        /// </summary>
        public bool inAir = false; //whether the person is in the air or not
        public bool holding = false;

        public PEffect dust;

        public override string getType()
        {
            return "PlanetWalker";
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; parent is then supplied through setParent
        /// and dust through loadAssets.
        /// </summary>
        public PlanetWalker()
        {

        }
        public PlanetWalker(Ent p, bool controlled, float maxSpeed, float walkForce, float jumpForce)
        {
            parent = p;
            controlledByKeyboard = controlled;
            this.maxSpeed = maxSpeed;
            this.walkForce = walkForce;
            this.jumpForce = jumpForce;
        }
        public override void update(GameTime delta)
        {
            if (controlledByKeyboard)
            {
                if (jumpTimer != null)
                {
                    jumpTimer.increment(delta);
                }
                checkKeyState();
                // Adds the nearest planet's latest change in orbital velocity to the walker, so
                // the walker is carried along as the planet's orbit changes its speed. Planets
                // without KeplerOrbit are skipped.
                KeplerOrbit k = (KeplerOrbit)Game.closestPlanetTo(parent).getSystem("KeplerOrbit");
                if (k != null)
                {
                    Vec2 playerVel = parent.getBody().getBody().GetLinearVelocity();
                    parent.getBody().getBody().SetLinearVelocity(playerVel + k.lastDeltaLinearVelocity.toVec2());
                }
            }

            if (!init)
            {
                Game.pfxManager.addEffect(dust);
            }
            else
            {
                init = true;
            }
            if (!throwCoolDown.hasTriggered())
            {
                parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Throw" }));

            }
            throwCoolDown.increment(delta);
        }
        /// <summary>
        /// Uses the 'D' direction from getWalkForce, scaled by walkForce. The Walk action is sent
        /// only while grounded.
        /// </summary>
        public void walkRight()
        {
            lastWalkDirection = true;
            parent.getBody().applyForce(walkForce * getWalkForce('D'));
            triggerDust();
            if (!inAir)
                parent.sendMessage(new Message(this, null, "Action", new Object[] { "Walk" }));
        }
        public void walkLeft()
        {
            lastWalkDirection = false;
            parent.getBody().applyForce(walkForce * getWalkForce('A'));
            triggerDust();
            if (!inAir)
                parent.sendMessage(new Message(this, null, "Action", new Object[] { "Walk" }));
        }
        /// <summary>
        /// Holding jump calls this every frame. On the ground the timer is recreated on each call,
        /// so the charge restarts until the walker leaves the surface. In the air the existing
        /// timer keeps running and the upward force fades.
        /// </summary>
        public void jump()
        {
            if (!inAir)
            {
                jumpTimer = new Timer(maxJumpTime, TimerType.Milliseconds);
            }
            if (jumpTimer != null)
            {
                if (jumpTimer.getTime() == 0)
                {
                    triggerJumpDust();
                    parent.sendMessage(new Message(this, null, "Action", new Object[] { "Jump" }));
                }
                if (jumpTimer.hasTriggered())
                {
                    jumpTimer = null;
                }
                else
                {
                    parent.getBody().applyForce(jumpForce 
                        * (1 - (jumpTimer.getTime() / jumpDecayFactor))
                        * getWalkForce('W'));
                }
            }
        }
        public void fall()
        {
            // Pushes toward the planet centre with jumpForce, weakened with distance by
            // getWalkForce's damping.
            parent.getBody().applyForce(jumpForce * getWalkForce('S'));
        }
        public void stop()
        {
            // Damps against the world velocity, not the velocity relative to the planet; a
            // velocity of (2, 0) gives a force of (-10, 0).
            parent.getBody().applyForce(-5 * parent.getBody().getVelocity());
        }
        void checkKeyState()
        {
            KeyboardState state = Keyboard.GetState();
            int direction;

            // Weapon direction is 0 after walking right and 1 after walking left.
            if (lastWalkDirection)
            {
                direction = 0;
            }
            else
            {
                direction = 1;
            }
            parent.sendMessage(new Message(this, "Weapon", "Direction",
                new Object[] { direction }));

            Ent planet = Game.closestPlanetTo(parent);

            GamePadState padState = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.IndependentAxes);
            // Jump takes precedence over fall, and right over left. With no horizontal input the
            // walker is slowed by stop.
            if (state.IsKeyDown(KeyMap.Jump) || padState.IsButtonDown(Buttons.A))
            {
                jump();
            }
            else if (state.IsKeyDown(KeyMap.Fall) || padState.DPad.Down == ButtonState.Pressed)
            {
                fall();
            }
            if (state.IsKeyDown(KeyMap.Right) || padState.DPad.Right == ButtonState.Pressed)
            {
                walkRight();
            }
            else if (state.IsKeyDown(KeyMap.Left) || padState.DPad.Left == ButtonState.Pressed)
            {
                walkLeft();
            }
            else
            {
                stop();
            }
            // The returned force is discarded; the call only refreshes inAir before the animation
            // is chosen.
            getWalkForce('A');
            if (inAir)
            {
                // Rising or falling is judged by whether one velocity step from the current
                // position ends farther from the planet centre than the walker is now.
                if (Vector2.Distance(parent.getBody().getVelocity() + parent.getBody().getPosition(), planet.getBody().getPosition())
                    > Vector2.Distance(parent.getBody().getPosition(), planet.getBody().getPosition()))
                {
                    if (!holding)
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Jump" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Jump_Carry" }));
                    }
                }
                else
                {
                    if (!holding)
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Jump_Down" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Jump_Down_Carry" }));
                    }
                }

            }
            else
            {
                // On the ground, the walker counts as idle when its speed relative to the planet
                // is under 0.2.
                if ((parent.getBody().getVelocity() - planet.getBody().getVelocity()).Length() < .2f)
                {
                    if (!holding)
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Idle" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Idle_Carry" }));
                    }

                }
                else
                {
                    if (!holding)
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Run" }));
                    }
                    else
                    {
                        parent.sendMessage(new Message(this, "AnimationSystem", "AnimationType", new Object[] { "Run_Carry" }));
                    }

                }
            }
            // Shooting reads the Space key directly rather than KeyMap, and has no gamepad button.
            if (state.IsKeyDown(Keys.Space))
            {
                parent.sendMessage(new Message(this, "Weapon", "Shoot", new Object[0]));
            }

            parent.sendMessage(new Message(this, "AnimationSystem", "DirectionH"
                , new Object[] { lastWalkDirection }));
        }
        private void triggerDust()
        {
            Ent planet = Game.closestPlanetTo(parent);
            if (!inAir && planet != null)
            {
                // Outward unit vector times the body radius. Subtracting it from the position
                // gives the point under the walker, so dust is released at both the centre and the
                // contact point.
                Vector2 pos = parent.getBody().getPosition() - planet.getBody().getPosition();
                pos.Normalize();
                pos *= parent.getBody().getRadius();
                dust.getEffect()[0].ReleaseImpulse = parent.getBody().getVelocity() * 100f;
                dust.trigger(parent.getBody().getPosition());
                dust.trigger(parent.getBody().getPosition() - pos);
            }
        }
        private void triggerJumpDust()
        {
            Ent planet = Game.closestPlanetTo(parent);
            if (!inAir)
            {
                Vector2 pos = parent.getBody().getPosition() - planet.getBody().getPosition();
                pos.Normalize();
                pos *= parent.getBody().getRadius();
                // Release quantity is raised fivefold for the jump burst and divided back
                // afterwards, so later walking dust keeps its normal amount.
                dust.getEffect()[0].ReleaseQuantity *= 5;
                dust.getEffect()[0].ReleaseImpulse = parent.getBody().getVelocity() * 100f;
                dust.trigger(parent.getBody().getPosition());
                dust.trigger(parent.getBody().getPosition() - pos);
                dust.getEffect()[0].ReleaseQuantity /= 5;
            }
        }
        private Vector2 getWalkForce(char direction)
        {
            return getWalkForce(parent, direction, walkForce);
        }
        /// <summary>
        /// Returns the force direction for a key character: 'D' and 'A' go along the surface, 'W'
        /// points away from the planet and 'S' toward it. Callers then multiply it by walkForce or
        /// jumpForce. Any other character, or no nearest planet, gives zero.
        /// </summary>
        public Vector2 getWalkForce(Ent parent, char direction, float walkForce)
        {
            /**
             * raytrace to find 
             * the direction the player is riding on the planet
             */
            Ent planet = Game.closestPlanetTo(parent);
            if (planet == null) return Vector2.Zero;
            Vector2 playerPos = parent.getBody().lastPosition;
            Vector2 planetPos = planet.getBody().lastPosition;

            Segment ray = new Segment();

            // The extra tilt grows with walkForce and shrinks with planet radius, and is capped at
            // pi/4. Example: walkForce 2 on a radius-40 planet gives 0.5 radians, while walkForce
            // 5 on radius 10 gives 5 and is capped to about 0.785.
            float tiltOffset = System.Math.Min(10 * walkForce / planet.getBody().getRadius() , (float)(System.Math.PI / 4));
            ray.P1 = playerPos.toVec2();
            
            ray.P2 = planet.getBody().lastPosition.toVec2();
            float fraction;
            Vec2 hit;
            // Box2D's RaycastOne returns the hit fraction along the segment and the surface normal
            // at the hit, which is stored in hit and used as playerDirection.
            Game.physics.getWorld().RaycastOne(ray, out fraction, out hit, false, null);

            Vector2 playerDirection;
            Vector2 playerNormal;

            // The fraction of the ray at which the walker's own edge lies, compared below with the
            // fraction where the ray met the surface.
            float useRadius = parent.getBody().radius / (ray.P1 - ray.P2).Length();
            playerDirection = hit.toVector2();
            playerNormal = Vector2.Normalize(playerPos - planetPos);
            Vector2 playerHit = playerPos * (1 - fraction) + planetPos * (fraction);

            float dist = Vector2.Distance(playerPos, playerHit);

            Vector2 actualHit = playerPos * (1 - useRadius) + planetPos * (useRadius);

            // The walker is grounded when the surface hit and its own edge are within 0.05 of each
            // other. Example: with nothing else on the ray, a radius-1 walker 11 units from the
            // centre of a radius-10 planet has both points 10 units out, so it is grounded. At 12
            // units the points are 1 apart, so it is in the air.
            inAir = !(Vector2.Distance(playerHit, actualHit) < .05f);

            // A hit closer than the walker's radius means the body overlaps the surface, and no
            // force is applied.
            if (dist < parent.getBody().getRadius() - .01f)
            {
                return Vector2.Zero;
            }
            // Beyond a distance of 1 from the surface, forces are scaled by 1/(1 + (dist - 1) *
            // 0.5), so dist 3 gives 0.5 and dist 5 about 0.33.
            float distDamping = 1f;
            if(dist > 1f)
            {
                distDamping = 1f / (1f + (dist - 1f) * .5f);
            }
            switch (direction)
            {
                case 'D':
                {
                    // Rotating the surface normal by pi/4 plus the tilt gives a push partly along
                    // the surface and partly away from it. At the full pi/4 tilt, the push lies
                    // entirely along the surface.
                    Vector2 sendVec = Vector2.Transform(playerDirection,
                        Matrix.CreateRotationZ((float)(System.Math.PI / 4 + tiltOffset)));
                                        
                    
                    Vector2 normalized = Vector2.Normalize(new Vector2(sendVec.X, sendVec.Y));

                    // velocity is the walker's speed relative to the planet in the push direction.
                    // The scale 0.5 * (3 - velocity) gives 1.5 at rest, 0.5 at speed 2 and nothing
                    // above 3, so walking speed levels off near 3.
                    float velocity = Vector2.Dot(parent.getBody().lastVelocity - planet.getBody().lastVelocity, normalized);
                    normalized *= .5f * (3-velocity);
                    
                    
                    if (velocity > 3)
                        return Vector2.Zero;
                    
                    // Dividing by cos(tiltOffset) keeps the part along the surface the same size
                    // after the extra tilt.
                    return normalized * (1f/(float)System.Math.Cos(tiltOffset)) * distDamping;
                }
                case 'A':
                {
                    // Mirror of 'D', with the rotation reversed.
                    Vector2 sendVec = Vector2.Transform(playerDirection,
                        Matrix.CreateRotationZ((float)(-(System.Math.PI / 4 + tiltOffset))));


                    Vector2 normalized = Vector2.Normalize(new Vector2(sendVec.X, sendVec.Y));

                    float velocity = Vector2.Dot(parent.getBody().lastVelocity - planet.getBody().lastVelocity, normalized);
                    normalized *= .5f * (3 - velocity);
                    if (velocity > 3)
                        return Vector2.Zero;
                    
                    return normalized * (1f / (float)System.Math.Cos(tiltOffset)) * distDamping;
                }
                case 'S':
                {
                    return Vector2.Normalize(-1 * playerNormal) * distDamping;

                   
                }
                case 'W':
                {
                    // Without a running jump timer, an airborne walker gets no upward force.
                    if (inAir && jumpTimer == null)
                    {
                        return Vector2.Zero;
                    }

                    float velocity = Vector2.Dot(parent.getBody().lastVelocity - planet.getBody().lastVelocity, playerNormal);
                    // Scales by 6 - velocity along the outward normal: 4 when already rising at
                    // speed 2, and zero above 6.
                    Vector2 returnVal = playerNormal * (6 - velocity);
                    if (velocity > 6)
                        return Vector2.Zero;
                   
                    return returnVal;
                }

            }
            return new Vector2(0, 0);
            
        }
        public override void render(GameTime delta)
        {

        }
        public override void die()
        {
            Game.pfxManager.removeEffect(dust);
        }
        public override void loadAssets()
        {
            dust = new PEffect(parent, "dust", false, false, .01f);

        }
        /// <summary>
        /// Pickup switches to the carrying animations. Throw switches back and restarts the 150 ms
        /// cooldown so the Throw animation plays.
        /// </summary>
        public override void receiveMessage(Message m)
        {
            if (m.header == "Action")
            {
                string step = (string)m.values[0];
                if (step == "Pickup")
                {
                    holding = true;
                }
                else if (step == "Throw")
                {
                    holding = false;
                    throwCoolDown.reset();
                }
            }
        }
        public override void setParent(Ent p)
        {
            parent = p;
        }
        public override Ent getParent()
        {
            return parent;
        }
    }
}
