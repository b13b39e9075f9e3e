/*
 * Wraps a Box2D body as an ent system. It keeps two sets of state. One is the live Box2D objects
 * (`body`, `definition`, `shape`, `massData`), which are left out of XML. The other is plain
 * fields, such as mass, inertia, friction, radius, box size, angle, and last position and
 * velocity, which are saved. `setAssets` copies values from the live body into the plain fields.
 * `loadAssets` goes the other way, rebuilding the definitions and, when
 * `addedToWorldOnInitialization` is set, creating a new body in the world. The constructors build
 * bodies of various shapes, and `update` copies the body's position and velocity into the cached
 * fields each tick.
 */
using System;


using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Box2DX.Collision;
using Box2DX.Common;
using Box2DX.Dynamics;

using System.Xml.Serialization;

using Moonwalk.Info;

// Body Definition
// Mass Properties (Mass Data, I, Center of Mass)
// Collision Shape Definition
// damping and friction


namespace Moonwalk
{
    [Serializable, XmlRoot(Namespace = null, IsNullable = true, ElementName = "PhysBody")]
    public class PhysBody : system
    {
        /// <summary>
        /// Set true by the constructors that take a parent and build a body, and by `makeSensor`.
        /// `hasParent` returns this flag rather than checking whether `parent` is null.
        /// </summary>
        bool attachedToEnt = false;

        // the parent ent of this body
        [XmlIgnore]
        public Ent parent;

        // the box2d body
        [XmlIgnore]
        public Body body;

        // the box2d body def
        [XmlIgnore]
        public BodyDef definition;

        // the box2d shape def
        [XmlIgnore]
        public ShapeDef shape;

        // the shape mass properties
        [XmlIgnore]
        public MassData massData;

        /// <summary>
        /// Only read by `init`, which registers the body with `Game.physics` when this is set.
        /// </summary>
        public bool pulledByGravity = true;

        /// <summary>
        /// When true, `loadAssets` creates the body in the world. When false, it only builds the
        /// definitions, and `setAssets` reads values from `massData` and `shape` instead of from a
        /// body.
        /// </summary>
        public bool addedToWorldOnInitialization = true;

        // it's last velocity
        public Vector2 lastVelocity = new Vector2(0, 0);

        // it's last position
        public Vector2 lastPosition = new Vector2(0, 0);

        /// <summary>
        /// The damping default is applied as angular damping; the friction and restitution defaults
        /// are used by the constructors.
        /// </summary>
        public float defaultdamping = 1.0f;                     
        public float defaultfriction = 0.4f;
        public float defaultRestitution = 0.15f;

        /// <summary>
        /// The collision category; `loadAssets` derives the mask from it through
        /// `WorldInfo.getMaskBits`.
        /// </summary>
        public ushort categoryBits = 1;

        // generic ones
        public float mass;
        /// <summary>
        /// Rotational inertia, passed to Box2D as `MassData.I`.
        /// </summary>
        public float I;
        public float friction;
        public float restitution;
        /// <summary>
        /// `loadAssets` treats a radius of zero as "no shape" and then creates neither a shape nor
        /// a body.
        /// </summary>
        public float radius;
        public bool isSensor;
        public bool isBullet;
        public float body_angle;

        // polygon ones
        public bool isBox;
        /// <summary>
        /// Both values go to `SetAsBox`, which in Box2D takes half-extents: a width of 2 gives a
        /// box 4 units wide.
        /// </summary>
        public float width;
        public float height;

        public void setAssets()
        {
            if (body != null)
            {
                mass = body.GetMass();
                I = body.GetInertia();
                // Only the first shape in the body's list is read; any further shapes are not
                // saved.
                if (body.GetShapeList() != null)
                {
                    friction = body.GetShapeList().Friction;
                    restitution = body.GetShapeList().Restitution;
                    radius = body.GetShapeList().GetSweepRadius();
                    isSensor = body.GetShapeList().IsSensor;
                }
                isBullet = body.IsBullet();
                // The body's current rotation is what gets saved.
                body_angle = body.GetAngle();
            }
            else if (!addedToWorldOnInitialization)
            {
                // Without a body, the values come from the stored mass data and shape. `radius` is
                // set to 1 so that the non-zero radius check in `loadAssets` lets a shape be
                // rebuilt.
                mass = massData.Mass;
                I = massData.I;
                friction = shape.Friction;
                restitution = shape.Restitution;
                radius = 1f;
            }
        }

