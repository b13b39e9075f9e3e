/*
 * Keeps a body on an elliptical orbit by setting its linear velocity every update rather than
 * applying forces. The constructor derives the semi-axes and tilt from a given center and the
 * orbited body's position, which serves as the focus. computeNextVelocity returns the ellipse's
 * tangent at the body's current angle about the center, and update scales it by angularVelocity
 * and also sets the body's spin. The ellipse is drawn as an overlay only when the latest of the
 * ZoomOut and ZoomIn messages was ZoomOut.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Box2DX.Dynamics;
using Box2DX.Common;
using Moonwalk.Info;

namespace Moonwalk
{
    [XmlRoot("KeplerOrbit", IsNullable = true)]
    public class KeplerOrbit : system
    {
        private Ent parent;

        //for culculation of velocity
        public float a, b;
        public Vector2 center;
        public Vector2 focus;
        public float eccentricity;
        public float phi;
        public float angularVelocity;
        public float rotationSpeed;
        public bool renderingActive;
        [XmlIgnore]
        public Vector2 lastDeltaLinearVelocity;

        //-2 marks a value that has not been computed yet
        public float cosPhi = -2;
        public float sinPhi = -2;

        public KeplerOrbit() { }
        public KeplerOrbit(Ent parent, Ent bodyToOrbit, Vector2 center, float eccentricity, float angularVelocity,float rotationSpeed)
        {
            this.parent = parent;
            this.center = center;
            this.focus = Helpers.toVector2(bodyToOrbit.getBody().getBody().GetPosition());
            this.eccentricity = eccentricity;
            float focusToCenter = Vector2.Distance(focus, center);
            if (eccentricity != 0)
            {
                // The focus-to-center distance equals a times eccentricity, so a = c/e and b =
                // a*sqrt(1-e^2): c = 3 with e = 0.6 gives a = 5 and b = 4.
                this.a = focusToCenter / eccentricity;
                this.b = (float)Math.Sqrt(-a * a * (eccentricity * eccentricity - 1));
            }
            else
            {
                // With zero eccentricity the orbit is a circle whose radius is the body's current
                // distance from the center.
                this.a = Vector2.Distance(center, Helpers.toVector2(parent.getBody().getBody().GetPosition()));
                this.b = a;
            }
            // The tilt of the major axis is the polar angle of the focus-to-center direction.
            this.phi = Helpers.rectangularToPolar(center - focus).Y;
            this.angularVelocity = angularVelocity;
            this.rotationSpeed = rotationSpeed;

        }

        public override String getType()
        {
            return "KeplerOrbit";
        }

        public Vector2 computeNextVelocity()
        {
            // -2 lies outside the range of sine and cosine, so it marks values not yet computed;
            // once cached, they are not recomputed if phi changes.
            if (cosPhi == -2)
                 cosPhi = (float)Math.Cos(phi);
            if(sinPhi == -2)
                sinPhi = (float)Math.Sin(phi);
            float t = Helpers.rectangularToPolar(parent.getBody().lastPosition - center).Y;
            float cosT =(float) Math.Cos(t);
            float sinT = (float)Math.Sin(t);
            // Derivative of the point (a cos t, b sin t) rotated by phi, using the body's polar
            // angle about the center as t.
            float velocityX = (float)(-b * (sinPhi * cosT) - a * (cosPhi * sinT));
            float velocityY = (float)(b * (cosPhi * cosT) - a * (sinPhi * sinT));
            return new Vector2(velocityX, velocityY);
        }

        public override void die()
        {
        }
        public override Ent getParent()
        {
            return parent;
        }

        public override void render(GameTime delta)
        {
            if (renderingActive)
                renderOverlay();
        }
        public void renderOverlay()
        {
            // Overlay alpha is 2.5 divided by zoom: zoom 0.1 gives 25, zoom 1.25 gives 2.
            SimpleGraphics.drawEllipse(center, a, b, phi, new Color((byte)255, (byte)255, (byte)255, (byte)(2.5f / Game.cameraController.currentZoom)));
        }

        public override void loadAssets()
        {
        }
        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override void update(GameTime delta)
        {
            //rotate and set velocity
            Vec2 v = parent.getBody().getBody().GetLinearVelocity();
            Vector2 currentLinearVelocity = new Vector2(v.X, v.Y);
            Vector2 requiredLinearVelocity = computeNextVelocity() * angularVelocity;
            // Kept only as this step's change in velocity; it is not saved to XML.
            lastDeltaLinearVelocity = requiredLinearVelocity - currentLinearVelocity;
            //calculate deltaV here for animation purposes
            parent.getBody().getBody().SetLinearVelocity(Helpers.toVec2(requiredLinearVelocity));
            // Spin is set to a fixed value every update, replacing any angular velocity the
            // physics step produced.
            parent.getBody().getBody().SetAngularVelocity(rotationSpeed);
        }

        public override void receiveMessage(Message m)
        {
            if (m.header == "ZoomOut")
            {
                this.renderingActive = true;
                return;
            }
            if (m.header == "ZoomIn")
            {
                this.renderingActive = false;
                return;
            }
        }
    }
}
