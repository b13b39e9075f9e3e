/*
 * Moves game data between objects and XML with XmlSerializer. Maps, entity definitions and
 * configuration can be written to strings or to files and read back; map and entity files go under
 * a content folder relative to the working directory. Content-pipeline assets are loaded through
 * the game's content manager and then round-tripped through XML, so callers get objects built by
 * the serializer rather than the cached asset. Loading configuration creates default configuration
 * files if the requested file is missing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Moonwalk.Info;

namespace Moonwalk
{
    public class IO
    {
        public IO()
        {
        }
        public void SaveMap(Map thing, string filepath)
        {
            // Path is relative to the working directory; StreamWriter overwrites any existing
            // file.
            TextWriter writer = new StreamWriter("../../../Content/" + filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(Map));

            serializer.Serialize(writer, thing);
            writer.Close();
        }

        public string SerializeEnt(EntDefinition thing)
        {
            // Serializing into a StringWriter over a builder keeps the XML in memory; the writer
            // is closed before the text is read.
            StringBuilder builder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(builder);
            XmlSerializer serializer = new XmlSerializer(typeof(EntDefinition));

            serializer.Serialize(stringWriter, thing);
            stringWriter.Close();
            return builder.ToString();
        }
        public string SerializeMap(Map thing)
        {
            StringBuilder builder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(builder);
            XmlSerializer serializer = new XmlSerializer(typeof(Map));

            serializer.Serialize(stringWriter, thing);
            stringWriter.Close();
            return builder.ToString();
        }

        public void SaveEnt(EntDefinition thing, string filepath)
        {
            TextWriter writer = new StreamWriter("../../../Content/" + filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(EntDefinition));

            serializer.Serialize(writer, thing);
            writer.Close();
        }

        /// <summary>
        /// Copies a definition by serializing it and reading it back, so only members the
        /// serializer writes survive; XmlIgnore fields come back at their defaults.
        /// </summary>
        public EntDefinition DeepClone(EntDefinition e)
        {
            using (var stream = new StringReader(SerializeEnt(e)))
            {
                var serializer = new XmlSerializer(typeof(EntDefinition));
                return (EntDefinition)serializer.Deserialize(stream);
            }
        }

        //takes an xnb to make it into an ent
        public Ent loadEnt(string filepath,Vector2 pos)
        {
            // Drops the last four characters, the file extension, because the content manager
            // takes asset names without it; a path shorter than four characters throws.
            String noXNBEnding = filepath.Substring(0,filepath.Length-4);
            Ent oldAssetEnt = Game.contentManager.Load<Ent>(noXNBEnding);
            EntDefinition defo = new EntDefinition(oldAssetEnt, "", false, pos);//returns an entity with the loaded in everything
            // The loaded ent is taken out of the game here and its body out of physics below, so
            // only the rebuilt copy stays live.
            Game.removeEnt(oldAssetEnt);
            // The name is copied before serializing so the rebuilt ent keeps it.
            defo.name = oldAssetEnt.name;
            String source = SerializeEnt(defo);
            Ent returnEnt = loadEntFromSource(source);
            // Overrides the flag that loadEntFromSource set with the loaded asset's own
            // initializedonStart.
            returnEnt.getBody().addedToWorldOnInitialization = oldAssetEnt.initializedonStart;
            Game.physics.remove(oldAssetEnt.getBody());
            return returnEnt;
        }

        public Ent loadEntFromSource(String source)
        {
            StringReader stringReader = new StringReader(source);
            XmlSerializer serializer = new XmlSerializer(typeof(EntDefinition));
            EntDefinition defo = (EntDefinition)(serializer.Deserialize(stringReader));
            //since we're loading from a string we dont actually have a filepath
            defo.filePath = "";
            // Spawns the ent at the location stored in the definition; the planet and player flags
            // are copied from the definition afterwards.
            Ent returnEnt = defo.makeEnt(defo.spawnLocation);
            returnEnt.getBody().addedToWorldOnInitialization = returnEnt.initializedonStart;
            returnEnt.isPlanet = defo.isPlanet;
            returnEnt.isPlayer = defo.isPlayer;
            return returnEnt;
        }
        public Map loadMapFromSource(String source)
        {
            StringReader stringReader = new StringReader(source);
            XmlSerializer serializer = new XmlSerializer(typeof(Map));
            Map map = (Map)(serializer.Deserialize(stringReader));
            return map;
        }

        public Map loadMap(String filepath)
        {
            String noXNBEnding = filepath.Substring(0, filepath.Length - 4);
            Map oldAssetMap = Game.contentManager.Load<Map>(noXNBEnding);
            // Round-trips the cached asset through XML so the returned map is a separate object
            // from the one held by the content manager.
            String source = SerializeMap(oldAssetMap); 
            return loadMapFromSource(source);
        }

        //for first time we play the game! We set up some things manually through the file system.
        public void firstTimeSetup()
        {
            Configuration configuration= new Configuration();
            
            configuration.bloomOn = false;
            configuration.fullscreen = false;
            configuration.MusicVolume = .5f;
            configuration.screenSize = new Vector2(GameInfo.SCREENX,GameInfo.SCREENY);
            configuration.scrollingBackgroundOn = true;
            configuration.SFXVolume = .5f;
            configuration.VoiceVolume = .5f;
            // Default and current configuration start with the same values; both files are created
            // empty and then overwritten by SaveConfiguration.
            System.IO.Directory.CreateDirectory("C:\\Moonwalk");
            FileStream defaultConfig = File.Create("C:\\Moonwalk\\defaultconfig.xml");
            defaultConfig.Close();
            FileStream currentConfig = File.Create("C:\\Moonwalk\\currentconfig.xml");
            currentConfig.Close();
            SaveConfiguration(configuration,"C:\\Moonwalk\\defaultconfig.xml");
            SaveConfiguration(configuration, "C:\\Moonwalk\\currentconfig.xml");
        }

        public void SaveConfiguration(Configuration thing, string filepath)
        {
            TextWriter writer = new StreamWriter(filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

            serializer.Serialize(writer, thing);
            writer.Close();
        }

        public Configuration loadConfiguration(String filepath)
        {
            // A missing file triggers first-time setup, which writes the default and current
            // configuration files before the read below.
            if(!File.Exists(filepath))
                firstTimeSetup();
            TextReader reader = new StreamReader(filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
            Configuration loaded = (Configuration)serializer.Deserialize(reader);
            reader.Close();
            return loaded;
        }
    }
}
