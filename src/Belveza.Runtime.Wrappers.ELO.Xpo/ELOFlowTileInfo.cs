using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// Represents a single tile/button definition for a flow trigger.
    /// </summary>
    public class ELOFlowTileInfo
    {
        public Guid TemplateConfigId { get; set; }
        public Guid TemplateId { get; set; }
        public Guid TriggerId { get; set; }
        public string PackageId { get; set; }
        public string TemplateName { get; set; }
        public string Description { get; set; }
        public string State { get; set; }
        public string LastValidState { get; set; }
        public string TemplateVersion { get; set; }
        public bool Embeddable { get; set; }
        public bool MultiInstanceActive { get; set; }
        public bool IsAssignedToClient { get; set; }
        public int SortOrder { get; set; }

        /// <summary>The description, or the template name when no description is set.</summary>
        public string DisplayName { get { return !string.IsNullOrWhiteSpace(Description) ? Description : TemplateName; } }
    }

    /// <summary>
    /// Holds the tiles and their distinct trigger IDs that belong to one client
    /// (user or user group).
    /// </summary>
    public class ELOClientFlowTriggerSet
    {
        public Guid ClientId { get; set; }
        /// <summary>
        /// Rebuilt from Tiles on every read, so adding to the returned list does not change the
        /// set. Duplicates keep their first position in Tiles, and an empty Tiles gives an empty
        /// list.
        /// </summary>
        public List<Guid> TriggerIds { get { return Tiles.Select(i => i.TriggerId).Distinct().ToList(); } }
        /// <summary>
        /// Starts empty so TriggerIds works before any assignment; setting this to null makes
        /// TriggerIds throw.
        /// </summary>
        public List<ELOFlowTileInfo> Tiles { get; set; } = new List<ELOFlowTileInfo>();
    }
}
