// Stand-in for the Box2DX physics engine, written for the Moonwalk port.
// Bodies, their definitions, distance joints and the contact listener types.

using System;
using System.Collections.Generic;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    public class BodyDef
    {
        public Vec2 Position;
        public float Angle;
        public float AngularDamping;
        public bool FixedRotation;
        public bool IsBullet;

        /// <summary>A mass above 0 here is given to the body when it is created.</summary>
        public MassData MassData;
    }

    /// <summary>
    /// A rigid body. Its position is also its centre of mass. A body whose mass is 0 is static:
    /// the step never moves it, though SetXForm does.
    /// </summary>
    public class Body
    {
        internal readonly List<Shape> Shapes = new List<Shape>();
        internal Vec2 Position;
        internal float Angle;
        internal Vec2 LinearVelocity;
        internal float AngularVelocity;
        internal Vec2 Force;
        internal float Torque;
        internal float Mass;
        internal float InvMass;
        internal float Inertia;
        internal float InvInertia;
        internal float AngularDamping;
        internal bool FixedRotation;
        internal bool Bullet;
        internal object UserData;

        internal Body(BodyDef def)
        {
            Position = def.Position;
            Angle = def.Angle;
            AngularDamping = def.AngularDamping;
            FixedRotation = def.FixedRotation;
            Bullet = def.IsBullet;
            if (def.MassData.Mass > 0f)
            {
                SetMass(def.MassData);
            }
        }

        /// <summary>
        /// Adds a shape. Its mass counts only after SetMassFromShapes.
        /// </summary>
        public Shape CreateShape(ShapeDef def)
        {
            Shape shape = Shape.Create(def, this);
            Shapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// The first shape created on the body, or null.
        /// </summary>
        public Shape GetShapeList()
        {
            return Shapes.Count > 0 ? Shapes[0] : null;
        }

        public void SetMass(MassData massData)
        {
            Mass = massData.Mass > 0f ? massData.Mass : 0f;
            InvMass = Mass > 0f ? 1f / Mass : 0f;
            Inertia = massData.I > 0f ? massData.I : 0f;
            InvInertia = Inertia > 0f && !FixedRotation ? 1f / Inertia : 0f;
        }

        /// <summary>
        /// Sets the mass and inertia (about the body origin) from the shapes' densities and areas.
        /// </summary>
        public void SetMassFromShapes()
        {
            MassData total = new MassData();
            foreach (Shape shape in Shapes)
            {
                float mass, inertia;
                shape.ComputeMass(out mass, out inertia);
                total.Mass += mass;
                total.I += inertia;
            }
            SetMass(total);
        }

        public float GetMass()
        {
            return Mass;
        }

        public float GetInertia()
        {
            return Inertia;
        }

        public Vec2 GetPosition()
        {
            return Position;
        }

        public float GetAngle()
        {
            return Angle;
        }

        public XForm GetXForm()
        {
            return new XForm(Position, Angle);
        }

        public void SetXForm(Vec2 position, float angle)
        {
            Position = position;
            Angle = angle;
        }

        public Vec2 GetLinearVelocity()
        {
            return LinearVelocity;
        }

        public void SetLinearVelocity(Vec2 v)
        {
            LinearVelocity = v;
        }

        public float GetAngularVelocity()
        {
            return AngularVelocity;
        }

        public void SetAngularVelocity(float w)
        {
            AngularVelocity = w;
        }

        /// <summary>
        /// Adds a force at a world point until the next step. The offset from the body position
        /// also gives a torque.
        /// </summary>
        public void ApplyForce(Vec2 force, Vec2 point)
        {
            Force = Force + force;
            Torque += Vec2.Cross(point - Position, force);
        }

        public bool IsBullet()
        {
            return Bullet;
        }

        /// <summary>Only stored: there is no continuous collision here.</summary>
        public void SetBullet(bool flag)
        {
            Bullet = flag;
        }

        public object GetUserData()
        {
            return UserData;
        }

        public void SetUserData(object data)
        {
            UserData = data;
        }
    }

    /// <summary>
    /// Keeps the origins of Body1 and Body2 Length apart.
    /// </summary>
    public class DistanceJointDef
    {
        public Body Body1;
        public Body Body2;
        public float Length = 1f;
        public bool CollideConnected;
    }

    public class Joint
    {
        internal readonly Body Body1;
        internal readonly Body Body2;
        internal readonly float Length;
        internal readonly bool CollideConnected;

        internal Joint(DistanceJointDef def)
        {
            Body1 = def.Body1;
            Body2 = def.Body2;
            Length = def.Length;
            CollideConnected = def.CollideConnected;
        }
    }

    /// <summary>
    /// Two shapes of different bodies that touch.
    /// </summary>
    public class ContactPoint
    {
        public Shape Shape1;
        public Shape Shape2;
    }

    /// <summary>
    /// Told by World.Step about touching shape pairs: Add when a touch begins, Persist on each
    /// later step while it lasts, Remove when it ends.
    /// </summary>
    public abstract class ContactListener
    {
        public virtual void Add(ContactPoint point)
        {
        }

        public virtual void Persist(ContactPoint point)
        {
        }

        public virtual void Remove(ContactPoint point)
        {
        }
    }
}
