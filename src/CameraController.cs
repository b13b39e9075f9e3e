/*
 * Moves a 2D camera after a target entity each frame. update first calls trackTarget, which sets a
 * pan velocity toward a point ahead of the target and uses a PID controller to turn the camera
 * toward an angle taken from the nearest planet. It then advances position and zoom. The camera
 * receives the position from before this frame's velocity is added, so it trails pos by one step.
 * Zoom is driven by a second PID controller toward a target that grows as the target nears a
 * planet, and mouse-wheel input only nudges the zoom velocity that this controller then
 * overwrites.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Box2DX.Dynamics;
using Box2DX.Common;
using TomShane.Neoforce.Controls;

using Moonwalk.Info;

using System.Xml.Serialization;

namespace Moonwalk
{
    [Serializable()]
    [XmlRoot("CameraController", IsNullable = true)]
    public class CameraController
    {
        private XNA2dCamera camera;
        public float targetRotation;
        [XmlIgnore]
        private Ent target;
        public Vector2 velocity;
        public Vector2 pos;
        public float zoomVelocity;
        /// <summary>
        /// Gain from distance to pan speed in trackTarget; larger values close the gap faster.
        /// </summary>
        private float elasticity;
        private float rotateP = .05f;
        private float rotateD = .025f;
        private PIDController rotationController;

        public float minZoom = .1f;
        public float maxZoom = 1.25f;
        public float currentZoom = 1f;
        public float targetZoom = 1f;
        public bool targetingEnt = true;
        private PIDController zoomController;

        /// <summary>
        /// Dead zone in screen units: when the look-ahead point is within this distance,
        /// trackTarget leaves velocity unchanged.
        /// </summary>
        private float threshold = .5f;


        public CameraController(XNA2dCamera c,float elasticity,Vector2 pos)
        {
            camera = c;
            this.elasticity = elasticity;
            this.pos = pos;
            // Both controllers return zero once their error is under .001, so tiny residual errors
            // stop causing adjustments.
            this.rotationController = new PIDController(rotateP, rotateD, 0, .001f);
            this.zoomController = new PIDController(.03f, .01f, 0, .001f);
        }
        private void pidToZoom(GameTime t)
        {
            zoomVelocity = zoomController.getNextOutput(t, currentZoom, targetZoom);
        }
        private void pidToRotate(GameTime t)
        {
            float nextRotation = rotationController.getNextAngleOutput(t,camera.Rotation, targetRotation);
            camera.Rotation += nextRotation;
        }
        public void setElasticity(float e)
        {
            this.elasticity = e;
        }
        public void setTarget(Ent t)
        {
            this.target = t;
        }
        public XNA2dCamera getCamera()
        {
            return this.camera;
        }
        public Ent getTarget()
        {
            return this.target;
        }

        public void setZoomVelocity(float mousewheel)
        {
            // Scaled by currentZoom so a wheel step changes zoom in proportion to itself; a wheel
            // delta of 120 at zoom 1 adds -0.036, and the damping then leaves -0.0216 from a
            // standing start.
            this.zoomVelocity += currentZoom * mousewheel * .0003f * -1;
            this.zoomVelocity *= .6f;
        }
        public void update(GameTime delta)
        {
            trackTarget(delta);
            camera.Position = this.pos;
            this.pos += this.velocity;

            // Applies the velocity left by the last PID step or wheel input; pidToZoom below
            // replaces it for the next frame.
            currentZoom +=zoomVelocity;
            // Clamping and the planet-based zoom target apply only while following an entity.
            if (targetingEnt)
            {
                if (currentZoom < minZoom)
                {
                    currentZoom = minZoom;
                }
                if (currentZoom > maxZoom)
                {
                    currentZoom = maxZoom;
                }
                Ent planet = Game.closestPlanetTo(target);
                if (planet != null)
                {
                    // Target zoom is the planet's sweep radius over the polar X of the
                    // target-to-planet offset, divided by 1.25: radius 5 at distance 10 gives 0.4.
                    targetZoom = (planet.getBody().getBody().GetShapeList().GetSweepRadius() / Helpers.rectangularToPolar(target.getBody().lastPosition - Game.closestPlanetTo(target).getBody().lastPosition).X) / 1.25f;
                }
                else
                {
                    targetZoom = 1f;
                }
            }
            // A zero distance makes targetZoom infinite; this falls back to zoom 1 and stops the
            // zoom motion.
            if(float.IsInfinity(targetZoom)||float.IsNaN(currentZoom)){
                targetZoom = 1f;
                zoomVelocity = 0f;

            }
            pidToZoom(delta);
            camera.Zoom = new Vector2(currentZoom, currentZoom);
        }
        public void render(GameTime delta)
        {

        }
        public void trackTarget(GameTime delta)
        {
            if (target != null)
            {
                Vector2 v = Helpers.worldToScreen(Helpers.toVector2(target.getBody().getBody().GetPosition()));
                Vector2 vplusVelocity = v;
                // Body velocity converted to screen units; half of it is added so the camera leads
                // the target in its direction of travel.
                Vector2 velocity = new Vector2(target.getBody().getBody().GetLinearVelocity().X * WorldInfo.WORLD_TO_SCREEN, target.getBody().getBody().GetLinearVelocity().Y * WorldInfo.WORLD_TO_SCREEN);
                vplusVelocity += velocity / 2;
                vplusVelocity -= pos;
                float dist = vplusVelocity.Length();
                Ent planetClosestToEnt = Game.closestPlanetTo(target);
                Vector2 directionToGo = Vector2.Normalize(vplusVelocity);
                float targetRot = 0;
                if (planetClosestToEnt != null)
                {
                    // Target angle is the negated sum of a quarter turn and the polar angle of the
                    // offset from the planet to the target.
                    targetRot = -1*(Helpers.rectangularToPolar(v - Helpers.worldToScreen(planetClosestToEnt.getBody().lastPosition)).Y + Helpers.QUARTERROTATION);
                }
                float factor;
                if (dist > threshold)
                {
                    // Pan speed grows linearly past the dead zone: a distance of 10.5 with
                    // elasticity .1 gives speed 1 per update.
                    factor = (dist - threshold) * elasticity;
                    directionToGo *= factor;
                    this.velocity = directionToGo;
                }
                this.targetRotation = targetRot;
                pidToRotate(delta);
            }

        }


    }
}
