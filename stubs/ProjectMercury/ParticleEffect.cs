// Small replacement for the ProjectMercury particle library, written for this port.
// Only the members the Moonwalk game uses are provided.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// <summary>
    /// A list of emitters; every ParticleEffect is one.
    /// </summary>
    public class EmitterCollection : List<Emitter>
    {
        /// <summary>
        /// Returns a new collection holding copies of every emitter (settings, texture reference
        /// and modifiers; no live particles), so changes to the copies don't reach this one.
        /// </summary>
        public EmitterCollection DeepCopy()
        {
            EmitterCollection copy = new EmitterCollection();
            foreach (Emitter emitter in this)
            {
                copy.Add(emitter.DeepCopy());
            }
            return copy;
        }
    }

    /// <summary>
    /// A particle effect: a named collection of emitters that are triggered, updated and
    /// loaded together. Loaded through ContentManager.Load&lt;ParticleEffect&gt; (see
    /// ParticleEffectReader).
    /// </summary>
    public class ParticleEffect : EmitterCollection
    {
        public string Name;

        /// <summary>Releases particles from every emitter at the given position.</summary>
        public void Trigger(Vector2 position)
        {
            foreach (Emitter emitter in this)
            {
                emitter.Trigger(position);
            }
        }

        /// <summary>Moves and ages the particles of every emitter and drops expired ones.</summary>
        public void Update(float totalSeconds, float elapsedSeconds)
        {
            foreach (Emitter emitter in this)
            {
                emitter.Update(totalSeconds, elapsedSeconds);
            }
        }

        /// <summary>Loads every emitter's particle texture.</summary>
        public void LoadContent(ContentManager content)
        {
            foreach (Emitter emitter in this)
            {
                emitter.LoadContent(content);
            }
        }

        /// <summary>Resets every emitter (drops any live particles).</summary>
        public void Initialise()
        {
            foreach (Emitter emitter in this)
            {
                emitter.Initialise();
            }
        }
    }
}
