/*
 * Lets an entity be carried and thrown: pickUp ties the parent's body to a player's body with a
 * distance joint made in the shared physics world, and throws sets the parent's velocity. The
 * parent must be set, through the constructor or setParent, before either is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Box2DX.Dynamics;
using Box2DX.Common;
using TomShane.Neoforce.Controls;
using ProjectMercury;


namespace Moonwalk
{
	[XmlRoot(Namespace=null, IsNullable=true, ElementName="Liftable")]
	public class Liftable : system
	{
        private Ent parent;
		
		public Liftable(){}
		
		public Liftable(Ent parent){
			this.parent = parent;
		}
		
		public override void loadAssets ()
		{
		}
		
		public override Ent getParent ()
		{
			return this.parent;
		}
		
		public override void setParent (Ent p)
		{
            this.parent = p;
		}
		
		public override void update (GameTime t)
		{
		}
		
		public override void render (GameTime t)
		{
		}
		
		public override void die ()
		{
		}
		
		public override string getType ()
		{
			return "Liftable";
		}

        public Joint pickUp(Ent player)
        {
            DistanceJointDef jointDef = new DistanceJointDef();
            jointDef.Body1 = player.getBody().getBody();
            jointDef.Body2 = this.getParent().getBody().getBody();
            // Keeps the bodies just over touching distance; with both radii 1 the length is 1 +
            // 1.01 = 2.01.
            jointDef.Length = parent.getBody().getRadius() + (player.getBody().getRadius())*1.01f;
            jointDef.CollideConnected = false;
            return Game.physics.getWorld().CreateJoint(jointDef);
        }

        public void throws(Vector2 v)
        {
            // The vector is scaled down, so (9000, 0) becomes a velocity of (1, 0).
            this.parent.getBody().setVelocity(v / 9000);
        }
		
		public override void receiveMessage (Message m)
		{
		}
	}
}
