// Small replacement for the ProjectMercury particle library, written for this port.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    /// <summary>How the renderer blends an emitter's particles.</summary>
    public enum EmitterBlendMode
    {
        Alpha
    }

    /// <summary>One live particle. Positions and velocities are in the caller's units (the game
    /// uses screen pixels, drawn through the camera transform).</summary>
    public class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        /// <summary>Seconds since release.</summary>
        public float Age;
        /// <summary>The emitter's total time at release, in seconds.</summary>
        public float Inception;
        /// <summary>Lifetime in seconds.</summary>
        public float Term;
        public Color Colour;
        /// <summary>0 = invisible, 1 = opaque.</summary>
        public float Opacity;
        public float Scale;
        public float Rotation;
    }

    /// <summary>
    /// Releases particles when triggered, then moves, ages and modifies them.
    /// </summary>
    public class Emitter
    {
        private static readonly Random random = new Random();

        public string Name;

        /// <summary>Most particles alive at once; further releases are skipped.</summary>
        public int Budget = 1000;

        /// <summary>Particle lifetime in seconds.</summary>
        public float Term = 1f;

        /// <summary>Particles released per Trigger call.</summary>
        public int ReleaseQuantity = 1;

        /// <summary>Speed in units per second, in a random direction.</summary>
        public float ReleaseSpeed;

        /// <summary>The release speed is picked in [ReleaseSpeed - v, ReleaseSpeed + v].</summary>
        public float ReleaseSpeedVariation;

        /// <summary>Velocity added to every released particle.</summary>
        public Vector2 ReleaseImpulse;

        public Color ReleaseColour = Color.White;
        public float ReleaseOpacity = 1f;

        /// <summary>Scale factor applied to the texture when drawn.</summary>
        public float ReleaseScale = 1f;

        /// <summary>The release scale is picked in [ReleaseScale - v, ReleaseScale + v].</summary>
        public float ReleaseScaleVariation;

        /// <summary>Content asset name of the particle texture.</summary>
        public string ParticleTextureAssetName;

        public Texture2D ParticleTexture;

        public EmitterBlendMode BlendMode = EmitterBlendMode.Alpha;

        public ModifierCollection Modifiers = new ModifierCollection();

        private List<Particle> particles = new List<Particle>();

        /// <summary>The total time of the last Update; particles released after it start there.</summary>
        private float totalSeconds;

        public int ActiveParticlesCount
        {
            get { return particles.Count; }
        }

        /// <summary>The live particles (read-only use, e.g. by the renderer).</summary>
        public IList<Particle> Particles
        {
            get { return particles; }
        }

        /// <summary>Drops all live particles.</summary>
        public void Initialise()
        {
            particles.Clear();
        }

        /// <summary>Loads ParticleTexture from ParticleTextureAssetName, if one is named.</summary>
        public void LoadContent(ContentManager content)
        {
            if (!string.IsNullOrEmpty(ParticleTextureAssetName))
            {
                ParticleTexture = content.Load<Texture2D>(ParticleTextureAssetName);
            }
        }

        /// <summary>
        /// Releases ReleaseQuantity particles at the position, each moving in a random direction
        /// at a speed from the release speed range, plus ReleaseImpulse.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            for (int i = 0; i < ReleaseQuantity && particles.Count < Budget; i++)
            {
                float angle = (float)(random.NextDouble() * MathHelper.TwoPi);
                float speed = Math.Max(0f, ReleaseSpeed + RandomSigned() * ReleaseSpeedVariation);
                Particle p = new Particle();
                p.Position = position;
                p.Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed + ReleaseImpulse;
                p.Age = 0f;
                p.Inception = totalSeconds;
                p.Term = Term;
                p.Colour = ReleaseColour;
                p.Opacity = ReleaseOpacity;
                p.Scale = Math.Max(0f, ReleaseScale + RandomSigned() * ReleaseScaleVariation);
                p.Rotation = (float)(random.NextDouble() * MathHelper.TwoPi);
                particles.Add(p);
            }
        }

        /// <summary>Ages the particles by the total time since their release, moves them by
        /// elapsedSeconds, drops expired ones and applies the modifiers.</summary>
        public void Update(float totalSeconds, float elapsedSeconds)
        {
            this.totalSeconds = totalSeconds;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Age = totalSeconds - p.Inception;
                if (p.Age >= p.Term)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.Position += p.Velocity * elapsedSeconds;
                foreach (Modifier modifier in Modifiers)
                {
                    modifier.Process(elapsedSeconds, p);
                }
            }
        }

        /// <summary>Copies the settings, texture reference and modifiers; live particles are not
        /// copied.</summary>
        public Emitter DeepCopy()
        {
            Emitter copy = (Emitter)MemberwiseClone();
            // MemberwiseClone shares the reference-type fields; give the copy its own lists.
            copy.particles = new List<Particle>();
            copy.Modifiers = new ModifierCollection();
            foreach (Modifier modifier in Modifiers)
            {
                copy.Modifiers.Add(modifier.DeepCopy());
            }
            return copy;
        }

        private static float RandomSigned()
        {
            return (float)(random.NextDouble() * 2.0 - 1.0);
        }
    }
}
