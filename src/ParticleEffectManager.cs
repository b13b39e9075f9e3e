/*
 * Handles particle effects in two ways. Effects added through addEffect are updated and drawn
 * every frame until their age passes five seconds. Effects placed on renderList are drawn once and
 * then dropped. Additions and removals are queued and applied at the end of update, so callers can
 * request them while the dictionary is being iterated.
 */
using System.Collections.Generic;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using Microsoft.Xna.Framework.Graphics;

namespace Moonwalk
{
    public class ParticleEffectManager
    {
        /// <summary>
        /// Maps each standalone effect to its age in seconds. The age sits in a FakeFloat so it can
        /// be raised in place while the keys are being enumerated.
        /// </summary>
        public Dictionary<PEffect, FakeFloat> outsideEffects;

        
        public List<PEffect> renderList;

        public SpriteBatchRenderer renderer;

        private float maxParticleLife = 5;


        private List<PEffect> effectsForAddition = new List<PEffect>();
        private List<PEffect> effectsForRemoval = new List<PEffect>();

        public ParticleEffectManager()
        {
            outsideEffects = new Dictionary<PEffect, FakeFloat>();
            renderer = new SpriteBatchRenderer();
            renderer.GraphicsDeviceService = Game.graphics;
            renderer.LoadContent(Game.contentManager);

            renderList = new List<PEffect>();
        }

        public void addEffect(PEffect effect)
        {
            effectsForAddition.Add(effect);
        }

        public void removeEffect(PEffect effect)
        {
            effectsForRemoval.Add(effect);
        }

        public void render(PEffect effect)
        {
            renderer.RenderEffect(effect.getEffect(),ref Game.transform);
        }

        public void putOnRenderList(PEffect effect)
        {
            renderList.Add(effect);
        }

        public void update(Microsoft.Xna.Framework.GameTime t)
        {
            // Expired effects are gathered first and removed after the loop, because removing from
            // a dictionary during enumeration throws.
            List<PEffect> removedList = new List<PEffect>();
            foreach(PEffect x in outsideEffects.Keys)
            {
                x.update(t);
                outsideEffects[x].value += (float) t.ElapsedGameTime.TotalSeconds;
                if(outsideEffects[x].value > maxParticleLife)
                {
                    removedList.Add(x);
                }
            }

            foreach(PEffect x in removedList)
            {
                outsideEffects.Remove(x);
            }


            // A queued effect that is already present is skipped, so adding it twice does not
            // reset its age.
            foreach(PEffect x in effectsForAddition)
            {
                if(!outsideEffects.ContainsKey(x))
                {
                    outsideEffects.Add(x, new FakeFloat(0));
                }
            }
            // Removals are applied after additions, so an effect both added and removed in the
            // same frame ends up absent.
            foreach(PEffect x in effectsForRemoval)
            {
                outsideEffects.Remove(x);
            }
            effectsForAddition.Clear();
            effectsForRemoval.Clear();
        }

        public void render(Microsoft.Xna.Framework.GameTime t)
        {
            renderOutsideEffects();
            renderOnList();
        }

        public void renderOnList()
        {
            foreach(PEffect x in renderList)
            {
                render(x);
            }

            // renderList lasts a single frame; an effect must be put on it again each frame to
            // keep showing.
            renderList.Clear();
        }

        public void renderOutsideEffects()
        {
            foreach (PEffect x in outsideEffects.Keys)
            {
                render(x);
            }
        }        
    }

    /// <summary>
    /// A mutable holder used as a dictionary value, so the number can change without reassigning
    /// the entry.
    /// </summary>
    public class FakeFloat
    {
        public float value;

        public FakeFloat(float f)
        {
            value = f;
        }
    }
}
