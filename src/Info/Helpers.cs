using System;
using Microsoft.Xna.Framework;
using Box2DX.Dynamics;
using Box2DX.Collision;
using Box2DX.Common;
using Math = System.Math;


namespace Moonwalk.Info
{
    static class Helpers
    {
        public const float FULLROTATION = (float)(Math.PI * 2);
        public const float QUARTERROTATION = (float)(Math.PI / 2);

        public static Random generator = new Random();

        /// <summary>
        /// Like transform, but converts for Screen ---> World Coordinates
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public static Vector2 screenToWorld(Vector2 other)
        {
            // Only scales; the camera is not taken into account.
            return new Vector2(other.X * WorldInfo.SCREEN_TO_WORLD, other.Y * WorldInfo.SCREEN_TO_WORLD);
        }

        /// <summary>
        /// Inverts the camera transform, then converts for Screen ---> World Coordinates.
        /// </summary>
        /// <param name="other">Coordinates to convert</param>
        /// <returns></returns>
        public static Vector2 invertScreenTransform(Vector2 other)
        {
            // Undoes the camera transform before scaling.
            Vector2 temp = Vector2.Transform(other, Matrix.Invert(Game.transform));
            return screenToWorld(temp);
        }

        /// <summary>
        /// Like transform, but converts for World ---> Screen Coordinates 
        /// Useful for checking on-screen information.
        /// </summary>
        /// <param name="other">Coordinates to convert</param>
        /// <returns></returns>
        public static Vector2 transformToScreen(Vector2 other)
        {
            // Scaled to screen units first, since the camera transform works in those; the
            // reverse of invertScreenTransform.
            return Vector2.Transform(worldToScreen(other), Game.transform);
        }

        /// <summary>
        /// Converts world to screen by multiplying. 
        /// WARNING: Should not be used to compute movement
        /// of objects in worldspace! Only graphics!
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public static Vector2 worldToScreen(Vector2 other)
        {
            return new Vector2(other.X * WorldInfo.WORLD_TO_SCREEN, other.Y * WorldInfo.WORLD_TO_SCREEN);
        }

        /// <summary>
        /// Converts a polar coordinate (theta, r) pair into cartesian coordinates.
        /// </summary>
        /// <param name="theta">angle</param>
        /// <param name="r">radius</param>
        /// <returns>cartesian coordinates</returns>
        public static Vector2 polarToRectangular(float theta, float r)
        {
            // Example: theta pi/2, r 2 gives (0, 2).
            return new Vector2((float)(r * Math.Cos(theta)), (float)(r * Math.Sin(theta)));
        }

        //See above
        public static Vector2 polarToRectangular(Vector2 other)
        {
            // Here X is the angle and Y the radius.
            return new Vector2((float)(other.Y * Math.Cos(other.X)), (float)(other.Y * Math.Sin(other.X)));
        }

        //Converts a cartesian (x,y) vector into a polar (r,theta) vector
        public static Vector2 rectangularToPolar(Vector2 other)
        {
            // Returns (r, theta), the reverse of the (theta, r) order polarToRectangular takes.
            // Example: (0, 2) gives (2, pi/2).
            return new Vector2(other.Length(), (float)Math.Atan2(other.Y, other.X));
        }

        public static Vector2 toVector2(this Box2DX.Common.Vec2 other)
        {
            return new Vector2(other.X, other.Y);
        }

        /// <summary>
        /// Returns the minimum difference in angle between
        /// angle0, and angle1. Can be negative if needed.
        /// The difference must be relative (see relativeAngle)
        /// </summary>
        /// <param name="angle0"></param>
        /// <param name="angle1"></param>
        /// <returns></returns>
        public static float angleDifference(float angle0, float angle1)
        {
            // C# % keeps the sign of the dividend, so a negative sum gives a d below -pi, and the
            // branch adds 2pi. Example: angle0 0, angle1 3pi/2 gives 0.5pi.
            float d = (float)((angle0 + Math.PI - angle1) % (2*Math.PI) - Math.PI);
            if (Math.Abs(d) > Math.PI)
            {
                return (float)((2 * Math.PI) + d);
            }
            else
            {
                return d;
            }
        }

        /// <summary>
        /// Computes an absolute angle based on the relative angle and
        /// the nearest planet. 
        /// </summary>
        /// <param name="relativeAngle"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static float absoluteAngle(float relativeAngle, Ent parent)
        {
            // With no planet the angle is left unchanged.
            Ent planet = Game.closestPlanetTo(parent);
            if (planet == null)
            {
                return relativeAngle;
            }
            // Vector from the planet centre to the parent.
            Vector3 toPlanet = new Vector3(parent.getBody().lastPosition.X, parent.getBody().lastPosition.Y, 0) - new Vector3(planet.getBody().lastPosition.X, planet.getBody().lastPosition.Y, 0);
            Vector3 zIn = new Vector3(0, 0, 1);

            // Crossing with -z turns the outward vector 90 degrees to lie along the surface. If
            // the parent sits exactly on the planet centre, Normalize gets a zero vector.
            Vector3 ztoPlanet = Vector3.Cross(toPlanet, zIn * -1);
            Vector2 ztoPlanetNormal = Vector2.Normalize(new Vector2(ztoPlanet.X, ztoPlanet.Y));
            float surfaceAngle = Helpers.rectangularToPolar(ztoPlanetNormal).Y;
            return relativeAngle + surfaceAngle;
        }

        /// <summary>
        /// The opposite operation as above (with regards to the above function)
        /// </summary>
        /// <param name="absoluteAngle"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static float relativeAngle(float absoluteAngle, Ent parent)
        {
            Ent planet = Game.closestPlanetTo(parent);
            if (planet == null)
            {
                return absoluteAngle;
            }
            Vector2 planetVector = planet.getBody().lastPosition;
            Vector3 toPlanet = new Vector3(parent.getBody().lastPosition.X, parent.getBody().lastPosition.Y, 0) -
                                new Vector3( planetVector.X,  planetVector.Y, 0);
            Vector3 zIn = new Vector3(0, 0, 1);

            Vector3 ztoPlanet = Vector3.Cross(toPlanet, zIn * -1);
            Vector2 ztoPlanetNormal = Vector2.Normalize(new Vector2(ztoPlanet.X, ztoPlanet.Y));
            float surfaceAngle = Helpers.rectangularToPolar(ztoPlanetNormal).Y;
            // The surface angle is found the same way as in absoluteAngle, so the two undo each
            // other at the same position.
            return absoluteAngle - surfaceAngle;
        }

        //Converts a Vector2 into Vec2.
        public static Vec2 toVec2(this Vector2 other)
        {
            return new Vec2(other.X, other.Y);
        }
    }
}
