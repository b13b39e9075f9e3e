// Small replacement for the ProjectMercury particle library, written for this port.

using System;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace ProjectMercury
{
    /// <summary>
    /// Content reader for particle effects. The .xnb data is an int32 character count followed
    /// by that many UTF-8 characters (as written by BinaryWriter.Write(char[])) holding the
    /// effect's XML text; see Parse for the format. Textures are not loaded here: call
    /// ParticleEffect.LoadContent (the game does so on its deep copies).
    /// </summary>
    public class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        public ParticleEffectReader()
        {
        }

        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            int count = input.ReadInt32();
            char[] chars = input.ReadChars(count);
            return Parse(new string(chars));
        }

        /// <summary>
        /// Parses an effect definition:
        /// &lt;ParticleEffect Name="..."&gt; with &lt;Emitter .../&gt; children. Emitter
        /// attributes (all optional): Name, Budget, Term, ReleaseQuantity, ReleaseSpeed,
        /// ReleaseSpeedVariation, ReleaseImpulse ("x y"), ReleaseColour ("r g b" 0-255),
        /// ReleaseOpacity, ReleaseScale, ReleaseScaleVariation, ParticleTexture (asset name),
        /// BlendMode (Alpha). An Emitter may hold a &lt;Modifiers&gt; element with
        /// &lt;OpacityFadeModifier InitialOpacity=".." UltimateOpacity=".."/&gt; children.
        /// Unknown elements or attributes are errors. Numbers use '.' as decimal point.
        /// </summary>
        public static ParticleEffect Parse(string xml)
        {
            XElement root = XDocument.Parse(xml).Root;
            if (root == null || root.Name.LocalName != "ParticleEffect")
            {
                throw new ContentLoadException("Particle effect XML: root element must be <ParticleEffect>.");
            }
            ParticleEffect effect = new ParticleEffect();
            foreach (XAttribute a in root.Attributes())
            {
                if (a.Name.LocalName == "Name") effect.Name = a.Value;
                else throw Unknown("attribute", a.Name.LocalName, "ParticleEffect");
            }
            foreach (XElement e in root.Elements())
            {
                if (e.Name.LocalName != "Emitter") throw Unknown("element", e.Name.LocalName, "ParticleEffect");
                effect.Add(ParseEmitter(e));
            }
            return effect;
        }

        private static Emitter ParseEmitter(XElement e)
        {
            Emitter em = new Emitter();
            foreach (XAttribute a in e.Attributes())
            {
                string v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "Name": em.Name = v; break;
                    case "Budget": em.Budget = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "Term": em.Term = ParseFloat(v); break;
                    case "ReleaseQuantity": em.ReleaseQuantity = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "ReleaseSpeed": em.ReleaseSpeed = ParseFloat(v); break;
                    case "ReleaseSpeedVariation": em.ReleaseSpeedVariation = ParseFloat(v); break;
                    case "ReleaseImpulse":
                        float[] iv = ParseFloats(v, 2, "ReleaseImpulse");
                        em.ReleaseImpulse = new Vector2(iv[0], iv[1]);
                        break;
                    case "ReleaseColour":
                        float[] c = ParseFloats(v, 3, "ReleaseColour");
                        em.ReleaseColour = new Color((int)c[0], (int)c[1], (int)c[2]);
                        break;
                    case "ReleaseOpacity": em.ReleaseOpacity = ParseFloat(v); break;
                    case "ReleaseScale": em.ReleaseScale = ParseFloat(v); break;
                    case "ReleaseScaleVariation": em.ReleaseScaleVariation = ParseFloat(v); break;
                    case "ParticleTexture": em.ParticleTextureAssetName = v; break;
                    case "BlendMode": em.BlendMode = (EmitterBlendMode)Enum.Parse(typeof(EmitterBlendMode), v); break;
                    default: throw Unknown("attribute", a.Name.LocalName, "Emitter");
                }
            }
            foreach (XElement child in e.Elements())
            {
                if (child.Name.LocalName != "Modifiers") throw Unknown("element", child.Name.LocalName, "Emitter");
                foreach (XElement m in child.Elements())
                {
                    em.Modifiers.Add(ParseModifier(m));
                }
            }
            return em;
        }

        private static Modifier ParseModifier(XElement m)
        {
            if (m.Name.LocalName != "OpacityFadeModifier") throw Unknown("element", m.Name.LocalName, "Modifiers");
            OpacityFadeModifier fade = new OpacityFadeModifier();
            foreach (XAttribute a in m.Attributes())
            {
                switch (a.Name.LocalName)
                {
                    case "InitialOpacity": fade.InitialOpacity = ParseFloat(a.Value); break;
                    case "UltimateOpacity": fade.UltimateOpacity = ParseFloat(a.Value); break;
                    default: throw Unknown("attribute", a.Name.LocalName, "OpacityFadeModifier");
                }
            }
            return fade;
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static float[] ParseFloats(string s, int count, string what)
        {
            string[] parts = s.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count)
            {
                throw new ContentLoadException("Particle effect XML: " + what + " needs " + count + " numbers, got \"" + s + "\".");
            }
            float[] result = new float[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ParseFloat(parts[i]);
            }
            return result;
        }

        private static ContentLoadException Unknown(string kind, string name, string parent)
        {
            return new ContentLoadException("Particle effect XML: unknown " + kind + " '" + name + "' in <" + parent + ">.");
        }
    }
}