        public override void loadAssets()
        {
            definition = new BodyDef();
            definition.IsBullet = isBullet;
            // The rebuilt body starts at the cached last position.
            definition.Position = lastPosition.toVec2();
            definition.Angle = body_angle;
            definition.AngularDamping = defaultdamping;

            massData = new MassData();
            massData.I = I;
            massData.Mass = mass;

            if (radius != 0)
            {
                if (!isBox)
                {

                    CircleDef sd = new CircleDef();
                    sd.Restitution = restitution;
                    sd.IsSensor = isSensor;
                    sd.Friction = friction;
                    sd.Radius = radius;
                    sd.Filter.CategoryBits = categoryBits;
                    sd.Filter.MaskBits = WorldInfo.getMaskBits(categoryBits);
                    shape = sd;
                }
                else
                {
                    PolygonDef pd = new PolygonDef();
                    pd.SetAsBox(width, height);
                    pd.Restitution = restitution;
                    pd.IsSensor = isSensor;
                    pd.Friction = friction;
                    pd.Filter.CategoryBits = categoryBits;
                    pd.Filter.MaskBits = WorldInfo.getMaskBits(categoryBits);
                    shape = pd;
                }

                if (addedToWorldOnInitialization)
                {
                    // The body is restored with its shape, mass, velocity and angle.
                    body = Game.getPhysics().getWorld().CreateBody(definition);
                    body.CreateShape(shape);
                    body.SetMass(massData);
                    body.SetLinearVelocity(lastVelocity.toVec2());
                    setAngle(body_angle);
                }
            }
        }

        public PhysBody() { }

        /// <summary>
        /// Builds a 2 by 2 box body with density 1 at the origin, rotated 2 radians, with no
        /// parent.
        /// </summary>
        public PhysBody(bool blah)
        {
            definition = new BodyDef();
            definition.MassData.Mass = 1f;
            definition.Position = new Vec2(0f, 0f);
            definition.FixedRotation = false;
            definition.Angle = 2f;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            shape = new PolygonDef();
            PolygonDef s = new PolygonDef();
            s.Density = 1f;
            s.SetAsBox(1f, 1f);
            s.Friction = defaultfriction;

            body.CreateShape(s);
            // `SetMassFromShapes` computes mass from the shape densities, replacing the mass set
            // on the definition.
            body.SetMassFromShapes();
            setAssets();
        }

        /// <summary>
        /// Builds the same 2 by 2 box as the constructor above, but attaches it to `parent`.
        /// </summary>
        public PhysBody(Ent parent)
        {
            definition = new BodyDef();
            definition.MassData.Mass = 1f;
            definition.Position = new Vec2(0f, 0f);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            definition.Angle = 2f;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef s = new PolygonDef();
            s.Density = 1f;
            s.SetAsBox(1f, 1f);
            s.Friction = defaultfriction;

            body.CreateShape(s);
            attachedToEnt = true;
            body.SetMassFromShapes();
            setParent(parent);
            setAssets();
        }


