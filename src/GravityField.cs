/*
 * A component that lets its parent entity pull other physics bodies using one of four force laws.
 * Every 10000 ticks, update gathers the gravitational bodies from the physics world and gets each
 * one's force from calculateGravityForce. It applies that force to the body, and the opposite
 * force divided by the parent's mass to the parent. A body is pulled by this field only when the
 * field's parent is the planet closest to that body's entity. circularOrbit uses the same constant
 * and mass to give a launch velocity for a circular orbit.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace Moonwalk {
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "GravityField")]
    public class GravityField : system
    {

        public const byte QUADRATIC = 0;
        public const byte LINEAR = 1;
        public const byte CONSTANT = 2;
        public const byte UNIFORM = 3;

        public bool massDependant;

        Ent parent;
        public float gravitationalConstant;

        public float mass;
        private Timer updateTimer = new Timer(10000, TimerType.Ticks);

        public byte TYPE;
        public Vector2 uniformDirection = new Vector2(0, 1);

        public GravityField()
        {
            updateTimer = new Timer(10000, TimerType.Ticks);
        }

        public GravityField(Ent p, byte type, float G, bool dependsOnMass)
        {
            TYPE = type;
            // Stored negated, so the force multiplied by the outward direction from parent to
            // other points back toward the parent.
            gravitationalConstant = -G;
            massDependant = dependsOnMass;

            parent = p;

            // A mass-dependent field reads the parent's physics mass once, here. Otherwise mass is
            // 1 and the strength comes from G alone.
            if (massDependant)
            {
                mass = parent.getBody().getBody().GetMass();
            }
            else
            {
                mass = 1;
            }
        }

        public override void update(GameTime delta)
        {
            updateTimer.increment(delta);
            if (updateTimer.hasTriggered())
            {
                List<PhysBody> physBodies = Game.getPhysics().getGravitationalBodies();
                foreach (PhysBody e in physBodies)
                {
                    Vector2 force = calculateGravityForce(e);
                    e.applyForce(force);
                    // The parent gets the reaction divided by its own mass, so a heavier parent is
                    // moved less.
                    parent.getBody().applyForce(-force / parent.getBody().getBody().GetMass());
                }
                updateTimer.reset();
            }
        }

        public Vector2 calculateGravityForce(PhysBody other)
        {
            if (other == null || other.getBody() == null)
            {
                return Vector2.Zero;
            }

            // Bodies nearer to another planet get no force from this field.
            if (Game.closestPlanetTo(other.getParent()) != parent)
            {
                return Vector2.Zero;
            }
            

            // Unit vector from the parent to the other body, taken from their last recorded
            // positions.
            Vector2 direction = Vector2.Normalize(other.lastPosition - parent.getBody().lastPosition);
            float force = 1;
            // Example with G 2 (stored as -2), mass 1, other mass 3 and distance 4: QUADRATIC
            // gives -2*1*3/16 = -0.375, LINEAR gives -1.5 and CONSTANT gives -6, each along the
            // outward direction, so each pulls toward the parent. A TYPE outside 0 to 3 leaves
            // force at 1, a unit push away from the parent.
            switch (TYPE)
            {
                case QUADRATIC:
                    Vector2 diff = other.lastPosition - parent.getBody().lastPosition;
                    float d = diff.Length();
                    force = gravitationalConstant * mass * other.getBody().GetMass() / (d * d);
                    break;
                case LINEAR:
                    Vector2 diff2 = other.lastPosition - parent.getBody().lastPosition;
                    float d2 = diff2.Length();
                    force = gravitationalConstant * mass * other.getBody().GetMass() / d2;
                    break;
                case CONSTANT:
                    force = gravitationalConstant * mass * other.getBody().GetMass();
                    break;
                // Keeps the inverse-square magnitude but replaces the direction with
                // uniformDirection. With the default (0,1) and a negative force, the result points
                // along (0,-1).
                case UNIFORM:
                    float d3 = (other.lastPosition-parent.getBody().lastPosition).Length();
                    force = gravitationalConstant * mass * other.getBody().GetMass()/ (d3*d3);
                    direction = uniformDirection;
                    break;
            }
            return (direction * force);
        }

        public override void render(GameTime delta)
        {
        }

        public override Ent getParent()
        {
            return parent;
        }

        public Vector2 circularOrbit(Ent other, bool counterclockwise, float radius)
        {
            float speedScale = 67;

            // Speed is sqrt(G*M/r), with G restored to positive; the orbiting body's own mass does
            // not enter.
            float orbitSpeed = (float)System.Math.Sqrt((-gravitationalConstant * mass / radius));
            Vector2 orbitalDirection;
            // The offset of the other body from this planet, with z zero so it can be crossed with
            // the z axis.
            Vector3 otherPos = new Vector3(other.getBody().getBody().GetPosition().X - parent.getBody().getBody().GetPosition().X,
                other.getBody().getBody().GetPosition().Y - parent.getBody().getBody().GetPosition().Y, 0);
            Vector3 uP = new Vector3(0, 0, 1);
            if (counterclockwise)
            {
                // The cross product with the z axis gives the direction perpendicular to the other
                // body's offset from this planet. Negating the axis reverses the sense of rotation.
                Vector3 direction = Vector3.Cross(otherPos, -1 * uP);
                orbitalDirection = Vector2.Normalize(new Vector2(direction.X, direction.Y));
            }
            else
            {

                Vector3 direction = Vector3.Cross(otherPos, uP);
                orbitalDirection = Vector2.Normalize(new Vector2(direction.X, direction.Y));
            }
            // Example: G 1, mass 100, radius 4 gives sqrt(25) = 5, and times 67 gives 335 along
            // the tangent.
            return orbitalDirection * orbitSpeed*(speedScale);
        }

        public override string getType()
        {
            return "GravityField";
        }

        public override void die()
        {
        }

        public override void setParent(Ent p)
        {
            this.parent = p;
        }

        public override void loadAssets()
        {
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
