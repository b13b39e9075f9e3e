/*
 * Reads an Ent from compiled content: a length-prefixed char array becomes a string that
 * IO.loadEntFromSource builds the entity from.
 */
using Microsoft.Xna.Framework.Content;

namespace Moonwalk
{
    class EntXnbReader : ContentTypeReader<Ent>
    {
        protected override Ent Read(ContentReader input, Ent existingInstance)
        {
            int count = input.ReadInt32();
            char[] data = input.ReadChars(count);
            string n = new string(data, 0, data.Length);
            IO io = new IO();
            return io.loadEntFromSource(n);
        }
    }
}
