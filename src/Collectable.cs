/*
 * Marks an Ent as a collectable item: it holds a list of string values and the sound played on
 * collection, and does nothing during update, render, death or messaging. Levels receive the
 * Collectable through itemCollected and call getParent to tell which Ent was picked up.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

using Box2DX.Collision;
using Box2DX.Dynamics;
using Box2DX.Common;

namespace Moonwalk
{
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Collectable")]
    public class Collectable : system
    {
        private Ent parent;

        public List<string> values;

        [XmlIgnore()]
        public SoundEffect collectionSound;
        
        /// <summary>
        /// Holds the sound's asset name so the serialized form can rebuild collectionSound, which
        /// XmlSerializer skips; loadAssets must run after deserialization before the sound is used.
        /// </summary>
        public string soundAsset;

        /// <summary>
        /// This parameterless constructor lets XmlSerializer create the object; parent stays unset
        /// until setParent is called.
        /// </summary>
        public Collectable()
        {

        }

        public Collectable(Ent p, System.Collections.Generic.List<string> vals, SoundEffect collection)
        {
            parent = p;
            values = vals;
            collectionSound = collection;
            soundAsset = collection.Name;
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

        }
        public override void update(GameTime delta)
        {
        }
        public override void render(GameTime delta)
        {
        }
        public override string getType()
        {
            return "Collectable";
        }
        public override void loadAssets()
        {
            collectionSound = Game.contentManager.Load<SoundEffect>(soundAsset);
        }
        public override void receiveMessage(Moonwalk.Message m)
        {

        }
    }
}
