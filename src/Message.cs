/*
 * Carries a notification between systems: a header naming the event, the sending system, an
 * optional receiver name (null in Health's damage message) and any number of payload values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework.Audio;
using Box2DX.Dynamics;
using Box2DX.Common;


namespace Moonwalk
{
    public class Message
    {

        public Object[] values;
        public String receiver;
        public system sender;
        public string header;
        public Message(system sender, String receiver, String header, params Object[] values)
        {
            this.sender = sender;
            this.receiver = receiver;
            this.values = values;
            this.header = header;

        }

        
    }
}
