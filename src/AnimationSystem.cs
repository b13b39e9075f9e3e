/*
 * Holds an entity's animations keyed by animation type, updates all of them each frame, and
 * renders only the current one. The dictionary is ignored by XML, so animationList and spriteSheet
 * carry the data, and loadAssets rebuilds the map from them. An instance read from XML therefore
 * needs loadAssets before update or render. A message with the "AnimationType" header switches the
 * current animation by name; any other message is passed on to every animation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Moonwalk.Info;
using System.Xml.Serialization;

namespace Moonwalk
{
    [XmlRootAttribute("AnimationSystem", IsNullable = true)]
    public class AnimationSystem : system
    {
        Ent parent;
        public AnimationType currentAnimation;
        [XmlIgnore]
        public Dictionary<AnimationType, Animation> animations;
        public SpriteSheet spriteSheet;
        public List<Animation> animationList;

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
            // The entity is also handed to each animation in animationList, so the list must be
            // set before this is called.
            foreach (Animation animation in animationList)
            {
                animation.setParent(p);
            }
        }

        public AnimationSystem() : base() { }

        public AnimationSystem(Ent p, List<Animation> animations, AnimationType currentAnimation)
            : base()
        {
            parent = p;
            this.animations = new Dictionary<AnimationType, Animation>();
            foreach (Animation anim in animations)
                this.animations.Add(anim.getAnimationID(), anim);
            this.currentAnimation = currentAnimation;
            animationList = animations;
        }

        public override void update(GameTime delta)
        {
            // Every animation is updated each frame, not only the current one.
            foreach (Animation anim in animations.Values)
                anim.update(delta);
        }

        public override void render(GameTime delta)
        {
            // A current type with no matching animation draws nothing rather than throwing.
            if (animations.ContainsKey(currentAnimation))
            {
                animations[currentAnimation].render(delta);
            }
        }

        public void setAnimation(AnimationType type)
        {
            currentAnimation = type;
        }

        public override void receiveMessage(Message m)
        {
            if (m.header == null)
                throw new Exception("Null header recieved by animation system.");
            else if (m.header.Equals("AnimationType"))
            {
                // An empty string means no name was read. A failed cast is logged and leaves it
                // empty, so the current animation stays.
                string requestedAnimation = "";
                try
                {
                    requestedAnimation = (String)m.values[0];
                }
                catch (System.InvalidCastException ice)
                {
                    Console.Error.WriteLine("Invalid arguments to message in animation system.");
                    Console.Error.WriteLine(ice.Message);
                }
                if (requestedAnimation != "")
                {
                    setAnimation(fromString(requestedAnimation));
                }
            }

            else
                foreach (Animation animation in animations.Values)
                    animation.receiveMessage(m);
        }

        /// <summary>
        /// Matches on the enum's name text. A name not among the loaded keys yields
        /// AnimationType.Default, and if no animation has that type, render draws nothing.
        /// </summary>
        private AnimationType fromString(string s)
        {
            foreach (AnimationType type in animations.Keys)
                if (type.ToString().Equals(s))
                    return type;
            return AnimationType.Default;
        }

        public override void die()
        {
            foreach (Animation a in animationList)
            {
                a.die();
            }
        }

        public override void loadAssets()
        {
            // A fresh dictionary on each call keeps a second call from hitting the keys added by
            // the first.
            animations = new Dictionary<AnimationType, Animation>();
            if (spriteSheet != null)
            {
                spriteSheet.loadAssets();
                // With a sprite sheet, its animations replace any list set before. Without one,
                // animationList must already be non-null.
                animationList = spriteSheet.getAnimations();
            }
            foreach (Animation anim in animationList)
                animations.Add(anim.getAnimationID(), anim);
        }

        public override string getType()
        {
            return "AnimationSystem";
        }
    }
}
