// Stand-in for the Box2DX physics engine, written for the Moonwalk port.
// The world: body and joint lists, the step, contact reports and ray casts.

using System;
using System.Collections.Generic;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    /// <summary>
    /// A simplified physics world that stands in for the Box2DX one. Each Step tests every pair of
    /// bodies directly, rebuilds the whole contact set, and reports it to the listener. It then
    /// integrates the bodies and runs simple contact and joint solvers over all of them together,
    /// rather than island by island as the engine does. Bodies never sleep or freeze, and there is
    /// no continuous collision or time-of-impact sub-stepping.
    /// </summary>
    public class World
    {
        // Overlap left in place so resting contacts still touch on the next step.
        private const float LinearSlop = 0.005f;
        // Share of the remaining overlap removed by each position iteration.
        private const float PositionCorrection = 0.8f;
        // Slower approaches than this do not bounce.
        private const float VelocityThreshold = 1f;

        private enum Event
        {
            Add,
            Persist,
            Remove
        }

        private sealed class Contact
        {
            internal Shape Shape1;
            internal Shape Shape2;
            internal Manifold Manifold;
            internal bool Solid;
            internal Vec2 R1;
            internal Vec2 R2;
            internal float NormalMass;
            internal float TangentMass;
            internal float Bias;
            internal float Friction;
            internal float NormalImpulse;
            internal float TangentImpulse;
        }

        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Joint> joints = new List<Joint>();
        private readonly Vec2 gravity;
        /// <summary>
        /// Warm starting is off until SetWarmStarting(true) is called; the Box2DX world turns it on
        /// in its constructor.
        /// </summary>
        private bool warmStarting;
        private ContactListener listener;
        private Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        /// <summary>
        /// The bounds and the sleep flag are accepted but not used: bodies are never frozen or put
        /// to sleep.
        /// </summary>
        public World(AABB worldAABB, Vec2 gravity, bool doSleep)
        {
            this.gravity = gravity;
        }

        public Body CreateBody(BodyDef def)
        {
            Body body = new Body(def);
            bodies.Add(body);
            return body;
        }

        /// <summary>
        /// Removes the body with its joints. Its ongoing contacts are reported as removed.
        /// </summary>
        public void DestroyBody(Body body)
        {
            if (!bodies.Remove(body))
            {
                return;
            }
            joints.RemoveAll(j => j.Body1 == body || j.Body2 == body);
            List<long> ended = new List<long>();
            foreach (KeyValuePair<long, Contact> pair in contacts)
            {
                if (pair.Value.Shape1.Body == body || pair.Value.Shape2.Body == body)
                {
                    ended.Add(pair.Key);
                }
            }
            foreach (long key in ended)
            {
                Contact c = contacts[key];
                contacts.Remove(key);
                Report(c, Event.Remove);
            }
        }

        public Joint CreateJoint(DistanceJointDef def)
        {
            Joint joint = new Joint(def);
            joints.Add(joint);
            return joint;
        }

        public void DestroyJoint(Joint joint)
        {
            joints.Remove(joint);
        }

        public void SetContactListener(ContactListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// When set, a lasting contact starts each step from the impulses of the one before, so
        /// stacks settle in few iterations.
        /// </summary>
        public void SetWarmStarting(bool flag)
        {
            warmStarting = flag;
        }

        /// <summary>
        /// Finds and reports the touching shape pairs, then, when dt is above 0, moves the bodies
        /// and resolves the solid contacts and the joints. The applied forces are always cleared.
        /// </summary>
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            FindContacts();

            if (dt > 0f)
            {
                IntegrateVelocities(dt);
                PrepareContacts(dt);
                for (int i = 0; i < Math.Max(1, velocityIterations); i++)
                {
                    foreach (Contact c in contacts.Values)
                    {
                        if (c.Solid)
                        {
                            SolveVelocity(c);
                        }
                    }
                    foreach (Joint j in joints)
                    {
                        SolveJointVelocity(j);
                    }
                }
                IntegratePositions(dt);
                for (int i = 0; i < Math.Max(1, positionIterations); i++)
                {
                    foreach (Contact c in contacts.Values)
                    {
                        if (c.Solid)
                        {
                            SolvePosition(c);
                        }
                    }
                    foreach (Joint j in joints)
                    {
                        SolveJointPosition(j);
                    }
                }
            }

            foreach (Body b in bodies)
            {
                b.Force = Vec2.Zero;
                b.Torque = 0f;
            }
        }

        /// <summary>
        /// The nearest shape that the segment P1 -> P2 hits, with the fraction along the segment
        /// and the shape's surface normal there. With solidShapes false, shapes containing P1 are
        /// skipped. Sensors count too. userData is ignored. Without a hit it returns null, with
        /// lambda 1 and a zero normal.
        /// </summary>
        public Shape RaycastOne(Segment segment, out float lambda, out Vec2 normal, bool solidShapes, object userData)
        {
            Shape best = null;
            lambda = 1f;
            normal = Vec2.Zero;
            foreach (Body body in bodies)
            {
                XForm xf = body.GetXForm();
                foreach (Shape shape in body.Shapes)
                {
                    float l;
                    Vec2 n;
                    if (shape.RayCast(xf, segment.P1, segment.P2, solidShapes, out l, out n) && (best == null || l < lambda))
                    {
                        best = shape;
                        lambda = l;
                        normal = n;
                    }
                }
            }
            return best;
        }

        private void FindContacts()
        {
            Dictionary<long, Contact> found = new Dictionary<long, Contact>();
            float[] reach = new float[bodies.Count];
            for (int i = 0; i < bodies.Count; i++)
            {
                reach[i] = SweepRadius(bodies[i]);
            }
            // Every body pair is checked, in quadratic time, against the sum of the two sweep
            // radii measured from the body origins, with no broad phase. Two static bodies are
            // skipped, as in the engine.
            for (int i = 0; i < bodies.Count; i++)
            {
                Body a = bodies[i];
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    Body b = bodies[j];
                    if ((a.InvMass == 0f && b.InvMass == 0f) || !CanCollide(a, b))
                    {
                        continue;
                    }
                    if ((b.Position - a.Position).Length() > reach[i] + reach[j])
                    {
                        continue;
                    }
                    XForm xa = a.GetXForm();
                    XForm xb = b.GetXForm();
                    foreach (Shape sa in a.Shapes)
                    {
                        foreach (Shape sb in b.Shapes)
                        {
                            Manifold m;
                            if (Accepts(sa, sb) && Collide.Test(sa, xa, sb, xb, out m))
                            {
                                Contact c = new Contact();
                                c.Shape1 = sa;
                                c.Shape2 = sb;
                                c.Manifold = m;
                                c.Solid = !sa.IsSensor && !sb.IsSensor;
                                // Each touching shape pair keeps a single manifold point and gets
                                // one listener call per step. The engine can hold two points in a
                                // polygon manifold and reports each point separately.
                                found[Key(sa, sb)] = c;
                            }
                        }
                    }
                }
            }

            Dictionary<long, Contact> previous = contacts;
            contacts = found;
            foreach (KeyValuePair<long, Contact> pair in found)
            {
                Contact old;
                if (previous.TryGetValue(pair.Key, out old))
                {
                    pair.Value.NormalImpulse = old.NormalImpulse;
                    pair.Value.TangentImpulse = old.TangentImpulse;
                    Report(pair.Value, Event.Persist);
                }
                else
                {
                    Report(pair.Value, Event.Add);
                }
            }
            foreach (KeyValuePair<long, Contact> pair in previous)
            {
                if (!found.ContainsKey(pair.Key))
                {
                    Report(pair.Value, Event.Remove);
                }
            }
        }

        private void Report(Contact c, Event kind)
        {
            if (listener == null)
            {
                return;
            }
            ContactPoint point = new ContactPoint();
            point.Shape1 = c.Shape1;
            point.Shape2 = c.Shape2;
            if (kind == Event.Add)
            {
                listener.Add(point);
            }
            else if (kind == Event.Persist)
            {
                listener.Persist(point);
            }
            else
            {
                listener.Remove(point);
            }
        }

        private static long Key(Shape a, Shape b)
        {
            int low = Math.Min(a.Id, b.Id);
            int high = Math.Max(a.Id, b.Id);
            return ((long)low << 32) | (uint)high;
        }

        /// <summary>
        /// Only the category and mask bits are compared. The engine first checks the group index,
        /// where a shared positive group always collides and a shared negative one never does.
        /// </summary>
        private static bool Accepts(Shape a, Shape b)
        {
            return (a.Filter.CategoryBits & b.Filter.MaskBits) != 0 &&
                   (b.Filter.CategoryBits & a.Filter.MaskBits) != 0;
        }

        private bool CanCollide(Body a, Body b)
        {
            foreach (Joint j in joints)
            {
                if (!j.CollideConnected &&
                    ((j.Body1 == a && j.Body2 == b) || (j.Body1 == b && j.Body2 == a)))
                {
                    return false;
                }
            }
            return true;
        }

        private static float SweepRadius(Body body)
        {
            float radius = 0f;
            foreach (Shape shape in body.Shapes)
            {
                radius = Math.Max(radius, shape.GetSweepRadius());
            }
            return radius;
        }

        private void IntegrateVelocities(float dt)
        {
            foreach (Body b in bodies)
            {
                if (b.InvMass == 0f)
                {
                    continue;
                }
                b.LinearVelocity = b.LinearVelocity + Vec2.Mul(gravity + Vec2.Mul(b.Force, b.InvMass), dt);
                b.AngularVelocity += dt * b.InvInertia * b.Torque;
                b.AngularVelocity *= Math.Max(0f, Math.Min(1f, 1f - dt * b.AngularDamping));
            }
        }

        private void IntegratePositions(float dt)
        {
            foreach (Body b in bodies)
            {
                if (b.InvMass == 0f)
                {
                    continue;
                }
                b.Position = b.Position + Vec2.Mul(b.LinearVelocity, dt);
                b.Angle += dt * b.AngularVelocity;
            }
        }

        private static Vec2 Tangent(Vec2 normal)
        {
            return new Vec2(-normal.Y, normal.X);
        }

        /// <summary>The velocity of the point r (relative to its body) of b2, less that of a1.</summary>
        private static Vec2 RelativeVelocity(Body b1, Vec2 r1, Body b2, Vec2 r2)
        {
            Vec2 v1 = b1.LinearVelocity + Vec2.Cross(b1.AngularVelocity, r1);
            Vec2 v2 = b2.LinearVelocity + Vec2.Cross(b2.AngularVelocity, r2);
            return v2 - v1;
        }

        private static float EffectiveMass(Body b1, Vec2 r1, Body b2, Vec2 r2, Vec2 direction)
        {
            float rn1 = Vec2.Cross(r1, direction);
            float rn2 = Vec2.Cross(r2, direction);
            float k = b1.InvMass + b2.InvMass + b1.InvInertia * rn1 * rn1 + b2.InvInertia * rn2 * rn2;
            return k > 0f ? 1f / k : 0f;
        }

        private void PrepareContacts(float dt)
        {
            foreach (Contact c in contacts.Values)
            {
                if (!c.Solid)
                {
                    continue;
                }
                Body b1 = c.Shape1.Body;
                Body b2 = c.Shape2.Body;
                Vec2 n = c.Manifold.Normal;
                c.R1 = c.Manifold.Point - b1.Position;
                c.R2 = c.Manifold.Point - b2.Position;
                c.NormalMass = EffectiveMass(b1, c.R1, b2, c.R2, n);
                c.TangentMass = EffectiveMass(b1, c.R1, b2, c.R2, Tangent(n));
                c.Friction = (float)Math.Sqrt(c.Shape1.Friction * c.Shape2.Friction);
                float restitution = Math.Max(c.Shape1.Restitution, c.Shape2.Restitution);
                float approach = Vec2.Dot(RelativeVelocity(b1, c.R1, b2, c.R2), n);
                if (approach < -VelocityThreshold)
                {
                    c.Bias = -restitution * approach;
                }
                else
                {
                    // Lets the bodies close in up to the slop, so a body moving over a curved
                    // surface stays in touch with it.
                    c.Bias = -PositionCorrection * Math.Max(0f, LinearSlop - c.Manifold.Depth) / dt;
                }
                if (warmStarting)
                {
                    ApplyImpulse(b1, c.R1, b2, c.R2, Vec2.Mul(n, c.NormalImpulse) + Vec2.Mul(Tangent(n), c.TangentImpulse));
                }
                else
                {
                    c.NormalImpulse = 0f;
                    c.TangentImpulse = 0f;
                }
            }
        }

        private static void ApplyImpulse(Body b1, Vec2 r1, Body b2, Vec2 r2, Vec2 impulse)
        {
            b1.LinearVelocity = b1.LinearVelocity - Vec2.Mul(impulse, b1.InvMass);
            b1.AngularVelocity -= b1.InvInertia * Vec2.Cross(r1, impulse);
            b2.LinearVelocity = b2.LinearVelocity + Vec2.Mul(impulse, b2.InvMass);
            b2.AngularVelocity += b2.InvInertia * Vec2.Cross(r2, impulse);
        }

        private static void SolveVelocity(Contact c)
        {
            Body b1 = c.Shape1.Body;
            Body b2 = c.Shape2.Body;
            Vec2 n = c.Manifold.Normal;
            Vec2 t = Tangent(n);

            // Normal: no approach (or the restitution bounce), and never a pull.
            float vn = Vec2.Dot(RelativeVelocity(b1, c.R1, b2, c.R2), n);
            float total = Math.Max(c.NormalImpulse + c.NormalMass * (c.Bias - vn), 0f);
            float delta = total - c.NormalImpulse;
            c.NormalImpulse = total;
            ApplyImpulse(b1, c.R1, b2, c.R2, Vec2.Mul(n, delta));

            // Friction: stop the sliding, within friction times the normal impulse.
            float vt = Vec2.Dot(RelativeVelocity(b1, c.R1, b2, c.R2), t);
            float limit = c.Friction * c.NormalImpulse;
            total = Math.Max(-limit, Math.Min(limit, c.TangentImpulse - c.TangentMass * vt));
            delta = total - c.TangentImpulse;
            c.TangentImpulse = total;
            ApplyImpulse(b1, c.R1, b2, c.R2, Vec2.Mul(t, delta));
        }

        /// <summary>Pushes the bodies apart along the normal, in proportion to their inverse masses.</summary>
        private static void SolvePosition(Contact c)
        {
            Body b1 = c.Shape1.Body;
            Body b2 = c.Shape2.Body;
            Manifold m;
            if (!Collide.Test(c.Shape1, b1.GetXForm(), c.Shape2, b2.GetXForm(), out m))
            {
                return;
            }
            // The correction only moves the bodies' positions and never turns them. The engine's
            // position solver also corrects the angles through the contact points.
            float correction = PositionCorrection * (m.Depth - LinearSlop);
            float invMassSum = b1.InvMass + b2.InvMass;
            if (correction <= 0f || invMassSum == 0f)
            {
                return;
            }
            Vec2 push = Vec2.Mul(m.Normal, correction / invMassSum);
            b1.Position = b1.Position - Vec2.Mul(push, b1.InvMass);
            b2.Position = b2.Position + Vec2.Mul(push, b2.InvMass);
        }

        /// <summary>
        /// The joint links the two body origins with a rigid rod acting on linear velocity only.
        /// Box2DX distance joints use local anchor points, can be softened with a frequency and
        /// damping ratio, and also affect rotation.
        /// </summary>
        private static void SolveJointVelocity(Joint j)
        {
            float invMassSum = j.Body1.InvMass + j.Body2.InvMass;
            Vec2 axis = Vec2.Normalize(j.Body2.Position - j.Body1.Position);
            if (invMassSum == 0f || axis.LengthSquared() == 0f)
            {
                return;
            }
            float stretch = Vec2.Dot(j.Body2.LinearVelocity - j.Body1.LinearVelocity, axis);
            Vec2 impulse = Vec2.Mul(axis, -stretch / invMassSum);
            j.Body1.LinearVelocity = j.Body1.LinearVelocity - Vec2.Mul(impulse, j.Body1.InvMass);
            j.Body2.LinearVelocity = j.Body2.LinearVelocity + Vec2.Mul(impulse, j.Body2.InvMass);
        }

        private static void SolveJointPosition(Joint j)
        {
            float invMassSum = j.Body1.InvMass + j.Body2.InvMass;
            Vec2 d = j.Body2.Position - j.Body1.Position;
            Vec2 axis = Vec2.Normalize(d);
            if (invMassSum == 0f || axis.LengthSquared() == 0f)
            {
                return;
            }
            Vec2 push = Vec2.Mul(axis, (d.Length() - j.Length) / invMassSum);
            j.Body1.Position = j.Body1.Position + Vec2.Mul(push, j.Body1.InvMass);
            j.Body2.Position = j.Body2.Position - Vec2.Mul(push, j.Body2.InvMass);
        }
    }
}
