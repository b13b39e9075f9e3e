// Small replacement for the ProjectMercury particle library, written for this port.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProjectMercury.Emitters;

namespace ProjectMercury.Modifiers
{
    /// <summary>Changes live particles every update.</summary>
    public abstract class Modifier
    {
        /// <summary>Applies the modifier to one live particle.</summary>
        public abstract void Process(float elapsedSeconds, Particle particle);

        public abstract Modifier DeepCopy();
    }

    public class ModifierCollection : List<Modifier>
    {
    }

    /// <summary>
    /// Fades particles linearly from InitialOpacity at release to UltimateOpacity at the end of
    /// their life.
    /// </summary>
    public class OpacityFadeModifier : Modifier
    {
        public float InitialOpacity = 1f;
        public float UltimateOpacity = 0f;

        public override void Process(float elapsedSeconds, Particle particle)
        {
            float ratio = particle.Term > 0f ? MathHelper.Clamp(particle.Age / particle.Term, 0f, 1f) : 1f;
            particle.Opacity = MathHelper.Lerp(InitialOpacity, UltimateOpacity, ratio);
        }

        public override Modifier DeepCopy()
        {
            return new OpacityFadeModifier { InitialOpacity = InitialOpacity, UltimateOpacity = UltimateOpacity };
        }
    }
}