        /// <summary>
        /// `VertexCount` is fixed at 3, so only the first three coordinates form the shape.
        /// </summary>
        public PhysBody(Vector2 origin, Vec2[] polygonCoordinates, bool sensor)
        {
            definition = new BodyDef();
            definition.Position = new Vec2(origin.X, origin.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef pd = new PolygonDef();
            pd.Vertices = polygonCoordinates;
            pd.IsSensor = sensor;
            pd.Density = 1f;
            pd.Friction = defaultfriction;
            pd.VertexCount = 3;
            body.CreateShape(pd);
            body.SetMassFromShapes();
            setAssets();
        }

        /// <summary>
        /// Unlike the constructor above, this one uses every coordinate given and sets restitution
        /// to 0.1.
        /// </summary>
        public PhysBody(Ent parent, Vector2 origin, Vec2[] polygonCoordinates, bool sensor)
        {
            definition = new BodyDef();
            definition.Position = new Vec2(origin.X, origin.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef pd = new PolygonDef();
            pd.Vertices = polygonCoordinates;
            pd.IsSensor = sensor;
            pd.Density = 1f;
            pd.Restitution = 0.1f;
            pd.Friction = defaultfriction;
            pd.VertexCount = polygonCoordinates.Length;
            body.CreateShape(pd);
            body.SetMassFromShapes();
            attachedToEnt = true;
            setParent(parent);
            setAssets();
        }

        /// <summary>
        /// Builds a circle whose density is the mass divided by its area: radius 2 and mass 10 give
        /// area ≈ 12.57 and density ≈ 0.80. With `isSimple` set, no shape is created and the body
        /// only has mass. The `maskBits` argument is used directly, but only `categoryBits` is
        /// stored, so a later `loadAssets` derives the mask from `WorldInfo`.
        /// </summary>
        public PhysBody(Ent parent, Vector2 position, float radius, float mass, bool isSensor, bool isSimple, ushort categoryBits, ushort maskBits)
        {
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            if (!isSimple)
            {
                CircleDef cd = new CircleDef();
                cd.Radius = radius;
                float area = (float)Math.PI * (radius * radius);
                float density = mass / area;
                cd.Density = density;
                cd.Friction = defaultfriction;
                cd.Restitution = defaultRestitution;
                cd.IsSensor = isSensor;
                cd.Filter.CategoryBits = categoryBits;
                cd.Filter.MaskBits = maskBits;
                body.CreateShape(cd);
            }
            this.categoryBits = categoryBits;

            massData = new MassData();
            massData.Mass = mass;
            if (!isSensor)
            {
                // I = 0.4·m·r²: radius 2 and mass 10 give I = 16. Sensors get I = 0.
                massData.I = (0.4f * mass) * radius * radius;
            }
            else
            {
                massData.I = 0f;
            }
            body.SetMass(massData);

            attachedToEnt = true;

            setParent(parent);
            setAssets();
        }

        /// <summary>
        /// The mass from the shape is computed first and then replaced by `SetMass`, with the same
        /// mass and I = 0.4·m·r².
        /// </summary>
        public PhysBody(Ent parent, Vector2 position, float radius, float mass)
        {
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            CircleDef cd = new CircleDef();
            cd.Radius = radius;
            float area = (float)Math.PI * (radius * radius);
            float density = mass / area;
            cd.Density = density;
            cd.Friction = defaultfriction;
            cd.Restitution = defaultRestitution;
            body.CreateShape(cd);
            body.SetMassFromShapes();
            massData = new MassData();
            massData.Mass = mass;
            massData.I = (0.4f * mass) * radius * radius;
            body.SetMass(massData);
            attachedToEnt = true;
            setParent(parent);
            setAssets();
        }

        public PhysBody(Ent parent, Vector2 position, float width, float height, float mass, float angle, float friction)
        {
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef pd = new PolygonDef();
            pd.SetAsBox(width, height);
            // After the mass from the shape is computed, `SetMass` replaces it with the given mass
            // and I = 0.
            float area = width * height;
            float density = mass / area;
            pd.Density = density;
            pd.Friction = friction;
            pd.Restitution = defaultRestitution;
            shape = pd;
            body.CreateShape(pd);
            body.SetMassFromShapes();
            massData = new MassData();
            massData.Mass = mass;
            massData.I = 0;
            body.SetMass(massData);
            setAngle(angle);

            isBox = true;
            this.width = width;
            this.height = height;

            attachedToEnt = true;

            setParent(parent);
            setAssets();
        }

        /// <summary>
        /// Creates no body; `setParent` only stores the ent, and `setAssets` fills the plain fields
        /// from `mass` and `shape`. `init` places the body in the world later.
        /// </summary>
        public PhysBody(Ent parent, BodyDef def, MassData mass, ShapeDef shape)
        {
            this.definition = def;
            this.massData = mass;
            this.shape = shape;
            addedToWorldOnInitialization = false;

            setParent(parent);
            setAssets();
        }

        public PhysBody(Ent parent, BodyDef def, MassData mass, ShapeDef shape, bool makeInWorld)
        {
            this.definition = def;
            this.massData = mass;
            this.shape = shape;
            this.addedToWorldOnInitialization = makeInWorld;
            // With `makeInWorld` set, the body is created immediately; otherwise this behaves like
            // the constructor above.
            if (makeInWorld)
            {
                body = Game.getPhysics().getWorld().CreateBody(definition);
                body.CreateShape(shape);
                body.SetMass(massData);
            }

            setParent(parent);
            setAssets();
        }

        /// <summary>
        /// These setters need an existing body. Each replaces the body's mass data and then calls
        /// `setAssets` so the saved fields match.
        /// </summary>
        public void setMass(float mass, float I)
        {
            massData = new MassData();
            massData.Mass = mass;
            massData.I = I;
            body.SetMass(massData);
            setAssets();
        }

        public void setStatic()
        {
            massData = new MassData();
            // A mass of zero makes Box2D treat the body as static.
            massData.Mass = 0;
            body.SetMass(massData);
            setAssets();
        }

        /// <summary>
        /// Adds a sensor polygon to the existing body, then recomputes mass from all shapes, which
        /// replaces any mass set earlier with `setMass`.
        /// </summary>
        public void addSensorShape(Vec2[] points)
        {
            PolygonDef pd = new PolygonDef();
            pd.Vertices = points;
            pd.VertexCount = points.Length;
            pd.IsSensor = true;
            pd.Density = 1f;
            pd.Restitution = defaultRestitution;
            pd.Friction = defaultfriction;
            body.CreateShape(pd);
            body.SetMassFromShapes();
            setAssets();
        }

        public override void setParent(Ent p)
        {
            this.parent = p;
            if (body != null)
            {
                // The ent is stored as the body's user data. If there is no body yet, `init` or
                // `update` sets it later.
                body.SetUserData(p);
            }
        }

        public void setInertia(float I)
        {
            massData = new MassData();
            // Keeps the body's current mass and changes only the inertia.
            massData.Mass = body.GetMass();
            massData.I = I;
            body.SetMass(massData);
            setAssets();
        }

        public void setNoRotation()
        {
            massData = new MassData();
            massData.Mass = body.GetMass();
            massData.I = 0;
            body.SetMass(massData);
            setAssets();
        }

        /// <summary>
        /// Needs `definition`, `shape` and `massData` to be set already, as the constructors that
        /// take a `BodyDef` do. If `shape` is null, the body is created but left without a shape,
        /// mass or registration.
        /// </summary>
        public void init(Vector2 pos, Vector2 velocity)
        {
            definition.Position = pos.toVec2();
            body = Game.getPhysics().getWorld().CreateBody(definition);
            if (body != null && shape != null)
            {
                body.CreateShape(shape);
                body.SetMass(massData);
                body.SetUserData(parent);
                body.SetLinearVelocity(velocity.toVec2());
                this.lastPosition = pos;
                setAssets();
                if (pulledByGravity)
                {
                    Game.physics.add(this);
                }
            }
        }

        public void makeSensor(Vector2 position, float radius)
        {
            // The body is dropped from the physics manager before being replaced by a new circle
            // sensor in the sensor category. The new body gets no user data here; `update` sets it
            // on the next tick because `attachedToEnt` is true.
            Game.getPhysics().remove(this);
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);

            CircleDef cd = new CircleDef();
            cd.Radius = radius;
            cd.Density = 1f;
            cd.IsSensor = true;
            cd.Filter.CategoryBits = WorldInfo.SENSOR_MASK;
            cd.Filter.MaskBits = WorldInfo.getMaskBits(WorldInfo.SENSOR_MASK);
            body.CreateShape(cd);
            massData.Mass = 1f;
            body.SetMass(massData);
            attachedToEnt = true;
            setAssets();
        }

        public override void die()
        {
            // Removes this body from the game's physics manager.
            Game.getPhysics().remove(this);
        }

        public Body getBody()
        {
            return body;
        }

        public float getAngle()
        {
            return body.GetAngle();
        }

        /// <summary>
        /// Returns the cached value from the last `update` or `setPosition`, not a live read from
        /// Box2D.
        /// </summary>
        public Vector2 getPosition()
        {
            return this.lastPosition;
        }

        public Vector2 getVelocity()
        {
            return this.lastVelocity;
        }

        public void setAngle(float angle)
        {
            body_angle = angle;
            body.SetXForm(body.GetPosition(), angle);
        }

        public float getRadius()
        {
            return body.GetShapeList().GetSweepRadius();
        }

        public void applyForce(Vector2 force)
        {
            body.ApplyForce(new Vec2(force.X, force.Y), body.GetPosition());
        }


        public void applyForce(Vector2 force, Vector2 location)
        {
            // `location` is an offset from the body's position in world axes; it does not turn
            // with the body.
            body.ApplyForce(new Vec2(force.X, force.Y), new Vec2(body.GetPosition().X + location.X, body.GetPosition().Y + location.Y));
        }

        public void setAsBullet()
        {
            body.SetBullet(true);
            setAssets();
        }

        public void setPosition(Vector2 position)
        {
            // The body's angle is kept, and the cache is updated at once so that `getPosition`
            // reflects the move before the next `update`.
            body.SetXForm(position.toVec2(), body.GetAngle());
            this.lastPosition = position;
        }

        public void setVelocity(Vector2 velocity)
        {
            body.SetLinearVelocity(velocity.toVec2());
            this.lastVelocity = velocity;
        }


        public override void update(GameTime delta)
        {
            // Puts the ent back as user data when it is missing, as after `makeSensor`.
            if (hasParent() && body.GetUserData() == null)
            {
                body.SetUserData(parent);
            }

            if (getBody() != null)
            {
                // Caches the body's velocity and position for `getVelocity`, `getPosition` and
                // saving.
                lastVelocity.X = getBody().GetLinearVelocity().X;
                lastVelocity.Y = getBody().GetLinearVelocity().Y;
                lastPosition.X = getBody().GetPosition().X;
                lastPosition.Y = getBody().GetPosition().Y;
            }
        }
        public override void render(GameTime delta)
        {
            // no-op
        }
        public override String getType()
        {
            return "PhysBody";
        }
        public override Ent getParent()
        {
            return parent;
        }
        public bool hasParent()
        {
            return attachedToEnt;
        }
        /// <summary>
        /// Messages are ignored.
        /// </summary>
        public override void receiveMessage(Message m)
        {

        }

    }
}
