/*
 * Models a server roles-and-features query as XML. The root carries the load mode and time along
 * with repeated Role and Feature elements; roles hold RoleService children, and features nest
 * further features. Children exposes either kind of nesting as BaseSvr nodes, so callers can walk
 * the tree without knowing the node type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Kingdee.K3.Setup.Fx
{
    public class ServerManagerConfigurationQuery
    {
        public ServerManagerConfigurationQuery()
        {
            Roles = new List<Role>();
            Features = new List<Feature>();
        }

        [XmlAttribute]
        public bool LoadByDISM { get; set; }

        [XmlAttribute]
        public DateTime Time { get; set; }

        [XmlElement("Role")]
        public List<Role> Roles { get; set; }

        [XmlElement("Feature")]
        public List<Feature> Features { get; set; }
    }

    public class Role : BaseSvr
    {
        [XmlElement("RoleService")]
        public List<RoleService> RoleService { get; set; }

        /// <summary>
        /// Returns null when RoleService is null, and otherwise a new list on each read, so adding
        /// to the result does not change RoleService.
        /// </summary>
        public override IList<BaseSvr> Children
        {
            get
            {
                if (RoleService == null) return null;
                return RoleService.Select(t => (BaseSvr)t).ToList();
            }
        }
    }

    public class Feature : BaseSvr
    {

        [XmlElement("Feature")]
        public List<Feature> Features { get; set; }

        public override IList<BaseSvr> Children
        {
            get
            {
                if (Features == null) return null;
                return Features.Select(t => (BaseSvr)t).ToList();
            }
        }
    }

    /// <summary>
    /// Deriving from Role lets a RoleService hold nested RoleService elements as well as the
    /// Default flag.
    /// </summary>
    public class RoleService:Role
    {
        [XmlAttribute]
        public bool Default { get; set; }
    }

    /// <summary>
    /// A role or feature of the server configuration query.
    /// </summary>
    public abstract class BaseSvr
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public bool Installed { get; set; }

        [XmlIgnore]
        public abstract IList<BaseSvr> Children { get; }
    }
}
