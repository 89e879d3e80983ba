/*
 * Carries out the archive's database-side write and query operations through the XPO session held
 * in m_arcDbConnection, acting as the user in m_activeUserId. These operations soft-delete
 * relations, set and clear object locks, append report and history rows, create and remove links
 * between objects, replace keyword lists, insert configuration rows, store document files with
 * their metadata, and page through a user's reminders and workflow tasks. Link changes go through
 * a separate UnitOfWork on the same data layer and are committed once per call. Most other writes
 * call Save directly on objects of the archive session. The lock fields use -1 for unlocked and a
 * user id for locked, and every lock method here relies on that rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using EloixClient.IndexServer;
using Newtonsoft.Json.Linq;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;


namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase
    {
        #region XPO, session and user management

        /// <summary>
        /// Deletes the reference.
        /// </summary>
        /// <param name="guidObject">The unique identifier object.</param>
        /// <param name="parentId">The parent identifier.</param>
        public void DeleteReference(string guidObject, string parentId)
        {
            // This is a soft delete. The relation row stays in the table and is only marked with
            // status 1, a deletion date and a fresh sync timestamp, so readers must filter on
            // relstatus to hide it. A relation that cannot be found raises ArgumentException
            // instead of being ignored.
            relation objRelation = getRelation(guidObject, parentId);
            if (objRelation != null)
            {
                objRelation.relstatus = 1;
                objRelation.reldeletedate = ELOTools.GetELODateNow();
                objRelation.reltstampsync = ELOTimestamp.Now().ToString();
                objRelation.Save();
            }
            else
            {
                throw new System.ArgumentException("Relation " + guidObject + " / " + parentId + " is not present within the database");
            }
        }

        /// <summary>
        /// Locks the sord.
        /// </summary>
        /// <param name="sordId">The sord id.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <param name="throwIfLockedByOtherUser">if set to <c>true</c> [throw if locked by other user].</param>
        public void LockSord(string sordId, bool force = false, bool throwIfLockedByOtherUser = false)
        {
            // Locking writes the active user's id into both doclock and objlock, and unlocking
            // writes -1 into both. GetLockedObjects and GetConflictingLockUserId read these two
            // fields back, so every lock method must keep them in step.
            objekte objSord = getObjById(sordId);
            if (objSord != null)
            {
                // GetConflictingLockUserId already skips locks held by the active user. Calling
                // this again on a sord the user has already locked therefore falls through to the
                // write below and simply locks it again.
                int? conflictingLockUserId = GetConflictingLockUserId(objSord);
                if (conflictingLockUserId.HasValue && conflictingLockUserId.Value != m_activeUserId)
                {
                    // Without force, another user's lock wins. By default the call returns
                    // silently, and it throws only when throwIfLockedByOtherUser is set. With
                    // force, the other user's id in both fields is overwritten by the active
                    // user's id.
                    if (!force)
                    {
                        if (throwIfLockedByOtherUser)
                            throw new InvalidOperationException($"Sord {sordId} is already locked by user {conflictingLockUserId.Value}.");
                        return;
                    }
                }

                objSord.doclock = m_activeUserId;
                objSord.objlock = m_activeUserId;
                objSord.Save();
            }
            else
            {
                throw new System.ArgumentException("SordId " + sordId + " is not present within the database");
            }
        }
        /// <summary>
        /// Unlocks the sord.
        /// </summary>
        /// <param name="sordId">The sord id.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void UnlockSord(string sordId, bool force = false)
        {
            objekte objSord = getObjById(sordId);
            if (objSord != null)
            {
                // another user's lock stays unless forced
                if (!force && GetConflictingLockUserId(objSord).HasValue)
                    return;
                // Both fields are reset together, so neither GetLockedObjects nor
                // GetConflictingLockUserId still sees the sord as locked. Without force this point
                // is reached only when no other user holds either field.
                objSord.doclock = -1;
                objSord.objlock = -1;
                objSord.Save();
            }
            else
            {
                throw new System.ArgumentException("SordId " + sordId + " is not present within the database");
            }
        }

        /// <summary>
        /// Gets the locked objects known to the current session.
        /// </summary>
        /// <returns>XP collection containing all objects with an active lock.</returns>
        public XPCollection<objekte> GetLockedObjects()
        {
            // A missing session is an error here. WriteReportEntry, by contrast, skips quietly
            // when there is no session.
            Session session = m_arcDbConnection?.Session ?? throw new InvalidOperationException("Archive database session is not available.");
            // Any value of 0 or more counts as a lock, because unlocked fields hold -1. An object
            // is therefore included if either its document lock or its object lock is set.
            return new XPCollection<objekte>(session, CriteriaOperator.Parse("doclock >= 0 OR objlock >= 0"));
        }

        /// <summary>
        /// Returns the id of a user other than the active one who holds a lock on obj, or null if
        /// there is none. objlock is checked before doclock, so when two other users hold the two
        /// fields, the objlock holder is reported. Example with active user 3: objlock 7 and
        /// doclock 3 give 7; objlock 3 and doclock -1 give null; objlock -1 and doclock 5 give 5.
        /// </summary>
        private int? GetConflictingLockUserId(objekte obj)
        {
            if (obj == null) return null;

            if (obj.objlock > -1 && obj.objlock != m_activeUserId)
                return obj.objlock;

            if (obj.doclock > -1 && obj.doclock != m_activeUserId)
                return obj.doclock;

            return null;
        }

        #endregion XPO, session and user management

        #region Report Table Support

        /// <summary>
        /// Writes a report entry to the report table.
        /// </summary>
        /// <param name="actionNo">Report action number.</param>
        /// <param name="docId">Document ID to which this entry pertains.</param>
        /// <param name="extra1">First additional numeric log information.</param>
        /// <param name="extra2">Second additional numeric log information.</param>
        /// <param name="addText">Log text for the report record (max 250 characters).</param>
        /// <param name="userId">User ID. Defaults to the active user.</param>
        /// <param name="actTimeUtc">Optional explicit UTC timestamp. Defaults to now.</param>
        /// <param name="extra3">Additional log information.</param>
        /// <param name="sessionNo">Current session number.</param>
        public void WriteReportEntry(int actionNo, int docId = 0, int extra1 = 0, int extra2 = 0, string addText = null, int? userId = null, DateTime? actTimeUtc = null, string extra3 = null, int sessionNo = 0)
        {
            // Without an archive session the entry is dropped silently instead of throwing, so
            // reporting never interrupts the caller.
            if (m_arcDbConnection?.Session == null)
                return;

            var session = m_arcDbConnection.Session;
            int effectiveUserId = userId ?? m_activeUserId;
            // Null text becomes an empty string, and text of up to 250 characters is kept as it
            // is. Longer text is cut to its first 250 characters, so a 300-character message keeps
            // characters 0 to 249.
            string safeText = string.IsNullOrEmpty(addText) || addText.Length <= 250 ? (addText ?? string.Empty) : addText.Substring(0, 250);

            var reportEntry = new report(session)
            {
                actionno = actionNo,
                userid = effectiveUserId,
                docid = docId,
                extra1 = extra1,
                extra2 = extra2,
                sessionno = sessionNo,
                addtext = safeText,
                extra3 = extra3 ?? string.Empty
            };

            // acttime is stored as Unix seconds cast to int. A supplied DateTime is first passed
            // through ToUniversalTime, so a value of kind Local or Unspecified is treated as local
            // time and shifted to UTC before conversion. Without a timestamp the current UTC time
            // is used. reportid is set to 0.
            reportEntry.CompoundKey1 = new report.CompoundKey1Struct
            {
                acttime = (int)(actTimeUtc.HasValue ? new DateTimeOffset(actTimeUtc.Value.ToUniversalTime()).ToUnixTimeSeconds() : DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
                reportid = 0
            };

            reportEntry.Save();
        }

        /// <summary>
        /// Appends one history row that records obj's current status together with the active
        /// user's id and name, looked up through LookupUserID. A failed lookup stores an empty
        /// name. objhistts and objhistlocts get the same UTC timestamp. The GUID is upper-case D
        /// format wrapped in parentheses, the same shape UpsertLink gives new link GUIDs. A null
        /// object or a missing session writes nothing.
        /// </summary>
        private void WriteObjHistoryEntry(objekte obj)
        {
            if (obj == null || m_arcDbConnection?.Session == null)
                return;

            var session = m_arcDbConnection.Session;
            string now = new ELOTimestamp().ToUTCTimestamp();

            var historyEntry = new objhistory(session)
            {
                objhistguid = "(" + Guid.NewGuid().ToString("D").ToUpperInvariant() + ")",
                objhistts = now,
                objhisttssync = string.Empty,
                objhiststatus = obj.objstatus,
                objguid = obj.objguid,
                objuser = m_activeUserId,
                username = LookupUserID(m_activeUserId) ?? string.Empty,
                objhistsrc = 0,
                objhistlocts = now,
                objhistwks = string.Empty
            };

            historyEntry.Save();
        }

        #endregion Report Table Support

        #region Link Support

        /// <summary>
        /// Links made through this entry point are never marked permanent. LinkSords2 is the way to
        /// set the permanent flag.
        /// </summary>
        public void LinkSords(string fromId, string[] toIds, LinkMode linkMode = LinkMode.LM_GENERAL)
        {
          LinkSordsInternal(fromId, toIds, linkMode, false);
        }

        /// <summary>
        /// Same as LinkSords, except that linkPermanent can set the permanent flag. UnlinkSords
        /// later skips links that carry this flag.
        /// </summary>
        public void LinkSords2(string fromId, string[] toIds, LinkMode linkMode = LinkMode.LM_GENERAL, bool linkPermanent = false)
        {
          LinkSordsInternal(fromId, toIds, linkMode, linkPermanent);
        }

        /// <summary>
        /// Mirrors LinkSordsInternal. Blank ids and ids that resolve to no object are skipped, an
        /// unknown source throws, and all deletions are committed together through one UnitOfWork.
        /// Links flagged permanent are never removed by this method. Unlike linking, the source
        /// itself is not filtered out of the targets.
        /// </summary>
        public void UnlinkSords(string fromId, string[] toIds, LinkMode linkMode = LinkMode.LM_GENERAL)
        {
            if (string.IsNullOrWhiteSpace(fromId) || toIds == null || toIds.Length == 0)
                return;

            Session session = m_arcDbConnection?.Session ?? throw new InvalidOperationException("Archive database session is not available.");
            objekte fromObj = getObjById(fromId, session) ?? throw new ArgumentException("Source sord does not exist.", nameof(fromId));
            objekte[] targets = toIds.Where(x => !string.IsNullOrWhiteSpace(x))
                                    .Select(x => getObjById(x, session))
                                    .Where(x => x != null)
                                    .Distinct()
                                    .ToArray();
            if (targets.Length == 0)
                return;

            using (UnitOfWork unitOfWork = new UnitOfWork(session.DataLayer))
            {
                // Cross mode detaches each target from the whole cross-link group that the source
                // belongs to, not just from the source. For example, it also removes the target's
                // link to a third member, as RemoveCrossLinksForTarget shows. Other modes delete
                // only the direct pair in either direction.
                if (linkMode == LinkMode.LM_CROSS)
                {
                    foreach (objekte target in targets)
                    {
                        RemoveCrossLinksForTarget(unitOfWork, fromObj.objguid, target.objguid);
                    }
                }
                else
                {
                    foreach (objekte target in targets)
                    {
                        RemovePairLink(unitOfWork, fromObj.objguid, target.objguid);
                    }
                }

                // Deletions queued on the UnitOfWork reach the database only at this commit. An
                // exception before this point leaves the links of this call unchanged.
                unitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// Returns the links where the sord is the parent; each SordLink id holds the GUID of the
        /// other end.
        /// </summary>
        public SordLink[] GetLinksGoOut(string sordId)
        {
            return GetSordLinks(sordId, true);
        }

        /// <summary>
        /// Returns the links where the sord is the target; each SordLink id holds the GUID of the
        /// parent.
        /// </summary>
        public SordLink[] GetLinksComeIn(string sordId)
        {
            return GetSordLinks(sordId, false);
        }

        /// <summary>
        /// Resolves the source and the targets in the archive session, then drops blank ids,
        /// unknown ids, the source itself and duplicates. Links are written through a separate
        /// UnitOfWork on the same data layer, so only GUID strings pass from the loaded objects
        /// into the new rows. A blank source or an empty target list returns without touching the
        /// database. An unknown source throws.
        /// </summary>
        private void LinkSordsInternal(string fromId, string[] toIds, LinkMode linkMode, bool linkPermanent)
        {
            if (string.IsNullOrWhiteSpace(fromId) || toIds == null || toIds.Length == 0)
                return;

            Session session = m_arcDbConnection?.Session ?? throw new InvalidOperationException("Archive database session is not available.");
            objekte fromObj = getObjById(fromId, session) ?? throw new ArgumentException("Source sord does not exist.", nameof(fromId));
            objekte[] targets = toIds.Where(x => !string.IsNullOrWhiteSpace(x))
                                     .Select(x => getObjById(x, session))
                                     .Where(x => x != null && !string.Equals(x.objguid, fromObj.objguid, StringComparison.OrdinalIgnoreCase))
                                     .Distinct()
                                     .ToArray();
            if (targets.Length == 0)
                return;

            using (UnitOfWork unitOfWork = new UnitOfWork(session.DataLayer))
            {
                // Cross mode links every member with every other member, so the source plus n
                // targets give n(n+1)/2 links. Example: source A with targets B, C and D yields
                // A-B, A-C, A-D, B-C, B-D and C-D. Other modes link only the source to each
                // target, in that direction.
                if (linkMode == LinkMode.LM_CROSS)
                {
                    List<objekte> members = new List<objekte> { fromObj };
                    members.AddRange(targets);
                    for (int i = 0; i < members.Count; i++)
                    {
                        for (int j = i + 1; j < members.Count; j++)
                        {
                            UpsertLink(unitOfWork, members[i].objguid, members[j].objguid, permanent: linkPermanent, isCrossLink: true);
                        }
                    }
                }
                else
                {
                    foreach (objekte target in targets)
                    {
                        UpsertLink(unitOfWork, fromObj.objguid, target.objguid, permanent: linkPermanent, isCrossLink: false);
                    }
                }

                // All upserts of the call are committed in one step, so either all of them are
                // stored or none of them are.
                unitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// Returns an empty array, never null, for a blank id, a missing session or an unknown
        /// sord. Cross links are stored with the ordinally smaller GUID as parent, so a cross link
        /// appears as outgoing only from that end and as incoming at the other end.
        /// </summary>
        private SordLink[] GetSordLinks(string sordId, bool outgoing)
        {
            if (string.IsNullOrWhiteSpace(sordId) || m_arcDbConnection?.Session == null)
                return Array.Empty<SordLink>();

            var session = m_arcDbConnection.Session;
            objekte obj = getObjById(sordId, session);
            if (obj == null || string.IsNullOrWhiteSpace(obj.objguid))
                return Array.Empty<SordLink>();

            CriteriaOperator criteria = outgoing
                ? CriteriaOperator.Parse("objguidparent = ?", obj.objguid)
                : CriteriaOperator.Parse("objguidtarget = ?", obj.objguid);
            return new XPCollection<objlinks>(session, criteria)
                .Cast<objlinks>()
                .Select(link => new SordLink
                {
                    id = outgoing ? link.objguidtarget : link.objguidparent,
                    linkId = link.linkguid,
                    permanent = (link.linkflags & LinkFlagPermanent) == LinkFlagPermanent
                })
                .ToArray();
        }

        /// <summary>
        /// Creates or updates the single link row for a pair. Cross links are normalised so that
        /// A-B and B-A map to the same row. Other links keep their direction and are only
        /// upper-cased. An existing row keeps its linkguid, but its timestamp and flags are
        /// rewritten, so relinking without permanent clears an earlier permanent flag. The session
        /// argument is the caller's UnitOfWork, so Save only queues the change until CommitChanges.
        /// </summary>
        private static void UpsertLink(Session session, string leftGuid, string rightGuid, bool permanent, bool isCrossLink)
        {
            string parentGuid;
            string targetGuid;
            if (isCrossLink)
            {
                NormalizeLinkPair(leftGuid, rightGuid, out parentGuid, out targetGuid);
            }
            else
            {
                parentGuid = leftGuid.ToUpperInvariant();
                targetGuid = rightGuid.ToUpperInvariant();
            }

            objlinks existing = session.FindObject<objlinks>(CriteriaOperator.Parse(
                "objguidparent = ? and objguidtarget = ?",
                parentGuid,
                targetGuid));

            if (existing == null)
            {
                existing = new objlinks(session)
                {
                    linkguid = "(" + Guid.NewGuid().ToString().ToUpperInvariant() + ")"
                };
            }

            existing.objguidparent = parentGuid;
            existing.objguidtarget = targetGuid;
            existing.linktstamp = new ELOTimestamp().ToUTCTimestamp();
            existing.linktstampsync = string.Empty;
            // Flags are rebuilt from scratch. A permanent cross link gets LinkFlagPermanent |
            // LinkFlagCrossLink, and a plain general link gets 0.
            existing.linkflags = (permanent ? LinkFlagPermanent : 0) | (isCrossLink ? LinkFlagCrossLink : 0);
            existing.Save();
        }

        /// <summary>
        /// Deletes the non-permanent links between the two GUIDs in either direction, whether or
        /// not they carry the cross flag. Both GUIDs are upper-cased to match the form UpsertLink
        /// stores. The query result is copied to an array first, so deleting does not alter a
        /// collection that is still being iterated.
        /// </summary>
        private static void RemovePairLink(Session session, string leftGuid, string rightGuid)
        {
            objlinks[] candidates = new XPCollection<objlinks>(
                    session,
                    CriteriaOperator.Or(
                        CriteriaOperator.And(
                            CriteriaOperator.Parse("objguidparent = ?", leftGuid.ToUpperInvariant()),
                            CriteriaOperator.Parse("objguidtarget = ?", rightGuid.ToUpperInvariant())),
                        CriteriaOperator.And(
                            CriteriaOperator.Parse("objguidparent = ?", rightGuid.ToUpperInvariant()),
                            CriteriaOperator.Parse("objguidtarget = ?", leftGuid.ToUpperInvariant()))))
                .Cast<objlinks>()
                .ToArray();

            foreach (objlinks link in candidates)
            {
                if ((link.linkflags & LinkFlagPermanent) == LinkFlagPermanent)
                    continue;
                link.Delete();
            }
        }

        /// <summary>
        /// Loads every link row and keeps the cross links in memory, then finds the group reachable
        /// from the source. Only if the target is in that group are the non-permanent cross links
        /// touching the target deleted, which detaches it from every member. Example: with cross
        /// links A-B, A-C and B-C, unlinking C from A deletes A-C and B-C and keeps A-B; unlinking
        /// an unconnected D deletes nothing. Permanent links still count as edges when the group is
        /// built.
        /// </summary>
        private static void RemoveCrossLinksForTarget(Session session, string fromGuid, string targetGuid)
        {
            string normalizedFrom = fromGuid.ToUpperInvariant(), normalizedTarget = targetGuid.ToUpperInvariant();
            objlinks[] allCrossLinks = new XPCollection<objlinks>(session)
                .Cast<objlinks>()
                .Where(x => (x.linkflags & LinkFlagCrossLink) == LinkFlagCrossLink)
                .ToArray();

            HashSet<string> component = BuildCrossLinkComponent(allCrossLinks, normalizedFrom);
            if (!component.Contains(normalizedTarget))
                return;

            foreach (objlinks link in allCrossLinks)
            {
                if ((link.linkflags & LinkFlagPermanent) == LinkFlagPermanent)
                    continue;
                if (!component.Contains(link.objguidparent) || !component.Contains(link.objguidtarget))
                    continue;
                // Of the links inside the group, only those with the target at one end are
                // deleted. Links between the remaining members stay, so they remain connected to
                // each other.
                if (!string.Equals(link.objguidparent, normalizedTarget, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(link.objguidtarget, normalizedTarget, StringComparison.OrdinalIgnoreCase))
                    continue;

                link.Delete();
            }
        }

        /// <summary>
        /// Treats each link as an undirected edge and runs a breadth-first search from rootGuid. It
        /// returns every GUID reachable from the root in a set with case-insensitive matching. The
        /// root is always in the result, even when it has no links. A node may be queued more than
        /// once, but visited.Add at dequeue stops it from being expanded twice.
        /// </summary>
        private static HashSet<string> BuildCrossLinkComponent(IEnumerable<objlinks> links, string rootGuid)
        {
            Dictionary<string, HashSet<string>> graph = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (objlinks link in links)
            {
                if (!graph.TryGetValue(link.objguidparent, out HashSet<string> left))
                {
                    left = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    graph[link.objguidparent] = left;
                }
                if (!graph.TryGetValue(link.objguidtarget, out HashSet<string> right))
                {
                    right = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    graph[link.objguidtarget] = right;
                }
                left.Add(link.objguidtarget);
                right.Add(link.objguidparent);
            }

            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var queue = new Queue<string>();
            queue.Enqueue(rootGuid);
            while (queue.Count > 0)
            {
                string current = queue.Dequeue();
                if (!visited.Add(current))
                    continue;
                if (!graph.TryGetValue(current, out HashSet<string> nexts))
                    continue;

                foreach (string next in nexts)
                {
                    if (!visited.Contains(next))
                        queue.Enqueue(next);
                }
            }

            return visited;
        }

        /// <summary>
        /// Orders the pair by case-insensitive ordinal comparison, so the smaller GUID becomes the
        /// parent and both are returned in upper case. Example: "b" and "A" give parent "A" and
        /// target "B". Equal GUIDs keep the left one as parent.
        /// </summary>
        private static void NormalizeLinkPair(string leftGuid, string rightGuid, out string parentGuid, out string targetGuid)
        {
            if (string.Compare(leftGuid, rightGuid, StringComparison.OrdinalIgnoreCase) <= 0)
            {
                parentGuid = leftGuid.ToUpperInvariant();
                targetGuid = rightGuid.ToUpperInvariant();
            }
            else
            {
                parentGuid = rightGuid.ToUpperInvariant();
                targetGuid = leftGuid.ToUpperInvariant();
            }
        }

        #endregion Link Support

        #region Write functions

        /// <summary>
        /// Looks up a mask name or id through MaskCache and writes only the mask's number into the
        /// node; nothing is saved here. A lookup that yields null throws.
        /// </summary>
        public void ChangeMask(ELORepositoryNode repNode, string maskNameOrId)
        {
            ELODocMask mask = MaskCache[maskNameOrId];
            if (mask != null)
                repNode.MaskID = mask.Number;
            else
                throw new Exception("Invalid mask " + maskNameOrId);
        }

        /// <summary>
        /// Builds an in-memory keyword tree for one group. GroupName is set only when the group
        /// exists, so an unknown group yields an empty root rather than null.
        /// </summary>
        public override ELOKeyword GetKeyword(string groupName, bool useCache)
        {
            ELOKeyword rc = new ELOKeyword();
            swlgrp grp = null;

            CriteriaOperator crit = CriteriaOperator.Parse("swlgroupid = ?", groupName);
            grp = m_arcDbConnection.Session.FindObject<swlgrp>(crit);

            if (grp != null)
            {
                rc.GroupName = groupName;

                // by id, so that each parent comes before its children
                XPCollection<swl> entries = new XPCollection<swl>(m_arcDbConnection.Session, CriteriaOperator.Parse("CompoundKey1.groupid = ?", grp.swlgroupid), new SortProperty("CompoundKey1.orderid", SortingDirection.Ascending));

                foreach (swl entry in entries)
                {

                    ELOKeyword kwd = new ELOKeyword();
                    kwd.Text = entry.entry;
                    kwd.ID = entry.CompoundKey1.orderid;
                    // The lookup is done with the entry's own orderid. An entry for which
                    // ResolveById returns null is not attached anywhere in rc.
                    ELOKeyword parent = rc.ResolveById(entry.CompoundKey1.orderid);
                    if (parent != null)
                    {
                        parent.Children.Add(kwd);
                    }
                    
                }
            }

            return rc;
        }


        /// <summary>
        /// Always inserts a new configurations row and looks up no existing row. With the defaults
        /// it writes a workspace $$version entry at level 100, with an empty instance and group and
        /// the fixed acl string shown.
        /// </summary>
        public void WriteConfiguration(long cfgId, string cfgPackage, string cfgComponent = "workspace", string cfgKey = "$$version", int? cfgLevel = 100)
        {
            configurations cfg = new configurations(m_arcDbConnection.Session);
            cfg.cfgid = cfgId;
            cfg.cfgpackage = cfgPackage;
            cfg.cfgcomponent = cfgComponent;
            cfg.cfgkey = cfgKey;
            cfg.cfglevel = cfgLevel.Value;
            cfg.cfginstance = "";
            cfg.cfggroup = "";
            cfg.cfgacl = "2-7A+PYJA";

            cfg.Save();

        }



        /// <summary>
        /// Writes the document into the archive.
        /// </summary>
        /// <param name="fileName">Name of the file. When writing rendition documents fileName must be specified as f[t,p,...]docId.extension</param>
        /// <param name="pathIdOrName">the full qualified path where the document has to be stored.</param>
        /// <param name="fileLen">Length of the file. If the stream can return a valid length then this parameter can be ommitted.</param>
        /// <param name="stm">The stream to write. If null, the file is read from fileName.</param>
        /// <param name="docId">The document identifier.</param>
        /// <param name="mayOverWrite">set true, if existing files may be overwritten.</param>
        /// <returns>The new elo document</returns>
        /// <exception cref="System.IO.FileNotFoundException">Cannot find file  + fileName</exception>
        /// <exception cref="System.IO.IOException">File  + fileName +  already exists</exception>
        public elodmdocs WriteDocument(string fileName, string pathIdOrName, long? fileLen = null, Stream stm = null, int? docId = null, bool mayOverWrite = false)
        {
            // Stores a document or one of its renditions in the file store and updates its
            // elodmdocs record. The content is first copied to a temporary file while its MD5 is
            // computed, then moved to its final place. That place is derived from the doc id, or
            // from the hash when the path uses MD5 scatter.
            elodmpath path = getDocPathById(pathIdOrName);
            // Only a stream opened here from fileName is disposed in the finally block; a stream
            // supplied by the caller stays open.
            bool disposeStream = false;

            try
            {
                if (stm == null)
                {
                    System.IO.FileInfo fInfo = new FileInfo(fileName);
                    if (fInfo.Exists)
                    {
                        stm = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
                        if (!fileLen.HasValue)
                        {
                            fileLen = fInfo.Length;
                        }
                        disposeStream = true;
                    }
                    else
                    {
                        throw new System.IO.FileNotFoundException("Cannot find file " + fileName);
                    }
                }
                else
                {
                    if (!fileLen.HasValue)
                    {
                        try
                        {
                            // If the stream cannot report its length, fileLen stays unset and is
                            // later taken from the number of bytes copied.
                            fileLen = stm.Length;
                        }
                        catch (Exception)
                        {
                            // Fine, maybe the stream doesn't support this method
                        }
                    }
                }

                elodmdocs elodmd = null;
                // With docId the existing record is loaded and updated. Without it a new record
                // owned by the active user is created.
                if (docId.HasValue)
                    elodmd = m_arcDbConnection.Session.GetObjectByKey<elodmdocs>(docId.Value);
                else
                {
                    elodmd = new elodmdocs(m_arcDbConnection.Session);
                    elodmd.owner = m_activeUserId;
                };

                elodmd.pathid = path.pathid;

                string savePath = path.fullpath;

                bool isFullText = false;
                bool isPreview = false;
                bool isThumbNail = false;
                // Renditions are recognised only when docId is given, and only from the file name
                // prefix: ft for full text, p for preview, t for thumbnail. Each uses its own
                // store path when the directory defines one. Example: docId 42 with fileName
                // p42.jpg goes to previewpath. Without docId every file is treated as the main
                // document and sets ext.
                if (docId.HasValue && fileName.StartsWith("ft"))
                {
                    if (!String.IsNullOrEmpty(path.ftpath))
                        savePath = path.ftpath;
                    isFullText = true;
                }
                else if (docId.HasValue && fileName.StartsWith("p"))
                {
                    if (!String.IsNullOrEmpty(path.previewpath))
                        savePath = path.previewpath;
                    isPreview = true;
                }
                else if (docId.HasValue && fileName.StartsWith("t"))
                {
                    if (!String.IsNullOrEmpty(path.previewpath))
                        savePath = path.previewpath;
                    isThumbNail = true;
                }
                else
                {
                    savePath = path.fullpath;
                    elodmd.ext = System.IO.Path.GetExtension(fileName);
                }

                elodmd.Save(); // store to get an id for the doc
                // docId now holds the stored id, whether it was passed in or newly assigned. The
                // path builder below depends on elodmd.docid being set.
                docId = elodmd.docid;
                var pathBuilder = new EloDocumentPathBuilder();
                var scatterInfo = (EloDocumentPathBuilder.ScatterInfo)path.scatterinfo;
                // The prefix is prepended to the file-name part of the relative path, so dir/name
                // becomes dir/pname for a preview. The main document gets no prefix.
                string renditionPrefix = isFullText ? "ft" : (isPreview ? "p" : (isThumbNail ? "t" : ""));

                string tempFilePath = null;
                string destFilePath = null;

                // Without MD5 scatter the final name is already known, and the temp file sits next
                // to it with .tmp appended.
                if (scatterInfo != EloDocumentPathBuilder.ScatterInfo.SCATTER_MD5)
                {
                    // Build path using docId (MD5 not yet known)
                    string relativePath = pathBuilder.BuildPath(elodmd.docid, scatterInfo);
                    relativePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(relativePath), renditionPrefix + System.IO.Path.GetFileName(relativePath));
                    destFilePath = System.IO.Path.Combine(savePath, relativePath) + System.IO.Path.GetExtension(fileName);
                    tempFilePath = destFilePath + ".tmp";
                }
                else
                {
                    // Compute final path after MD5 calc (temporarily same dir)
                    tempFilePath = System.IO.Path.Combine(savePath, Guid.NewGuid().ToString() + ".tmp");
                }

                // Under MD5 scatter destFilePath is still null here, so File.Exists returns false.
                // In that case the overwrite rule is enforced later by File.Move instead.
                if (System.IO.File.Exists(destFilePath))
                {
                    if (!mayOverWrite)
                        throw new System.IO.IOException("File " + destFilePath + " already exists");
                }


                byte[] buf = new byte[655360]; // 640 KB buffer


                long totalBytes = 0;

                // Ensure target dir exists
                string tempDir = System.IO.Path.GetDirectoryName(tempFilePath);
                if (!System.IO.Directory.Exists(tempDir))
                    System.IO.Directory.CreateDirectory(tempDir);

                // The stream is read to its end in blocks; each block is fed to the hash and
                // written to the temp file, and totalBytes counts what was copied. FileShare.None
                // keeps others from opening the temp file while it is being written.
                using (var fs = new System.IO.FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (MD5 md5 = MD5.Create())
                {
                    int readBytes;
                    while ((readBytes = stm.Read(buf, 0, buf.Length)) > 0)
                    {
                        md5.TransformBlock(buf, 0, readBytes, null, 0);
                        fs.Write(buf, 0, readBytes);
                        totalBytes += readBytes;
                    }
                    // TransformFinalBlock with an empty array completes the hash so md5.Hash can
                    // be read. The stored value is 32 upper-case hex digits without separators.
                    md5.TransformFinalBlock(new byte[0], 0, 0);
                    // a rendition (fulltext, preview, thumbnail) leaves the document's md5 as it is
                    if (renditionPrefix.Length == 0)
                        elodmd.md5 = BitConverter.ToString(md5.Hash).Replace("-", "").ToUpper();
                }


                // save total Bytes if not already set
                if (!fileLen.HasValue)
                    fileLen = totalBytes;



                // destFilePath is null only under MD5 scatter. A rendition's path is then built
                // from the document's existing md5, which was left unchanged above, so the
                // rendition is placed next to the main file's hash-based location.
                if (destFilePath != null)
                {
                    // no scatter: delete existing file before final move
                    if (System.IO.File.Exists(destFilePath))
                        System.IO.File.Delete(destFilePath);

                }
                else
                {
                    // derive final path from MD5
                    string relativePath = pathBuilder.BuildPath(elodmd.docid, scatterInfo, elodmd.md5);
                    relativePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(relativePath), renditionPrefix + System.IO.Path.GetFileName(relativePath));
                    destFilePath = System.IO.Path.Combine(savePath, relativePath) + System.IO.Path.GetExtension(fileName);
                    string destDir = System.IO.Path.GetDirectoryName(destFilePath);
                    if (!System.IO.Directory.Exists(destDir))
                        System.IO.Directory.CreateDirectory(destDir);
                }

                // With overwrite false, File.Move throws IOException when the destination exists,
                // which covers the MD5 scatter case. Without scatter, an existing file was already
                // deleted above, but only after the mayOverWrite check had passed.
                System.IO.File.Move(tempFilePath, destFilePath, mayOverWrite);

                // set file props, depend on type file
                if (fileLen.HasValue)
                {

                    // Sizes go into the rendition's own columns, and preview and thumbnail also
                    // get status 1. Only the main document sets both docsize and docsizeorig.
                    if (isFullText)
                    {
                        elodmd.ftsize = fileLen.Value;
                        elodmd.ftext = System.IO.Path.GetExtension(fileName);
                    }
                    else if (isPreview)
                    {
                        elodmd.previewext = System.IO.Path.GetExtension(fileName);
                        elodmd.previewsize = fileLen.Value;
                        elodmd.previewstatus = 1;
                    }
                    else if (isThumbNail)
                    {
                        elodmd.thumbnailext = System.IO.Path.GetExtension(fileName);
                        elodmd.thumbnailsize = fileLen.Value;
                        elodmd.thumbnailstatus = 1;
                    }
                    else
                    {
                        elodmd.docsize = fileLen.Value;
                        elodmd.docsizeorig = fileLen.Value;
                    }


                    elodmd.Save(); // update metadata
                }
                return elodmd;
            }
            finally
            {
                if (disposeStream)
                    if (stm != null) stm.Dispose();
                //Don't dispose non temporary streams - we don't know about the original source etc.
            }
        }



        /// <summary>
        /// Writes the keyword.
        /// </summary>
        /// <param name="kwList">The keywords of the document.</param>
        public void WriteKeyword(ELOKeyword kwList)
        {
            // Replaces the whole stored keyword list of a group. The group row is created if
            // missing, with a new GUID and swllock -1, and is stamped with the active user and the
            // current time. Every existing entry is then deleted, and the tree in kwList is
            // written depth-first. Deletes and inserts go directly to the archive session, not
            // through a UnitOfWork.
            string groupId = kwList.GroupName;
            Session session = m_arcDbConnection.Session;

            swlgrp grp = session.GetObjectByKey<swlgrp>(groupId);
            if (grp == null)
            {
                grp = new swlgrp(session);
                grp.swlgroupid = groupId;
                grp.swlguid = ELOTools.NewGuid();
                grp.swllock = -1;
            }
            grp.swluser = m_activeUserId;
            grp.swltstamp = new ELOTimestamp().ToUTCTimestamp();
            grp.swltstampsync = grp.swltstamp;
            grp.Save();

            // ToArray takes a snapshot of the entries, so deleting them does not change the
            // collection during the loop.
            foreach (swl entry in new XPCollection<swl>(session, CriteriaOperator.Parse("CompoundKey1.groupid = ?", groupId)).ToArray())
                entry.Delete();

            // parents before their children: GetKeyword hangs each entry below the one whose id starts its own,
            // so the ids of one level have one width, wide enough for all of them
            void write(ELOKeyword parent)
            {
                // The width is the digit count of the highest index, but at least 2. With 12
                // children, D2 gives 00 to 11; with 150 children, D3 gives 000 to 149.
                string idFormat = "D" + Math.Max(2, (parent.Children.Count - 1).ToString().Length);
                for (int i = 0; i < parent.Children.Count; i++)
                {
                    ELOKeyword kwd = parent.Children[i];
                    if (string.IsNullOrEmpty(kwd.ID))
                        kwd.ID = (parent == kwList ? string.Empty : parent.ID) + i.ToString(idFormat);
                    swl entry = new swl(session);
                    entry.CompoundKey1 = new swl.CompoundKey1Struct { groupid = grp, orderid = kwd.ID };
                    entry.entry = kwd.Text;
                    entry.Save();
                    // Recursing right after the save writes each parent before its children, so
                    // entries are stored in depth-first order.
                    write(kwd);
                }
            }
            write(kwList);
        }

        /// <summary>
        /// Gets the sord history.
        /// </summary>
        /// <param name="sordId">The sord id.</param>
        /// <returns> IList&lt;ELOSordHistory&gt;.</returns>
        public IList<ELOSordHistory> GetSordHistory(string sordId)
        {
            // Returns an empty list for an unknown sord. Entries are matched on the object's GUID
            // and sorted in memory by ascending objhistts.
            var rc = new List<ELOSordHistory>();
            objekte obj = getObjById(sordId);
            if (obj == null) return rc;

            var entries = new XPCollection<objhistory>(m_arcDbConnection.Session, CriteriaOperator.Parse("objguid = ?", obj.objguid));
            foreach (objhistory h in entries.OrderBy(h => h.objhistts))
            {
                rc.Add(new ELOSordHistory { GUID = h.objhistguid, ObjectGuid = h.objguid, TimeStamp = h.objhistts, Status = h.objhiststatus, UserId = h.objuser, UserName = h.username });
            }
            return rc;
        }

        /// <summary>
        /// Builds the complete task list on every call and then returns the requested slice of it.
        /// A page therefore depends only on startIndex and pageSize, not on what earlier calls
        /// returned.
        /// </summary>
        public ELOFindResult FindNextTasks(ELOFindResult findResult, int startIndex, int pageSize)
        {
            // The active user's open reminders, then the active workflow nodes of the user or of one of his groups
            var tasks = new List<ELOTaskInfo>();
            foreach (ELOReminder reminder in GetRemindersForUser(m_activeUserId))
                tasks.Add(new ELOTaskInfo { Reminder = reminder });
            // receivers holds the ids of the active user's groups plus the user's own id. A
            // workflow node qualifies when its wf_department is any of these ids and wf_is_next is
            // 1.
            var receivers = new List<int>(GetActiveUserGroupIds()) { m_activeUserId };
            CriteriaOperator crit = CriteriaOperator.And(CriteriaOperator.Parse("wf_is_next = ?", 1), new InOperator("wf_department", receivers));
            // Sorting by flow id and then node id keeps the order stable between calls, so
            // consecutive pages neither overlap nor skip nodes while the data is unchanged.
            var nodes = new XPCollection<workflowactivedoc>(m_arcDbConnection.Session, crit,
                new SortProperty("CompoundKey1.wf_flowid", SortingDirection.Ascending), new SortProperty("CompoundKey1.wf_nodeid", SortingDirection.Ascending));
            foreach (workflowactivedoc node in nodes)
                tasks.Add(new ELOTaskInfo { WorkflowNode = GetWorkflowNode(node.CompoundKey1.wf_flowid, node.CompoundKey1.wf_nodeid) });

            findResult.Tasks = new ELOTaskInfoCollection();
            findResult.Tasks.AddRange(tasks.Skip(startIndex).Take(pageSize));
            // More results exist when the list extends past the returned slice. Example: 25 tasks
            // with startIndex 20 and pageSize 10 return 5 tasks, and 25 > 25 is false; 40 tasks
            // return 10, and 40 > 30 is true.
            findResult.MoreResults = tasks.Count > startIndex + findResult.Tasks.Count;
            return findResult;
        }

        /// <summary>
        /// Starts paging at index 0 with options.FindStep as the page size. FindNextTasks replaces
        /// the Tasks collection set here.
        /// </summary>
        public ELOFindResult FindFirstTasks(ELOFindTaskOptions options)
        {
            ELOFindResult rc = new ELOFindResult();
            rc.Tasks = new ELOTaskInfoCollection();
            return FindNextTasks(rc, 0, options.FindStep);

        }

        /// <summary>
        /// Returns the user's reminders with wvstatus 0, or all of them when includeCompleted is
        /// set, ordered by due date and then by wvdate.
        /// </summary>
        public ELOReminder[] GetRemindersForUser(int userId, bool includeCompleted = false)
        {
            var criterias = new List<CriteriaOperator>();
            criterias.Add(CriteriaOperator.Parse("userowner = ?", userId));
            if (!includeCompleted) criterias.Add(CriteriaOperator.Parse("wvstatus = ?", 0));

            var reminders = new XPCollection<wiedervorlage>(
                m_arcDbConnection.Session,
                CriteriaOperator.And(criterias.ToArray())
            );

            // Reminders without a due date sort last because of int.MaxValue, and ties are ordered
            // by wvdate. Only the ids are kept; each reminder is then loaded through ReadReminder,
            // and any id for which it returns null is left out.
            int[] sortedIds = reminders
                .OrderBy(i => i.duedate ?? int.MaxValue)
                .ThenBy(i => i.wvdate)
                .Select(i => i.wvident)
                .ToArray();

            var result = new List<ELOReminder>(sortedIds.Length);
            foreach (int reminderId in sortedIds)
            {
                ELOReminder reminder = ReadReminder(reminderId, false);
                if (reminder != null)
                    result.Add(reminder);
            }

            return result.ToArray();
        }

        #endregion

    }




}
