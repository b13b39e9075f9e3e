/*
 * Reads a `Map` asset from the content pipeline as a length-prefixed character array, then parses
 * that text with `IO.loadMapFromSource`, ignoring any existing instance.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace Moonwalk
{
    internal class MapXnbReader : ContentTypeReader<Map>
	{
        protected override Map Read(ContentReader input, Map existingInstance)
		{
            int length = input.ReadInt32();
            char[] chars = input.ReadChars(length);
            String processedString = new string(chars, 0, chars.Length);

            IO io = new IO();

            return io.loadMapFromSource(processedString);
        }
    }
}
