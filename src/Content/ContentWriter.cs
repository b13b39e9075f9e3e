using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

/// <summary>
/// The content step (Content.targets runs it on build). Each .xml definition becomes an .xnb
/// holding its text for the reader its root element names; each line of placeholders.txt
/// becomes a plain opaque texture, a silent sound or a Song beside its .ogg.
/// </summary>
public class WriteXnbContent : Task
{
    [Required]
    public string SourceDir { get; set; }
    [Required]
    public string OutputDir { get; set; }
    [Output]
    public ITaskItem[] Written { get; set; }

    static readonly Dictionary<string, string> xmlReaders = new Dictionary<string, string>
    {
        { "Map", "Moonwalk.MapXnbReader, Moonwalk" },
        { "EntDefinition", "Moonwalk.EntXnbReader, Moonwalk" },
        { "ParticleEffect", "ProjectMercury.ParticleEffectReader, ProjectMercury" },
    };

    List<ITaskItem> written = new List<ITaskItem>();

    public override bool Execute()
    {
        foreach (string file in Directory.GetFiles(SourceDir, "*.xml", SearchOption.AllDirectories))
        {
            // Trimming both separators gives the same relative path whether or not SourceDir ends
            // with one.
            string relative = file.Substring(SourceDir.Length).TrimStart('/', '\\');
            // Skips build output; any path whose first letters are "bin" or "obj" is skipped too.
            if (relative.StartsWith("bin") || relative.StartsWith("obj"))
                continue;
            string text = File.ReadAllText(file);
            string reader;
            // Files whose root element has no entry here are not written. Malformed XML throws
            // from rootElement.
            if (!xmlReaders.TryGetValue(rootElement(text), out reader))
                continue;
            write(Path.ChangeExtension(relative, ".xnb"), new[] { reader }, w =>
            {
                // The count is in characters, while the text goes out UTF-8 encoded, so the reader
                // must read that many chars, not bytes.
                w.Write(text.Length);
                w.Write(text.ToCharArray());
            });
        }
        // placeholders.txt must exist. Lines are "kind name [width height [RRGGBB]]", and texture
        // and disc need the sizes.
        foreach (string line in File.ReadAllLines(Path.Combine(SourceDir, "placeholders.txt")))
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            string name = words[1] + ".xnb";
            if (words[0] == "texture" || words[0] == "disc")
                writeTexture(name, int.Parse(words[2]), int.Parse(words[3]), words.Length > 4 ? words[4] : "FFFFFF", words[0] == "disc");
            else if (words[0] == "sound")
                writeSilence(name);
            else if (words[0] == "song")
                writeSong(words[1]);
            else
                Log.LogError("placeholders.txt: unknown kind " + words[0]);
        }
        Written = written.ToArray();
        // An unknown kind does not stop later lines; the task fails only at the end.
        return !Log.HasLoggedErrors;
    }

    /// <summary>
    /// Low 7 bits first, with the high bit set while more follow. For example, 300 becomes 0xAC
    /// 0x02. Meant for non-negative values.
    /// </summary>
    static void write7Bit(BinaryWriter w, int value)
    {
        for (; value >= 0x80; value >>= 7)
            w.Write((byte)(value | 0x80));
        w.Write((byte)value);
    }

    static string rootElement(string text)
    {
        using (XmlReader r = XmlReader.Create(new StringReader(text)))
        {
            r.MoveToContent();
            return r.LocalName;
        }
    }

    /// <summary>
    /// Writes an uncompressed DesktopGL .xnb: header, the readers, no shared resources, then the
    /// root object (the first reader) and its data.
    /// </summary>
    void write(string relative, string[] readers, Action<BinaryWriter> data)
    {
        // The body is built first because the header holds the total length.
        MemoryStream body = new MemoryStream();
        // leaveOpen keeps body readable after the writer flushes and closes.
        using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
        {
            write7Bit(w, readers.Length);
            foreach (string reader in readers)
            {
                // Each reader is a length-prefixed name followed by an Int32 version of 0.
                w.Write(reader);
                w.Write(0);
            }
            write7Bit(w, 0);
            // Type reader indices are 1-based (0 means null), so 1 is the first reader.
            write7Bit(w, 1);
            data(w);
        }
        string path = Path.Combine(OutputDir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            // Format version 5. Flags 0 means uncompressed, Reach profile.
            w.Write((byte)5);
            w.Write((byte)0);
            // 10 header bytes: 4 magic, 1 version, 1 flags, 4 size.
            w.Write((uint)(10 + body.Length));
            w.Write(body.ToArray());
        }
        TaskItem item = new TaskItem(path);
        item.SetMetadata("Relative", relative);
        written.Add(item);
    }

    void writeTexture(string relative, int width, int height, string hex, bool disc)
    {
        int rgb = Convert.ToInt32(hex, 16);
        write(relative, new[] { "Microsoft.Xna.Framework.Content.Texture2DReader" }, w =>
        {
            // Surface format 0 (Color), then one mip level of width*height*4 bytes. For example,
            // 16x16 gives 1024.
            w.Write(0);
            w.Write((uint)width);
            w.Write((uint)height);
            w.Write(1u);
            w.Write((uint)(width * height * 4));
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Pixel centres are measured from the texture centre. The disc radius is
                    // width/2 alone. For example, in 4x4, pixel (0,0) is at (-1.5,-1.5), and 4.5 >
                    // 4, so it is transparent.
                    float dx = x + .5f - width / 2f, dy = y + .5f - height / 2f;
                    bool inside = !disc || dx * dx + dy * dy <= width * width / 4f;
                    w.Write(inside ? (byte)(rgb >> 16) : (byte)0);
                    w.Write(inside ? (byte)(rgb >> 8) : (byte)0);
                    w.Write(inside ? (byte)rgb : (byte)0);
                    w.Write(inside ? (byte)255 : (byte)0);
                }
        });
    }

    /// <summary>A tenth of a second of silence, 16-bit mono PCM at 22050 Hz.</summary>
    void writeSilence(string relative)
    {
        const int rate = 22050, samples = rate / 10;
        write(relative, new[] { "Microsoft.Xna.Framework.Content.SoundEffectReader" }, w =>
        {
            // A WAVEFORMATEX of 18 bytes: PCM, mono, 22050 Hz, 44100 bytes/s, 2-byte blocks, 16
            // bits, no extra bytes.
            w.Write(18u);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write((short)0);
            w.Write((uint)(samples * 2));
            w.Write(new byte[samples * 2]);
            // Loop start 0, loop length of 2205 samples, duration 100 ms.
            w.Write(0);
            w.Write(samples);
            w.Write(100);
        });
    }

    /// <summary>A Song names its .ogg, which is copied beside the .xnb.</summary>
    void writeSong(string name)
    {
        string ogg = name + ".ogg";
        write(name + ".xnb", new[] { "Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader" }, w =>
        {
            // Only the file name is stored, so the .ogg must sit beside the .xnb.
            w.Write(Path.GetFileName(ogg));
            // The duration follows as an object of reader 2 (Int32Reader), 1000 ms.
            write7Bit(w, 2);
            w.Write(1000);
        });
        string path = Path.Combine(OutputDir, ogg);
        // Overwrites, so a rebuild replaces an earlier copy.
        File.Copy(Path.Combine(SourceDir, ogg), path, true);
        TaskItem item = new TaskItem(path);
        item.SetMetadata("Relative", ogg);
        written.Add(item);
    }
}
