/*
 * Plays a sprite animation by showing one sprite of a list at a time and moving to the next once
 * that frame's time has passed. `update` adds the elapsed milliseconds to a timer and advances the
 * frame, wrapping to the first one at the end, while `render` draws only the current sprite.
 * Parent, tint, messages, asset loading and death are passed on to every sprite. Only the frames,
 * the times and the animation id are written to XML, so a loaded animation starts at frame 0 with
 * no parent until `setParent` is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Serialization;


namespace Moonwalk
{
    [Serializable, XmlRoot(Namespace = null, IsNullable = true, ElementName = "Animation")]
    public class Animation : system
    {
        [XmlIgnore]
        private Ent parent;

        [XmlIgnore]
        public int currentFrame = 0;

        [XmlIgnore]
        public float currentTime = 0.0f;

        /// <summary>
        /// `frames` and `times` are parallel lists: `times[i]` is how many milliseconds `frames[i]`
        /// stays shown, so `times` needs an entry for each frame index reached.
        /// </summary>
        public List<Sprite> frames = new List<Sprite>();

        public List<float> times = new List<float>();

        public AnimationType animationID;

		public override void loadAssets()
		{
			foreach(Sprite s in frames)
			{
				s.loadAssets();
			}
		}

        public Animation() { }

        /// <summary>
        /// The lists are stored by reference, so later changes the caller makes to them also change
        /// this animation.
        /// </summary>
        public Animation(Ent parent, List<Sprite> frames, List<float> times, AnimationType type)
        {
            this.times = times;
            this.frames = frames;
            this.parent = parent;
            this.animationID = type;
        }

        public AnimationType getAnimationID()
        {
            return animationID;
        }

        /** Set the current frame.
         * @param frame
         */
        public void setFrame(int frame)
        {
            // With 3 frames, `setFrame(3)` wraps to 0, and `setFrame(-1)` matches neither branch,
            // so `currentFrame` stays as it was.
            if (frame < frames.Count && frame >= 0)
            {
                currentFrame = frame;
            }
            else if (frame >= frames.Count)
            {
                currentFrame = 0;
            }
        }

        public Texture2D getCurrentFrame()
        {
            return frames.ElementAt(currentFrame).getTexture();
        }

        /** Increment the current animation frame. */
        public void incrementFrame()
        {
            setFrame(currentFrame + 1);
        }

        /** Update the frames of this animation, called every tick. */
        public override void update(GameTime delta)
        {
            // The timer counts milliseconds, the same unit as the entries in `times`.
            currentTime += (float)(delta.ElapsedGameTime.TotalMilliseconds);

            // The test is strict. For example, with `times[0] = 100` and 16 ms ticks, the seventh
            // tick brings the timer to 112 and the frame advances. The timer is then reset to 0,
            // so the 12 ms left over are dropped rather than carried into the next frame.
            if (currentTime > times.ElementAt(currentFrame))
            {
                currentTime = 0;
                incrementFrame();
            }

            // Every sprite is updated each tick, not only the one being shown.
            foreach (Sprite s in frames)
            {
                s.update(delta);
            }

        }

        public override void render(GameTime delta)
        {
            frames.ElementAt(currentFrame).render(delta);
        }

        public override String getType()
        {
            return "Animation";
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            this.parent = p;
            foreach (Sprite s in frames)
            {
                s.setParent(p);
            }
        }

        public override void die()
        {
            foreach (Sprite s in frames)
            {
                s.die();
            }
        }

        public void setTint(Color tint)
        {
            foreach (Sprite s in frames)
            {
                s.setTint(tint);
            }
        }

        /* Receives and processes messages */
        public override void receiveMessage(Message m)
        {
            // A message with a null header throws before any sprite sees it.
            if (m.header == null)
            {
                throw new InvalidOperationException("Null header recieved by Animation.");
            }

            foreach (Sprite s in frames)
            {
                s.receiveMessage(m);
            }
        }

    }
}
