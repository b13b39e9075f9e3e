using System;
using System.Linq;
using Box2DX.Dynamics;
using System.Collections.Generic;
using Box2DX.Common;
using Box2DX;
using Microsoft.Xna.Framework;
using Box2DX.Collision;

namespace Moonwalk
{
   /// <summary>
   /// Owns the Box2D world and records this step's contact points so that collision queries can be
   /// answered after the step.
   /// </summary>
   public class PhysicsManager : ContactListener
   {
      private List<ContactPoint> contacts;
      private World world;

      //PhysBodies once added to the physics manager becomes the definitive state
      //    of that object. All information flows from the physBody to its owners.
      private List<PhysBody> bodies;
      private List<PhysBody> gravitationalBodies;

      /// <summary>
      /// The world is centred on the origin; for example, a size of 1000 gives bounds from -500 to
      /// 500. There is no built-in gravity.
      /// </summary>
      public PhysicsManager(Vector2 worldSize)
      {
         AABB aabb; // Bounds for the world. 
         aabb.LowerBound = new Vec2(-worldSize.X / 2.0f, -worldSize.Y / 2.0f);
         aabb.UpperBound = new Vec2(worldSize.X / 2.0f, worldSize.Y / 2.0f);
         world = new World(aabb, new Vec2(0f, 0f), true);
         contacts = new List<ContactPoint>();
         bodies = new List<PhysBody>();
         gravitationalBodies = new List<PhysBody>();

         world.SetContactListener(this);
         world.SetWarmStarting(true);
      }

      /// <summary>
      /// Counts only contacts where bodyA is the second shape and the other shape is not a sensor.
      /// </summary>
      public int numCollisions(PhysBody bodyA)
      {
         int collisions = 0;

         foreach (ContactPoint point in contacts)
         {
            // Only the first shape of each body is compared, so bodies with several shapes match
            // on that one alone.
            if (point.Shape2.Equals(bodyA.getBody().GetShapeList()) &&
               !point.Shape1.IsSensor)
            {
               collisions++;
            }
         }

         return collisions;
      }

      public List<Box2DX.Dynamics.Body> collisionsOf(PhysBody bodyA)
      {
         List<Body> bodiesHit = new List<Body>();
         foreach (ContactPoint point in contacts)
         {
            if (point.Shape1.Equals(bodyA.getBody().GetShapeList()) &&
                !point.Shape2.IsSensor)
            {
               bodiesHit.Add(point.Shape2.GetBody());
            }
            if (point.Shape2.Equals(bodyA.getBody().GetShapeList()) &&
                !point.Shape1.IsSensor)
            {
               bodiesHit.Add(point.Shape1.GetBody());
            }
         }
         return bodiesHit;
      }

      public bool collides(PhysBody bodyA, PhysBody bodyB)
      {
         foreach (ContactPoint point in contacts)
         {
            if (point.Shape1.Equals(bodyA.getBody().GetShapeList()) ||
                  point.Shape2.Equals(bodyA.getBody().GetShapeList()))
            {
               if (point.Shape1.Equals(bodyB.getBody().GetShapeList()) ||
                     point.Shape2.Equals(bodyB.getBody().GetShapeList()))
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Registers a physbody for management by the physics engine
      /// Any changes to the PhysBody from the godspeed of the physics
      /// manager will conflict, and the user's modifications will likely be 
      /// deleted.
      /// </summary>
      public void add(PhysBody phys)
      {
         bodies.Add(phys);
         if (phys.pulledByGravity) { gravitationalBodies.Add(phys); }
      }

      /// <summary>
      /// Persisted contacts are recorded too, so touching that lasts several steps still shows up
      /// in each step's list.
      /// </summary>
      public override void Persist(ContactPoint p)
      {
         base.Add(p);
         contacts.Add(p);
      }

      /// <summary>
      /// Removes a physbody from the physics manager.
      /// </summary>
      public void remove(PhysBody phys)
      {
         // The Box2D body is destroyed, so the PhysBody must not be stepped or queried afterwards.
         if (world != null)
         {
            if (phys != null && phys.getBody() != null)
            {
               world.DestroyBody(phys.getBody());
               bodies.Remove(phys);
               if (phys.pulledByGravity) { gravitationalBodies.Remove(phys); }
            }
         }
      }

      public World getWorld()
      {
         return world;
      }

      public List<PhysBody> getBodes()
      {
         return bodies;
      }

      public List<PhysBody> getGravitationalBodies()
      {
         return gravitationalBodies;
      }

      public override void Add(ContactPoint point)
      {
         base.Add(point);
         contacts.Add(point);
      }

      public override void Remove(ContactPoint point)
      {
         base.Remove(point);
         contacts.Remove(point);
      }


      /// <summary>
      /// Adds a previously unregistered physBody to the managers collection of bodies.
      /// </summary>
      /// <param name="body">The body that is to be added.</param>
      public void Add(PhysBody body)
      {
         bodies.Add(body);
         if (body.pulledByGravity) { gravitationalBodies.Add(body); }
      }

      /// <summary>
      /// The step is a fixed 1/60 s whatever the frame time. The contacts are cleared first so the
      /// list holds only this step's callbacks.
      /// </summary>
      public void update(GameTime t)
      {
         const float timeStep = 1.0f / 60.0f;
         const int iterations = 5;
         const int iterations2 = iterations / 2;
         contacts.Clear();
         world.Step(timeStep, iterations, iterations2);
      }

      /// <summary>
      /// A zero step keeps contact callbacks running without moving any body.
      /// </summary>
      public void updateFrozen()
      {
         contacts.Clear();
         world.Step(0, 1, 1);
      }

      public void render() { }
   }
}
