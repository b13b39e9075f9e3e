/*
 * Abstract contract for AI states: enter, update, render and exit, plus a settable name. enter
 * receives the state being left, which BossWalk uses to tell where it came from.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Serialization;

namespace Moonwalk
{
    [System.Xml.Serialization.XmlRoot(IsNullable = true,
        ElementName = "State", Namespace = null)]
    public abstract class State
    {
        protected 
        string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public abstract void enter(State fromState);

        public abstract void update(GameTime delta);

        public abstract void exit();

        public abstract void render(GameTime delta);
    }
}
