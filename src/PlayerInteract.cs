/*
 * Lets the player pick up, throw and talk with one action key or gamepad X, acting on bodies
 * inside a sensor of radius 1.5 that follows the player. The last direction pressed is tracked.
 * While an item is held, it is kept just outside the player on the side away from the nearest
 * planet. Releasing the action runs interact, which throws a held item, advances a conversation in
 * progress, or else takes the first liftable or talkable body found. Each action sends an "Action"
 * message to every system of the player.
 */
using System;
using System.Collections.Generic;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;

using Box2DX.Dynamics;

namespace Moonwalk
{
    [XmlRootAttribute("PlayerInteract", IsNullable = true)]
    public class PlayerInteract : system
    {
        Ent parent;
        public Keys actionKey;
        public Keys lastKeyPressed;
        Ent itemHeld;
        Joint joint;
        Ent interactingNPC;
        bool actionKeyPressed;
        public float throwingForce;

        PhysBody interactionSensor;

        public PlayerInteract()
        {

        }

        public PlayerInteract(Ent parent, Keys actionKey, float force)
        {
            setParent(parent);
            this.actionKey = actionKey;
            itemHeld = null;
            interactingNPC = null;
            throwingForce = force;
            interactionSensor = new PhysBody();
            interactionSensor.makeSensor(parent.getBody().getPosition(), 1.5f);
        }

        public override void loadAssets()
        {
            // Replaces any sensor made by the constructor, so the parent must have a body by the
            // time this runs.
            interactionSensor = new PhysBody();
            interactionSensor.makeSensor(parent.getBody().getPosition(), 1.5f);
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        /// <summary>
        /// When several are pressed, the priority is Jump, Left, Fall, Right. With none pressed,
        /// the previous value is returned, so the direction persists.
        /// </summary>
        public Keys getLastKeyPressed()
        {
            KeyboardState k = Keyboard.GetState();
            GamePadState gp = GamePad.GetState(PlayerIndex.One);
            if (k.IsKeyDown(KeyMap.Jump) || gp.IsButtonDown(Buttons.A))
            {
                return KeyMap.Jump;
            }

            else if (k.IsKeyDown(KeyMap.Left) || gp.IsButtonDown(Buttons.DPadLeft))
            {
                return KeyMap.Left;
            }

            else if (k.IsKeyDown(KeyMap.Fall) || gp.IsButtonDown(Buttons.DPadDown))
            {
                return KeyMap.Fall;
            }

            else if (k.IsKeyDown(KeyMap.Right) || gp.IsButtonDown(Buttons.DPadRight))
            {
                return KeyMap.Right;
            }

            return lastKeyPressed;
        }

        public override void update(GameTime t)
        {
            interactionSensor.setPosition(parent.getBody().getPosition());
            lastKeyPressed = getLastKeyPressed();
            if (itemHeld != null)
            {
                // Points from the nearest planet's centre to the player and is scaled to the two
                // radii summed times 1.01. For example, radii 0.5 and 0.3 put the item 0.808 away.
                Vector2 orientation = parent.getBody().getPosition() - Game.closestPlanetTo(parent).getBody().getPosition();
                orientation.Normalize();
                orientation *= (parent.getBody().getRadius() + itemHeld.getBody().getRadius()) * 1.01f;
                itemHeld.getBody().setPosition(parent.getBody().getPosition() + orientation);
            }
            // The action fires on release: a press sets the flag, and the key's release interacts
            // once. While X is held the flag stays set, and release only interacts once X is also
            // up.
            if (Keyboard.GetState().IsKeyDown(actionKey) && !actionKeyPressed || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.X))
            {
                actionKeyPressed = true;
            }
            else if (Keyboard.GetState().IsKeyUp(actionKey) && actionKeyPressed)
            {
                if (GamePad.GetState(PlayerIndex.One).IsButtonUp(Buttons.X))
                {
                    interact(Game.physics.collisionsOf(interactionSensor));
                    actionKeyPressed = false;
                }
            }
        }

