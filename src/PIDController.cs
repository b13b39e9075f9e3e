/*
 * Computes proportional-integral-derivative corrections for a scalar, an angle or a vector. All
 * three methods share one error history, so each instance should serve a single quantity;
 * CameraController keeps separate instances for zoom and rotation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Box2DX.Dynamics;
using Box2DX.Common;

using Moonwalk.Info;
using System.Xml.Serialization;

namespace Moonwalk
{
    class PIDController
    {
        public float kP;
        public float kD;
        public float kI;
        Vector2 deltaError;
        Vector2 lastError;
        Vector2 sumError;
        Vector2 error;

        public float threshold;

        public PIDController()
        {

        }

        public PIDController(float P, float D,float I,float threshold)
        {
            this.kP = P;
            this.kD = D;
            this.kI = I;
            this.deltaError = Vector2.Zero;
            this.sumError = Vector2.Zero;
            this.error = Vector2.Zero;
            this.threshold = threshold;
        }

        public float getNextOutput(GameTime t, float state, float target)
        {
            
                error.X = target - state;
            // Inside the dead zone the output is zero and the history is left untouched, so the
            // next derivative compares against the last error outside it.
            if (Math.Abs(error.X) < threshold)
            {
                return 0f;
            }
            deltaError = error - lastError;
            sumError += error;
            lastError = error;
            // With kP .03 and kD .01, an error of .5 after a previous .4 gives .015 + .001 = .016.
            return kP *error.X + kD*deltaError.X + kI*sumError.X;
        }

        /// <summary>
        /// Same steps as getNextOutput, but the error comes from Helpers.angleDifference instead of
        /// plain subtraction.
        /// </summary>
        public float getNextAngleOutput(GameTime t, float state, float target)
        {
            error.X = Helpers.angleDifference(target,state);//error= difference between target angle and current angle.
            
            if (Math.Abs(error.X) < threshold)
            {
                return 0f;
            }
            deltaError = error - lastError;
            sumError += error;
            lastError = error;
            return kP * error.X + kD * deltaError.X + kI * sumError.X;
        }

        public Vector2 getNextVectorOutput(GameTime t, Vector2 state, Vector2 target)
        {
            // Both components are used here, and the dead zone compares the error vector's length
            // with threshold.
            error = target - state;
            if (error.Length() < threshold)
            {
                return Vector2.Zero;
            }
            deltaError = error - lastError;
            sumError += error;
            lastError = error;
            return kP*error + kD*deltaError + kI*sumError;
        }

        /// <summary>
        /// Clears the accumulated sum and derivative state.
        /// </summary>
        public void reset()
        {
            this.deltaError = Vector2.Zero;
            this.sumError = Vector2.Zero;
            this.error = Vector2.Zero;
        }

    }
}
