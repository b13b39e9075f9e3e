/*
 * A game entity that owns systems keyed by each system's getType string, so it holds at most one
 * system of each type. update, render, loadAssets, setParents and die each go through every
 * system. Systems queued through the AtRuntime methods are applied only after the update loop,
 * because changing the dictionary while enumerating it throws. Messages go to one named system or,
 * with no receiver, to all of them. The physics body is the system under "PhysBody", looked up
 * once and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Moonwalk.Info;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Box2DX.Dynamics;

namespace Moonwalk
{
    public class Ent
    {
        public int ID;
        public string name;
        public string fileName = "";
        public bool isPlayer;
        public bool isPlanet;
        public bool initializedonStart = true;
        public Dictionary<string, system> systems;

        private PhysBody body;

        /// <summary>
        /// Filled by addSystemAtRuntime and removeSystemAtRuntime, and emptied at the end of each
        /// update.
        /// </summary>
        List<system> runtimeRemovals = new List<system>();
        List<system> runtimeAdditions = new List<system>();

        public Ent()
        {
            ID = EntInfo.nextID();
            systems = new Dictionary<string, system>();
        }

        public Ent(string n)
        {
            name = n;
            ID = EntInfo.nextID();
            systems = new Dictionary<string, system>();
        }

        /// <summary>
        /// For the player, goalManager.die runs once, after every system has died.
        /// </summary>
        public void die()
        {
            foreach (string s in systems.Keys)
            {
                systems[s].die();
            }
            if (isPlayer)
            {
                Game.goalManager.die();
            }
            // The ID is recorded in Game.deadEnts before the entity is handed to Game.removeEnt.
            Game.deadEnts.Add(ID);
            Game.removeEnt(this);
        }

        public void update(GameTime delta)
        {
            foreach (string s in systems.Keys)
            {
                systems[s].update(delta);
            }
            // Additions run before removals. A system queued for both in one frame therefore ends
            // up removed, since removal goes by type key.
            foreach (system s in runtimeAdditions)
            {
                addSystem(s);
            }
            runtimeAdditions.Clear();
            foreach (system s in runtimeRemovals)
            {
                removeSystem(s);
            }
            runtimeRemovals.Clear();
        }

        public bool hasSystem(string sys)
        {
            return systems.ContainsKey(sys);
        }

        public system getSystem(string sys)
        {
            if (hasSystem(sys))
                return systems[sys];
            return null;
        }

        /// <summary>
        /// If the type key is already present, the existing system stays and false is returned.
        /// </summary>
        public bool addSystem(system s)
        {
            if (!systems.ContainsKey(s.getType()))
            {
                systems.Add(s.getType(), s);
                return true;
            }
            return false;
        }

        public void addSystemAtRuntime(system s)
        {
            runtimeAdditions.Add(s);
        }

        /// <summary>
        /// Removal goes by type key, so it removes whichever system holds that type, even if that
        /// is a different instance from s.
        /// </summary>
        public bool removeSystem(system s)
        {
            if (systems.ContainsKey(s.getType()))
            {
                systems.Remove(s.getType());
                return true;
            }
            return false;
        }

        public void render(GameTime delta)
        {
            foreach (string s in systems.Keys)
            {
                systems[s].render(delta);
            }
        }

        public bool removeSystem(string key)
        {
            if (systems.ContainsKey(key))
            {
                systems.Remove(key);
                return true;
            }
            return false;
        }

        public void removeSystemAtRuntime(system s)
        {
            runtimeRemovals.Add(s);
        }

        public PhysBody getBody()
        {
            // Once cached, the body is returned without checking the dictionary again. Before
            // caching, a missing "PhysBody" system throws.
            if(body == null)
            if (hasSystem("PhysBody"))
            {
                body = (PhysBody)getSystem("PhysBody");
            }
            else
            {
                throw new InvalidOperationException("Error, getting body of Ent without PhysBody!");
            }
            return body;
        }

        public void setParents()
        {
            // Points each system back at this entity.
            foreach (string s in systems.Keys)
            {
                systems[s].setParent(this);
            }
        }

        public void loadAssets()
        {
            foreach (string s in systems.Keys)
            {
                systems[s].loadAssets();
            }
            // The Contains check keeps repeated loadAssets calls from adding a planet to
            // Game.Planets more than once.
            if (isPlanet && !Game.Planets.Contains(this))
            {
                Game.Planets.Add(this);
            }
        }

        public void sendMessage(Message m)
        {
            // A null receiver broadcasts the message. A receiver naming a system this entity lacks
            // drops the message without error.
            if (m.receiver == null)
            {
                foreach (string s in systems.Keys)
                {
                    systems[s].receiveMessage(m);
                }
            }
            else if (hasSystem(m.receiver))
            {
                systems[m.receiver].receiveMessage(m);
            }
        }
    }
}
