/*
 * Attaches a particle effect to an entity as one of its systems. loadAssets fills a new effect
 * with the emitters that DeepCopy returns from a loaded template. trigger fires the effect at a
 * world position, converted to screen space and shifted by a random offset. update fires it again
 * on each frame while looping, either at the parent's last position or at the stored point, and
 * then advances the particles. render only queues the effect with the game's particle manager, and
 * die stops the loop and hands the effect to that manager.
 */
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
using Microsoft.Xna.Framework;
using ProjectMercury.Renderers;
using ProjectMercury;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
    [XmlRootAttribute("PEffect", Namespace = null, IsNullable = true)]
    public class PEffect : system
    {
        private Ent parent;

        ParticleEffect pfx;

        public string asset;

        public bool looped;
        public bool trailsParent;
        public bool triggersUponDamage = true;
        /// <summary>
        /// Sets the width of the random offset: with a factor of 10, each axis moves by a value in
        /// [-5, 5).
        /// </summary>
        public float randomTriggerFactor;


        /// <summary>
        /// looped is the configured setting; isLooping is the runtime on/off state that trigger and
        /// stop change.
        /// </summary>
        private bool isLooping;
        public bool triggersUponDeath;

        public bool orientable;

        private Microsoft.Xna.Framework.Vector2 posToTrigger;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to fill the public fields.
        /// </summary>
        public PEffect()
        { }

        public PEffect(Ent parent, string asset, bool looped, bool trailsParent, float randomTriggerFactor)
        {
            // asset is assigned before loadAssets, which reads it to load the template.
            setParent(parent);
            this.asset = asset;
            this.looped = looped;
            loadAssets();
            this.trailsParent = trailsParent;
            this.randomTriggerFactor = randomTriggerFactor;
        }

        public void trigger(Microsoft.Xna.Framework.Vector2 position)
        {
            // The position is stored so a looped effect that does not trail its parent keeps
            // firing at this point.
            posToTrigger = position;
            // NextDouble gives [0, 1), so subtracting half the factor centres the offset on the
            // screen point.
            pfx.Trigger(Helpers.worldToScreen(position) + new Vector2((float) Helpers.generator.NextDouble() * randomTriggerFactor 
                - randomTriggerFactor/2, (float) Helpers.generator.NextDouble() * randomTriggerFactor - randomTriggerFactor/2));
            if (looped)
            {
                isLooping = true;
            }
        }

        public void setImpulse(float radians, float speed)
        {
            foreach (Emitter em in pfx)
            {
                // Every emitter gets the same release impulse, taken from the angle and speed as
                // polar coordinates.
                em.ReleaseImpulse = Helpers.polarToRectangular(radians,speed);
            }
        }

        public void stop()
        {
            // Non-looped effects are unaffected, since they never set isLooping.
            if (looped)
            {
                isLooping = false;
            }
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override void die()
        {
            if (triggersUponDeath)
            {
                // Fires one last burst at the parent body's last position before the loop is
                // cleared.
                trigger(parent.getBody().lastPosition);
            }
            // Both flags are cleared so the manager's later updates do not fire the effect again.
            looped = false;
            isLooping = false;
            Game.pfxManager.addEffect(this);
        }

        public override void loadAssets()
        {

            pfx = new ParticleEffect();
            EmitterCollection emc  = Game.contentManager.Load<ParticleEffect>(asset);
            
            foreach (Emitter em in emc.DeepCopy())
            {
                pfx.Add(em);
            }
            pfx.LoadContent(Game.contentManager);
            pfx.Initialise();
     
        }

        public ParticleEffect getEffect()
        {
            return pfx;
        }

        public override void update(GameTime delta)
        {
            if (orientable)
            {
                // Points the release along the body's angle, using the first emitter's release
                // speed times ten, so the effect needs at least one emitter.
                setImpulse(parent.getBody().getAngle(), (pfx[0].ReleaseSpeed) * 10);
            }
            // A trailing effect switches isLooping back on each frame, so stop has no lasting
            // effect on it.
            if (!isLooping && trailsParent)
            {
                isLooping = true;
            }
            if (looped && isLooping)
            {
                if(trailsParent)
                {
                // A trailing effect follows the parent's last body position on each frame.
                trigger(parent.getBody().lastPosition);
                }else
                {
                trigger(posToTrigger);
                }
            }
            
            // The effect ages its particles by the total game time and moves them by the frame
            // delta.
            pfx.Update((float) delta.TotalGameTime.TotalSeconds, (float) delta.ElapsedGameTime.TotalSeconds);
          
        }

        public override void render(GameTime delta)
        {
            // Drawing happens in the particle manager; this only adds the effect to its list.
            Game.pfxManager.putOnRenderList(this);
        }

        public override string getType()
        {
            return "PEffect";
        }

        public override void receiveMessage(Message m)
        {
            // A Damage message fires one burst at the parent's current position if
            // triggersUponDamage is set, which it is by default.
            if (m.header == "Damage" && triggersUponDamage)
            {
                trigger(parent.getBody().getPosition());
            }
        }
    }
}
