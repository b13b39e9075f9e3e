/*
 * Makes the parent's body move with another entity's body by copying that body's linear and
 * angular velocity on every update. The reference entity is found by name on the first update, so
 * it must exist by then. Its ID is stored in a public field.
 */
using Box2DX.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;

namespace Moonwalk
{
    [XmlRootAttribute("StaticMotion", IsNullable = true)]
    public class StaticMotion : system
    {
        Ent parent;
        Ent ref_parent;
        public string ref_name;

        /// <summary>
        /// Starts false in either constructor, so the name lookup also happens for an instance
        /// built from XML.
        /// </summary>
        bool init;

        public int ref_parentID;

        public StaticMotion() { }


        public StaticMotion(Ent parent, string ref_name)
        {
            this.parent = parent;
            this.ref_name = ref_name;
            init = false;
        }


        public override string getType()
        {
            return "StaticMotion";
        }

        public override void die()
        {
            
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void render(GameTime delta)
        {
            
        }

        public override void loadAssets()
        {
            
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override void update(GameTime delta)
        {
            if (!init)
            {
                init = true;

                // The first entity with that name is used. An empty result throws
                // ArgumentOutOfRangeException.
                ref_parent = Game.getEntsWithName(ref_name)[0];

                ref_parentID = ref_parent.ID;
            }

            // Velocities are copied but positions are not, so any starting offset between the two
            // bodies stays.
            parent.getBody().getBody().SetLinearVelocity(
                ref_parent.getBody().getBody().GetLinearVelocity());

            parent.getBody().getBody().SetAngularVelocity(
                ref_parent.getBody().getBody().GetAngularVelocity());
        }

        public override void receiveMessage(Message m)
        {

        }
    }
}