        public Ent getHeldItem()
        {
            return itemHeld;
        }

        public void interact(List<Body> bodies)
        {
            if (itemHeld != null)
            {
                // Directions are relative to "up", away from the planet. Jump throws up and Fall
                // down, Left and Right throw along the tangent, and any other last key throws like
                // Left.
                Ent closestPlanet = Game.closestPlanetTo(parent);
                Vector2 orientation = parent.getBody().getPosition() - closestPlanet.getBody().getPosition();
                Vector3 dir3;
                Vector3 orientation3 = new Vector3(orientation.X, orientation.Y, 0);
                orientation3.Normalize();
                if (lastKeyPressed == KeyMap.Jump)
                {
                    dir3 = orientation3;
                }
                else if (lastKeyPressed == KeyMap.Left)
                {
                    // The cross product of (x, y, 0) with (0, 0, 1) is (y, -x, 0), a vector
                    // perpendicular to up.
                    dir3 = Vector3.Cross(orientation3, new Vector3(0, 0, 1));
                }
                else if (lastKeyPressed == KeyMap.Fall)
                {
                    dir3 = -orientation3;
                }
                else if (lastKeyPressed == KeyMap.Right)
                {
                    dir3 = Vector3.Cross(orientation3, new Vector3(0, 0, 1)) * -1;
                }
                else
                {
                    dir3 = Vector3.Cross(orientation3, new Vector3(0, 0, 1));
                }
                Vector2 dir = new Vector2(dir3.X, dir3.Y);
                dir.Normalize();
                // The joint made at pickup is destroyed before the throw so the item can leave.
                Game.physics.getWorld().DestroyJoint(joint);
                ((Liftable)itemHeld.getSystem("Liftable")).throws(dir * throwingForce);
                // The player recoils with a tenth of the throw force, in the opposite direction.
                parent.getBody().applyForce(-dir * throwingForce / 10);
                itemHeld = null;
                parent.sendMessage(new Message(this, null, "Action", new object[] { "Throw" }));
            }
            else if (interactingNPC != null)
            {
                Talkable t = (Talkable)interactingNPC.getSystem("Talkable");
                // Each press advances the talk. Once it is complete, the next press clears the NPC
                // so a later press can pick up or talk again.
                if (t.isComplete())
                {
                    interactingNPC = null;
                }
                else
                {
                    t.increment();
                }
            }
            else
            {
                foreach (Body body in bodies)
                {
                    // Bodies are checked in the order collisionsOf returns them. The first one
                    // that is liftable or talkable ends the loop, and liftable is checked first
                    // for each body.
                    if (((Ent)body.GetUserData()).hasSystem("Liftable"))
                    {
                        itemHeld = (Ent)body.GetUserData();
                        joint = ((Liftable)itemHeld.getSystem("Liftable")).pickUp(getParent());
                        // For example, an offset of (0, 1) from item to player pushes the player
                        // with (0, 12000), away from the item.
                        Vector2 recoil = (parent.getBody().getPosition() - itemHeld.getBody().getPosition()) * 12000;
                        parent.getBody().applyForce(recoil);
                        parent.sendMessage(new Message(this, null, "Action", new object[] { "Pickup"  }));
                        break;
                    }
                    else if (((Ent)body.GetUserData()).hasSystem("Talkable"))
                    {
                        // Like a pickup, only the first body found is talked to.
                        interactingNPC = (Ent)body.GetUserData();
                        Talkable t = (Talkable)interactingNPC.getSystem("Talkable");
                        t.talk();
                        parent.sendMessage(new Message(this, null, "Action", new object[] { "Talk" }));
                        break;
                    }
                }
            }
        }


        public override void render(GameTime t)
        {
            
        }

        public override void die()
        {
            // Only the sensor is released.
            interactionSensor.die();
        }

        public override string getType()
        {
            return "PlayerInteract";
        }

        public override void receiveMessage(Message m)
        {
            
        }
    }
}
