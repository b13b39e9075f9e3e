/*
 * Tags an entity with a TeamType and provides static helpers that compare the teams of two
 * entities. The component has no per-frame behaviour; its other overrides are empty.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace Moonwalk {
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Team")]
    public class Team : system
    {
        Ent parent;
        public TeamType team;

        public Team()
        {
        }

        public Team(Ent p, TeamType t)
        {
            parent = p;
            team = t;
        }

        public TeamType getTeam()
        {
            return team;
        }

        public void setTeam(TeamType t)
        {
            team = t;
        }

        /// <summary>
        /// Entities without a Team system are never on the same team.
        /// </summary>
        public static bool sameTeam(Ent entOne, Ent entTwo)
        {
            if (!entOne.hasSystem("Team") || !entTwo.hasSystem("Team"))
            {
                return false;
            }
            Team teamOne = (Team)entOne.getSystem("Team");
            Team teamTwo = (Team)entTwo.getSystem("Team");
            return teamOne.team == teamTwo.team;
        }

        /// <summary>
        /// Null entities, or entities without a Team, are never enemies. So for such a pair, both
        /// sameTeam and enemyTeam return false; when both entities have a Team, exactly one of the
        /// two returns true.
        /// </summary>
        public static bool enemyTeam(Ent entOne, Ent entTwo)
        {
            if (entOne == null || entTwo == null)
            {
                return false;
            }
            if (!entOne.hasSystem("Team") || !entTwo.hasSystem("Team"))
            {
                return false;
            }
            Team teamOne = (Team)entOne.getSystem("Team");
            Team teamTwo = (Team)entTwo.getSystem("Team");
            return teamOne.team != teamTwo.team;
        }

        public override void loadAssets()
        {
        }

        public override void update(GameTime delta)
        {
        }

        public override void render(GameTime delta)
        {
        }

        public override void setParent(Ent p)
        {
            this.parent = p;
        }

        public override Ent getParent()
        {
            return this.parent;
        }

        public override void die()
        {
        }

        public override string getType()
        {
            return "Team";
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
