/*
 * Maps ACL strings and archive-path strings to numeric ids kept in the acl and acrpath tables, and
 * caches them in memory so saved objects and relations can carry those ids. All ACL and path
 * caches share one lock and a version counter. WarmPersistentMetadataCaches fills them from the
 * database, the Ensure methods add entries on a cache miss, and GetReadableAclIdsForActiveUser
 * derives from them which ACL ids the active user may read. The same class turns user records into
 * user info whose flags include flags inherited from groups, maps workflow records to nodes by
 * property name, resolves translation languages to column indexes, and prepares archive sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

using BCrypt.Net;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

using EloixClient.IndexServer;

using Microsoft.Data.SqlClient; // Use the .NET package for SQL Server
using Npgsql;

using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Scripting;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapperBase, Belveza.Runtime.Wrappers.ELOIndexServerBS.IELOIXWrapper, System.IDisposable
    {
        /// <summary>
        /// Upper bound in characters for the comma-joined read-id list that BuildAclReadIdList
        /// stores in acl.usergroupidread.
        /// </summary>
        private const int MaxAclReadIdListLength = 4000;
        /// <summary>
        /// Number of translation columns lang1 to lang30; language indexes are zero-based, so valid
        /// indexes run from 0 to 29.
        /// </summary>
        private const int TranslationLanguageColumnCount = 30;
        private const string ConfidentialityKeywordGroupId = "ELO.CONFIDENTIALITY";
        private const string ConfidentialityKeywordGroupGuid = "(E10E1000-E100-E100-E100-E10E10E10E7B)";
        private const string ConfidentialitySeedTimestamp = "2025.11.16.16.04.48";
        /// <summary>
        /// Each link flag is a single bit, so the flags can be combined with OR and tested with
        /// AND.
        /// </summary>
        private const int LinkFlagPermanent = 0x00000001;
        private const int LinkFlagCrossLink = 0x00000002;
        private const string StoredNotePayloadPrefix = "ELO-NOTE-JSON:1:";


        /// <summary>
        /// Reloads both id caches from the archive database and does nothing when there is no
        /// archive session. Each table is loaded in its own try block, so a failure on acl still
        /// lets acrpath load, and a failure leaves that cache as it was before the failing step.
        /// </summary>
        private void WarmPersistentMetadataCaches()
        {
            var session = m_arcDbConnection?.Session;
            if (session == null)
                return;

            try
            {
                // The ACL-to-id map and the id-to-read-principals map are cleared and refilled
                // under one lock, so readers never see one map refilled and the other still stale.
                var acls = new DevExpress.Xpo.XPCollection<acl>(session);
                lock (m_aclArcPathCacheLock)
                {
                    m_aclIdCache.Clear();
                    m_aclReadablePrincipalIdsCache.Clear();
                    foreach (var entry in acls)
                    {
                        if (entry == null)
                            continue;
                        StoreAclCacheEntryUnsafe(entry.aclid, entry.aclstring, entry.usergroupidread);
                    }
                    // Per-user results were built from the old ACL set, so they are dropped and
                    // the version is bumped; any GetReadableAclIdsForActiveUser call already under
                    // way then will not store its result.
                    m_userReadableAclIdsCache.Clear();
                    m_aclCacheVersion++;
                }
            }
            catch
            {
            }

            try
            {
                var arcPaths = new DevExpress.Xpo.XPCollection<acrpath>(session);
                lock (m_aclArcPathCacheLock)
                {
                    m_arcPathIdCache.Clear();
                    foreach (var entry in arcPaths)
                    {
                        // Rows with a blank path string are skipped, because a blank key could
                        // never be matched by EnsureArcPathEntityId, which returns 0 for blank
                        // input.
                        if (entry == null || string.IsNullOrWhiteSpace(entry.arcpathstring))
                            continue;
                        m_arcPathIdCache[entry.arcpathstring] = entry.arcpathid;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the object's aclid from its ACL string and creates the acl row when it is missing.
        /// A blank ACL gives aclid 0.
        /// </summary>
        private void ApplyPersistentObjectMetadata(objekte obj, DevExpress.Xpo.Session session)
        {
            if (obj == null || session == null)
                return;

            obj.aclid = EnsureAclEntityId(session, obj.objacl);
        }

        /// <summary>
        /// Sets the relation's arcpathid from the chain of object ids leading to it. An empty chain
        /// gives 0.
        /// </summary>
        private void ApplyPersistentRelationMetadata(relation rel, DevExpress.Xpo.Session session)
        {
            if (rel == null || session == null)
                return;

            rel.arcpathid = EnsureArcPathEntityId(session, BuildRelationArcPathIdList(rel));
        }

        /// <summary>
        /// Returns the id for an ACL string in three steps: the cache, then a lookup by normalized
        /// string in the acl table, then a new row numbered from the acl_aclid sequence. The lock
        /// is held only around cache access, so two callers can both miss the cache and reach the
        /// database for the same string.
        /// </summary>
        private int EnsureAclEntityId(DevExpress.Xpo.Session session, string aclString)
        {
            var normalizedAcl = NormalizeAclCacheKey(aclString);
            if (string.IsNullOrWhiteSpace(normalizedAcl))
                return 0;

            lock (m_aclArcPathCacheLock)
            {
                if (m_aclIdCache.TryGetValue(normalizedAcl, out var cachedAclId))
                    return cachedAclId;
            }

            var aclEntity = session.FindObject<acl>(
                DevExpress.Data.Filtering.CriteriaOperator.Parse("aclstring = ?", normalizedAcl));
            if (aclEntity != null)
            {
                // An existing row whose read list is empty gets the list computed and saved here.
                // This keeps the per-ACL read principals that GetReadableAclIdsForActiveUser
                // relies on filled in.
                if (string.IsNullOrWhiteSpace(aclEntity.usergroupidread))
                {
                    aclEntity.usergroupidread = BuildAclReadIdList(normalizedAcl);
                    aclEntity.acltstamp = new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp();
                    aclEntity.Save();
                }

                // Every new cache entry clears the per-user readable lists and bumps the version,
                // because a new ACL can change which ids a user may read.
                lock (m_aclArcPathCacheLock)
                {
                    StoreAclCacheEntryUnsafe(aclEntity.aclid, normalizedAcl, aclEntity.usergroupidread);
                    m_userReadableAclIdsCache.Clear();
                    m_aclCacheVersion++;
                }
                return aclEntity.aclid;
            }

            aclEntity = new acl(session)
            {
                aclid = GetNextArchiveSequenceValue("acl", "aclid", "acl_aclid", 0, ensureSequence: true),
                aclstring = normalizedAcl,
                usergroupidread = BuildAclReadIdList(normalizedAcl),
                acltstamp = new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp()
            };
            aclEntity.Save();

            lock (m_aclArcPathCacheLock)
            {
                StoreAclCacheEntryUnsafe(aclEntity.aclid, normalizedAcl, aclEntity.usergroupidread);
                m_userReadableAclIdsCache.Clear();
                m_aclCacheVersion++;
            }
            return aclEntity.aclid;
        }

        /// <summary>
        /// Works like EnsureAclEntityId for archive paths: cache, then acrpath lookup, then a new
        /// row from the acrpath_arcpathid sequence. Blank paths give 0, and path entries do not
        /// touch the version counter.
        /// </summary>
        private int EnsureArcPathEntityId(DevExpress.Xpo.Session session, string arcPathString)
        {
            var normalizedArcPath = NormalizeArcPathCacheKey(arcPathString);
            if (string.IsNullOrWhiteSpace(normalizedArcPath))
                return 0;

            lock (m_aclArcPathCacheLock)
            {
                if (m_arcPathIdCache.TryGetValue(normalizedArcPath, out var cachedArcPathId))
                    return cachedArcPathId;
            }

            var arcpath = session.FindObject<acrpath>(
                DevExpress.Data.Filtering.CriteriaOperator.Parse("arcpathstring = ?", normalizedArcPath));
            if (arcpath != null)
            {
                lock (m_aclArcPathCacheLock)
                {
                    m_arcPathIdCache[normalizedArcPath] = arcpath.arcpathid;
                }
                return arcpath.arcpathid;
            }

            arcpath = new acrpath(session)
            {
                arcpathid = GetNextArchiveSequenceValue("acrpath", "arcpathid", "acrpath_arcpathid", 0, ensureSequence: true),
                arcpathstring = normalizedArcPath
            };
            arcpath.Save();

            lock (m_aclArcPathCacheLock)
            {
                m_arcPathIdCache[normalizedArcPath] = arcpath.arcpathid;
            }
            return arcpath.arcpathid;
        }

        /// <summary>
        /// Builds a canonical cache key by parsing the ACL and sorting its entries by user id, so
        /// the same rights listed in a different order map to one acl row.
        /// </summary>
        private static string NormalizeAclCacheKey(string aclString)
        {
            if (string.IsNullOrWhiteSpace(aclString))
                return string.Empty;

            try
            {
                var parsedAcl = new Belveza.DMS.EloNativeClient.ELO.Security.EloACL(aclString);
                parsedAcl.SortByUserId();
                return parsedAcl.ToString();
            }
            catch
            {
                // If the string cannot be parsed it is used as-is after trimming, so such ACLs
                // still get a stable key.
                return aclString.Trim();
            }
        }

        /// <summary>
        /// Produces the sorted, distinct principal ids an ACL grants. Each entry contributes its
        /// UserID, or its KeyID when UserID is negative, and negative results are dropped. For
        /// example, entries with UserID 5, UserID 2, and UserID -1 with KeyID 3 give "2,3,5". A
        /// parse failure gives an empty string.
        /// </summary>
        private static string BuildAclReadIdList(string aclString)
        {
            try
            {
                var parsedAcl = new Belveza.DMS.EloNativeClient.ELO.Security.EloACL(aclString);
                var readIdStrings = parsedAcl
                    .Select(ace => ace.UserID >= 0 ? ace.UserID : ace.KeyID)
                    .Where(id => id >= 0)
                    .Distinct()
                    .OrderBy(id => id)
                    .Select(id => id.ToString())
                    .ToArray();

                var joined = string.Join(",", readIdStrings);
                // cut at the last whole id that fits
                return joined.Length <= MaxAclReadIdListLength
                    ? joined
                    : joined.Substring(0, Math.Max(0, joined.LastIndexOf(',', MaxAclReadIdListLength)));
            }
            catch
            {
                // The empty result makes StoreAclCacheEntryUnsafe try to rebuild the list the next
                // time the entry is stored.
                return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of BuildAclReadIdList that tolerates bad input: for example, "3, x,1,3,-2" gives
        /// [1,3]. Unparsable parts, negative ids and duplicates are skipped, and blank input gives
        /// an empty array.
        /// </summary>
        private static int[] ParseAclReadIdList(string aclReadIdList)
        {
            if (string.IsNullOrWhiteSpace(aclReadIdList))
                return new int[0];

            var ids = new List<int>();
            var parts = aclReadIdList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i].Trim(), out var parsedId))
                    continue;
                if (parsedId < 0 || ids.Contains(parsedId))
                    continue;
                ids.Add(parsedId);
            }

            ids.Sort();
            return ids.ToArray();
        }

        /// <summary>
        /// Caller must hold m_aclArcPathCacheLock. Entries with a non-positive id or a blank ACL
        /// string are ignored, so id 0 never enters the caches.
        /// </summary>
        private void StoreAclCacheEntryUnsafe(int aclId, string aclString, string aclReadIdList)
        {
            if (aclId <= 0 || string.IsNullOrWhiteSpace(aclString))
                return;

            // Rows stored without a read list get one computed from the ACL string, so the
            // readable-id lookup still sees their principals.
            if (string.IsNullOrWhiteSpace(aclReadIdList))
                aclReadIdList = BuildAclReadIdList(aclString);

            m_aclIdCache[aclString] = aclId;
            m_aclReadablePrincipalIdsCache[aclId] = ParseAclReadIdList(aclReadIdList);
        }

        /// <summary>
        /// Reports whether the active user's effective flags, including flags inherited from
        /// groups, have bit 0x00000001 set. The answer is cached per active user id and reused
        /// until m_activeUserId changes.
        /// </summary>
        public bool IsActiveUserAdmin()
        {
            if (!(m_activeUserId > 0) || m_userDbConnection == null || m_userDbConnection.Session == null)
                return false;

            // The owner field starts at int.MinValue, and active ids must be positive to reach
            // this point, so the first call always queries.
            if (m_cachedActiveUserAdminOwner == m_activeUserId)
                return m_cachedActiveUserIsAdmin;

            try
            {
                var userData = m_userDbConnection.Session.GetObjectByKey<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata>(m_activeUserId);
                if (userData == null)
                    return false;

                int effectiveFlags = ResolveEffectiveUserFlags(m_activeUserId, userData.flags);
                m_cachedActiveUserAdminOwner = m_activeUserId;
                m_cachedActiveUserIsAdmin = ((effectiveFlags & 0x00000001) == 0x00000001);
                return m_cachedActiveUserIsAdmin;
            }
            catch
            {
                // A failed lookup is cached as not-admin for this user, so later calls do not
                // retry while the same user stays active.
                m_cachedActiveUserAdminOwner = m_activeUserId;
                m_cachedActiveUserIsAdmin = false;
                return false;
            }
        }

        /// <summary>
        /// Returns every cached ACL id whose read list contains the active user's id or one of the
        /// ids from GetActiveUserGroupIds, sorted and led by 0. Without a positive active user the
        /// result is just [0].
        /// </summary>
        public int[] GetReadableAclIdsForActiveUser()
        {
            if (!(m_activeUserId > 0))
                return new int[] { 0 };

            int aclCacheVersion;
            lock (m_aclArcPathCacheLock)
            {
                // The version is captured before the group lookup runs outside the lock; the
                // comparison further down uses it to detect cache changes made meanwhile.
                aclCacheVersion = m_aclCacheVersion;
                if (m_userReadableAclIdsCache.TryGetValue(m_activeUserId, out var cachedAclIds))
                    return cachedAclIds;
            }

            var principalIds = new HashSet<int>();
            principalIds.Add(m_activeUserId);

            int[] groupIds = GetActiveUserGroupIds();
            for (int i = 0; i < groupIds.Length; i++)
            {
                principalIds.Add(groupIds[i]);
            }

            var aclIds = new List<int>();

            // An ACL counts as soon as one of its read ids matches a principal, so the inner loop
            // stops at the first hit.
            lock (m_aclArcPathCacheLock)
            {
                foreach (var entry in m_aclReadablePrincipalIdsCache)
                {
                    int aclId = entry.Key;
                    int[] readIds = entry.Value;
                    if (aclId <= 0 || readIds == null || readIds.Length == 0)
                        continue;

                    for (int i = 0; i < readIds.Length; i++)
                    {
                        if (!principalIds.Contains(readIds[i]))
                            continue;

                        aclIds.Add(aclId);
                        break;
                    }
                }

                aclIds.Sort();
                var result = aclIds.Distinct().ToList();
                // 0 is always present at the front. For example, matches 7 and 3 become [0,3,7].
                if (!result.Contains(0))
                    result.Insert(0, 0);

                var resultArray = result.ToArray();
                // The result is cached only if no ACL entry was added or reloaded since the
                // snapshot; otherwise it is still returned but recomputed on the next call.
                if (aclCacheVersion == m_aclCacheVersion)
                {
                    m_userReadableAclIdsCache[m_activeUserId] = resultArray;
                }
                return resultArray;
            }
        }

        /// <summary>
        /// Canonicalizes a path so variants share one acrpath row: parts are split on ELODelimiter,
        /// trimmed, and empty parts dropped, and the result starts with the delimiter. With
        /// delimiter D, " aD Db " becomes "DaDb". Input with no parts gives an empty string.
        /// </summary>
        private static string NormalizeArcPathCacheKey(string arcPathString)
        {
            if (string.IsNullOrWhiteSpace(arcPathString))
                return string.Empty;

            var parts = arcPathString
                .Split(new[] { Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper.ELODelimiter }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .ToArray();

            return parts.Length == 0
                ? string.Empty
                : Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper.ELODelimiter + string.Join(Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper.ELODelimiter, parts);
        }

        /// <summary>
        /// Builds the delimited id chain from the topmost ancestor down to the relation's object.
        /// For example, parent 7 under 5 under 1 with object 12 gives D5D7D12. A relation missing
        /// its parent or object gives an empty string.
        /// </summary>
        private string BuildRelationArcPathIdList(relation rel)
        {
            objekte parent = rel.CompoundKey1.parentid;
            objekte objectEntity = rel.CompoundKey1.objectid;
            if (parent == null || objectEntity == null)
                return string.Empty;

            var ancestorIds = new List<int>();
            var visitedParentIds = new HashSet<int>();
            // The walk stops at object ids of 1 or less, at a null parent, or when an id repeats,
            // so a cyclic parent chain cannot loop forever.
            for (objekte current = parent; current != null && current.objid > 1 && visitedParentIds.Add(current.objid); current = current.objparent)
            {
                ancestorIds.Add(current.objid);
            }

            // Ancestors are collected bottom-up, so they are reversed before the object id is
            // appended.
            ancestorIds.Reverse();
            ancestorIds.Add(objectEntity.objid);

            return ancestorIds.Count == 0
                ? string.Empty
                : Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper.ELODelimiter + string.Join(Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper.ELODelimiter, ancestorIds);
        }

        /// <summary>
        /// Normalized ACL string to acl id. Ordinal comparison, so keys differing only in case are
        /// separate entries.
        /// </summary>
        private readonly Dictionary<string, int> m_aclIdCache = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<string, int> m_arcPathIdCache = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// ACL id to the sorted principal ids that may read it; GetReadableAclIdsForActiveUser
        /// scans this map.
        /// </summary>
        private readonly Dictionary<int, int[]> m_aclReadablePrincipalIdsCache = new Dictionary<int, int[]>();
        /// <summary>
        /// Active user id to that user's readable ACL ids. Cleared whenever an ACL entry is added
        /// or the caches are reloaded.
        /// </summary>
        private readonly Dictionary<int, int[]> m_userReadableAclIdsCache = new Dictionary<int, int[]>();
        /// <summary>
        /// Incremented under the lock on every change to the ACL caches, so a computation that
        /// began earlier can tell its result is outdated.
        /// </summary>
        private int m_aclCacheVersion = 0;
        /// <summary>
        /// Guards all four cache dictionaries and the version counter; StoreAclCacheEntryUnsafe
        /// relies on callers holding it.
        /// </summary>
        private readonly object m_aclArcPathCacheLock = new object();
        
        private XpoSessionHandle m_userDbConnection = null;
        private XpoSessionHandle m_arcDbConnection = null;
        private string m_arcName = null;
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration.IELOIXConfig m_ixConfig = null;
        private EloixClient.IndexServer.EditInfoZ m_editInfoZ = null;
        private List<XpoTypeMapping> m_typeMappings = new List<XpoTypeMapping>();
        private string m_cachePath = string.Empty;
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.Scripting.ELOScriptManager m_scriptManager = null;
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOServerInfo m_serverInfo = null;
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.ELODocMaskCache m_docMaskCache = null;
        private Dictionary<int, DocPathCacheEntry> m_docPathCache = new Dictionary<int, DocPathCacheEntry>();
        private Dictionary<string, ELODatabaseResourceEntry> m_systemData = null;
        private string m_defaultFolderMaskId = "(E10E1000-E100-E100-E100-E10E10E10E31)";
        private string m_defaultDocMaskId = "(E10E1000-E100-E100-E100-E10E10E10E30)";
        private string m_defaultDocPath = "1";
        private IList<Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType> m_sordTypes = null;
        private IList<Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType> m_internalSordTypes = null;
        /// <summary>
        /// Six sequence names held as data: the acl and path sequences used by the Ensure methods,
        /// elotimestamp, and three table sequences.
        /// </summary>
        private string[] m_additionalSequenceNames = new string[6] {
            "workflowactivedoc_wf_flowid",
            "workflowtempl_wf_flowid",
            "report_reportid",
            "elotimestamp",
            "acl_aclid",
            "acrpath_arcpathid"
        };
        private Dictionary<int, Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine> m_systemMaskLines = new Dictionary<int, Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine>();
        private bool m_autoMapDocPathsToShares = false;
        private bool m_emitEmptyValueObjKeysRows = false;
        private bool m_keyStrictMode = false;
        private SeedBehaviour m_seedBehaviour = SeedBehaviour.All;
        private List<string> m_languageNames = new List<string>();

        public ELOIXWrapperXpo()
        {
        }

        /// <summary>
        /// Delegates id allocation to the archive connection and throws InvalidOperationException
        /// when no archive connection exists, so callers never receive a silent default id.
        /// </summary>
        private int GetNextArchiveSequenceValue(string tableName, string columnName, string sequenceName = null, int fallbackValue = 0, bool ensureSequence = true)
        {
            if (m_arcDbConnection == null)
                throw new InvalidOperationException("Archive database connection is not available.");

            return m_arcDbConnection.GetNextSequenceValue(tableName, columnName, sequenceName, fallbackValue, ensureSequence);
        }

        /// <summary>
        /// Passes each table, column and fallback start value to XpoHelper.EnsureSequence on the
        /// archive connection string. Returns without effect when there is no open connection
        /// object.
        /// </summary>
        private void EnsureArchiveSequences()
        {
            if (m_arcDbConnection?.Connection == null)
                return;

            string connectionString = m_arcDbConnection.Connection.ConnectionString;
            // Every fallback is 1 except objekte_objid, which is 2.
            var sequenceSeeds = new[]
            {
                (SequenceName: "aspects_id", TableName: "aspects", ColumnName: "id", FallbackValue: 1L),
                (SequenceName: "docmasks_maskno", TableName: "docmasks", ColumnName: "maskno", FallbackValue: 1L),
                (SequenceName: "docmasklinetemplate_mlineno", TableName: "docmasklinetemplate", ColumnName: "mlineno", FallbackValue: 1L),
                (SequenceName: "elodmcrypt_cryptno", TableName: "elodmcrypt", ColumnName: "cryptno", FallbackValue: 1L),
                (SequenceName: "elodmdocs_docid", TableName: "elodmdocs", ColumnName: "docid", FallbackValue: 1L),
                (SequenceName: "elodmpath_pathid", TableName: "elodmpath", ColumnName: "pathid", FallbackValue: 1L),
                (SequenceName: "haftnotiz_noteid", TableName: "haftnotiz", ColumnName: "noteid", FallbackValue: 1L),
                (SequenceName: "objekte_objid", TableName: "objekte", ColumnName: "objid", FallbackValue: 2L),
                (SequenceName: "report_reportid", TableName: "report", ColumnName: "reportid", FallbackValue: 1L),
                (SequenceName: "wiedervorlage_wvident", TableName: "wiedervorlage", ColumnName: "wvident", FallbackValue: 1L),
                (SequenceName: "workflowactivedoc_wf_flowid", TableName: "workflowactivedoc", ColumnName: "wf_flowid", FallbackValue: 1L),
                (SequenceName: "workflowtempl_wf_flowid", TableName: "workflowtempl", ColumnName: "wf_flowid", FallbackValue: 1L)
            };

            foreach (var sequenceSeed in sequenceSeeds)
            {
                XpoHelper.EnsureSequence(
                    connectionString,
                    sequenceSeed.SequenceName,
                    sequenceSeed.TableName,
                    sequenceSeed.ColumnName,
                    sequenceSeed.FallbackValue);
            }

            // elotimestamp is passed with no table or column, so only its fallback value applies.
            XpoHelper.EnsureSequence(connectionString, "elotimestamp", null, null, 1L);
        }

        
        // mapping-objekt auf das ELOIXWrapperBase-obj-objekt 
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOUserInfo convertToUser(Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata ud)
        {
            // Copies userdata columns onto the shared user-info type; the numbered prop columns
            // map to named fields as listed.
            var eloUser = new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOUserInfo();
            eloUser.NTName = ud.prop1;
            eloUser.Email = ud.prop2;
            eloUser.Action = ud.prop4;
            eloUser.Properties[4] = ud.prop3;
            eloUser.E2 = ud.prop5;
            eloUser.E3 = ud.prop6;
            eloUser.E4 = ud.prop7;
            eloUser.E5 = ud.prop8;
            // Any utype other than ELOUser is treated as a group.
            eloUser.IsGroup = ud.utype != (short)UserType.ELOUser;
            eloUser.Guid = ud.userguid;
            eloUser.ID = ud.userid;
            eloUser.UserName = ud.username;
            eloUser.SuperiorId = ud.superiorid;
            eloUser.Flags = ud.flags;
            eloUser.Flags2 = ud.flags2;
            eloUser.Parent = ud.parent;
            eloUser.Annotation = ud.annotation;
            eloUser.Postbox = ud.postbox;

            // Group membership is resolved only for users other than id 9999; groups and id 9999
            // get empty lists.
            if (eloUser.ID != 9999 && !eloUser.IsGroup)
            {
                eloUser.GroupList = ResolveUserGroupIds(ud.userid);
                eloUser.GroupListString = eloUser.GroupList.Select(x => x.ToString()).ToArray();
            }
            else
            {
                eloUser.GroupList = Array.Empty<int>();
                eloUser.GroupListString = Array.Empty<string>();
            }

            // Users get flags with group flags merged in; groups keep their stored flags.
            if (!eloUser.IsGroup)
            {
                eloUser.Flags = ResolveEffectiveUserFlags(ud.userid, ud.flags);
                eloUser.Flags2 = ResolveEffectiveUserFlags2(ud.userid, ud.flags2);
            }

            return eloUser;
        }

        /// <summary>
        /// Returns the sorted parent ids from userrel for a user, plus 9999 for any positive id.
        /// Without a user session or with id 0 or below it returns only what was added before the
        /// query, and query errors leave just 9999.
        /// </summary>
        private int[] ResolveUserGroupIds(int userId)
        {
            var resultIds = new HashSet<int>();
            if (userId > 0)
            {
                resultIds.Add(9999);
            }

            if (m_userDbConnection?.Session == null || userId <= 0)
            {
                return resultIds.OrderBy(x => x).ToArray();
            }

            try
            {
                // Non-positive parent ids are dropped; the HashSet removes duplicates, including a
                // parent row that is itself 9999.
                var parentIds = new XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userrel>(
                        m_userDbConnection.Session,
                        DevExpress.Data.Filtering.CriteriaOperator.Parse("CompoundKey1.userid = ?", userId))
                    .Cast<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userrel>()
                    .Select(x => x.CompoundKey1.parentid)
                    .Where(x => x > 0)
                    .ToArray();

                foreach (int parentId in parentIds)
                {
                    resultIds.Add(parentId);
                }
            }
            catch
            {
            }

            return resultIds.OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// ORs the flags of every group the user belongs to into the user's own flags, except bit
        /// 0x08000000, which only the user's own value sets. For example, user 0x08000000 with
        /// group 0x08000011 gives 0x08000011. Lookup failures leave the user's own flags unchanged.
        /// </summary>
        private int ResolveEffectiveUserFlags(int userId, int userFlags)
        {
            int effectiveGroupFlags = 0;
            if (m_userDbConnection?.Session != null && userId > 0)
            {
                try
                {
                    // The user's own id is excluded so a self-referencing relation cannot feed the
                    // user's flags back in as group flags.
                    var groupIds = ResolveUserGroupIds(userId)
                        .Where(x => x > 0 && x != userId)
                        .Distinct()
                        .ToArray();

                    if (groupIds.Length > 0)
                    {
                        var groupRecords = new XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata>(
                                m_userDbConnection.Session,
                                DevExpress.Data.Filtering.CriteriaOperator.Parse("userid In (?)", groupIds))
                            .Cast<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata>()
                            .ToArray();

                        foreach (var groupRecord in groupRecords)
                        {
                            // Records of type ELOUser are skipped, so only group rows contribute.
                            if (groupRecord == null || groupRecord.utype == (short)UserType.ELOUser)
                            {
                                continue;
                            }

                            effectiveGroupFlags |= groupRecord.flags & ~0x08000000;
                        }
                    }
                }
                catch
                {
                }
            }

            return (userFlags & 0x08000000) |
                ((userFlags & ~0x08000000) | effectiveGroupFlags);
        }

        /// <summary>
        /// Same merge as ResolveEffectiveUserFlags for the second flag word, with bit 0x00000001
        /// taken only from the user. For example, user 0x0 with group 0x3 gives 0x2.
        /// </summary>
        private int ResolveEffectiveUserFlags2(int userId, int userFlags2)
        {
            int effectiveGroupFlags2 = 0;
            if (m_userDbConnection?.Session != null && userId > 0)
            {
                try
                {
                    var groupIds = ResolveUserGroupIds(userId)
                        .Where(x => x > 0 && x != userId)
                        .Distinct()
                        .ToArray();

                    if (groupIds.Length > 0)
                    {
                        var groupRecords = new XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata>(
                                m_userDbConnection.Session,
                                DevExpress.Data.Filtering.CriteriaOperator.Parse("userid In (?)", groupIds))
                            .Cast<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.userdata>()
                            .ToArray();

                        foreach (var groupRecord in groupRecords)
                        {
                            if (groupRecord == null || groupRecord.utype == (short)UserType.ELOUser)
                            {
                                continue;
                            }

                            effectiveGroupFlags2 |= groupRecord.flags2 & ~0x00000001;
                        }
                    }
                }
                catch
                {
                }
            }

            return (userFlags2 & 0x00000001) |
                ((userFlags2 & ~0x00000001) | effectiveGroupFlags2);
        }

        /// <summary>
        /// Fills a workflow node from any record by matching public property names. Unknown
        /// properties are ignored and a null record gives an empty node.
        /// </summary>
        private Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOWorkflowNode convertToWorkflowNode(object wfRecord)
        {
            var node = new ELOWorkflowNode();
            if (wfRecord != null)
            {
                var props = wfRecord.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var prop in props)
                {
                    object value = prop.GetValue(wfRecord);
                    switch (prop.Name)
                    {
                        case "wf_name":
                            node.Name = value as string;
                            break;
                        case "wf_comment":
                            node.Comment = value as string;
                            break;
                        case "wf_yescondition":
                            node.YesNoCondition = value as string;
                            break;
                        case "wf_department":
                            // Convert.ToInt32 turns a null value into 0 but throws on values it
                            // cannot convert.
                            node.UserId = Convert.ToInt32(value);
                            break;
                        case "pos_x":
                            node.PosX = Convert.ToInt32(value);
                            break;
                        case "pos_y":
                            node.PosY = Convert.ToInt32(value);
                            break;
                        case "wf_icon_guid":
                            node.IconId = value as string;
                            break;
                        case "wf_form_spec":
                            node.FormSpec = value as string;
                            break;
                        case "wf_properties":
                            node.Properties = value as string;
                            break;
                        case "wf_label":
                            node.Label = value as string;
                            break;
                        case "wf_sub_wf":
                            node.SubFlowId = Convert.ToInt32(value);
                            break;
                        case "wf_retval":
                            node.RetVal = Convert.ToInt32(value);
                            break;
                        case "wf_tag":
                            node.Tag = Convert.ToInt32(value);
                            break;
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Resets the language list so a position equals a translation column index: seven named
        /// languages at 0 to 6, then lang8 to lang30. This gives exactly
        /// TranslationLanguageColumnCount entries.
        /// </summary>
        protected void InitLanguages()
        {
            if (m_languageNames != null)
                m_languageNames.Clear();
            else
                m_languageNames = new List<string>();

            m_languageNames.Add("de");
            m_languageNames.Add("en");
            m_languageNames.Add("fr");
            m_languageNames.Add("hu");
            m_languageNames.Add("cz");
            m_languageNames.Add("pl");
            m_languageNames.Add("it");

            // Numbering starts at Count + 1, so position 7 gets "lang8", matching what
            // GetTranslationLanguagePropertyName returns for index 7.
            for (int extraIndex = m_languageNames.Count + 1; extraIndex <= TranslationLanguageColumnCount; extraIndex++)
            {
                m_languageNames.Add("lang" + extraIndex.ToString());
            }
        }

        /// <summary>
        /// Zero-based index to the translations property name, for example 0 to "lang1" and 29 to
        /// "lang30". Throws outside 0 to 29.
        /// </summary>
        private static string GetTranslationLanguagePropertyName(int languageIndex)
        {
            if (languageIndex < 0 || languageIndex >= TranslationLanguageColumnCount)
                throw new ArgumentOutOfRangeException(nameof(languageIndex));

            return "lang" + (languageIndex + 1).ToString();
        }

        /// <summary>
        /// Exposes the general lock object; it is separate from m_aclArcPathCacheLock.
        /// </summary>
        public object LockObject
        {
            get { return m_lockObject; }
        }

        // ISO-Culturecodes auf eingebaute Uebersetzungspflege normalisieren.
        private string NormalizeTranslationLanguage(string lang)
        {
            // Returns null for blank input, otherwise the lowercased, trimmed code. A lang form
            // inside 1 to 30 is canonicalized, for example "LANG05" to "lang5", while "lang31"
            // stays as written.
            if (string.IsNullOrWhiteSpace(lang))
                return null;

            lang = lang.Trim().ToLowerInvariant();

            int explicitIndex;
            if (lang.StartsWith("lang", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(lang.Substring(4), out explicitIndex) &&
                explicitIndex >= 1 && explicitIndex <= TranslationLanguageColumnCount)
            {
                return "lang" + explicitIndex.ToString();
            }

            return lang;
        }

        /// <summary>
        /// Prefers the configured name at that position and falls back to the langN column name
        /// when the list is shorter or the entry is blank.
        /// </summary>
        private string ResolveTranslationLanguageName(int languageIndex)
        {
            if (languageIndex < 0 || languageIndex >= TranslationLanguageColumnCount)
                throw new ArgumentOutOfRangeException(nameof(languageIndex));

            if (languageIndex < m_languageNames.Count && !string.IsNullOrWhiteSpace(m_languageNames[languageIndex]))
                return m_languageNames[languageIndex];

            return GetTranslationLanguagePropertyName(languageIndex);
        }

        // Aufbereitete Sprache aus Aufrufer bzw. Standardkultur auf vorhandene translations.langNN mappen
        private int ResolveTranslationLanguageIndex(string lang)
        {
            // Order of resolution: the caller's language, else the current UI culture; then a name
            // match in m_languageNames, then an explicit langN form, and finally the index of
            // "en".
            string normalizedLanguage = NormalizeTranslationLanguage(lang);
            if (string.IsNullOrEmpty(normalizedLanguage))
            {
                normalizedLanguage = NormalizeTranslationLanguage(
                    System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            }

            // After InitLanguages this finds the named languages at 0 to 6 and lang8 to lang30 by
            // name, for example "fr" gives 2.
            int idx = m_languageNames.FindIndex(x => string.Equals(x, normalizedLanguage, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0)
                return idx;

            int explicitIndex;
            // Covers langN names not in the list, for example "lang1" gives 0.
            if (normalizedLanguage.StartsWith("lang", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(normalizedLanguage.Substring(4), out explicitIndex) &&
                explicitIndex >= 1 && explicitIndex <= TranslationLanguageColumnCount)
            {
                return explicitIndex - 1;
            }

            // Unknown languages fall back to English, index 1 after InitLanguages, or -1 if the
            // list has no "en".
            return m_languageNames.FindIndex(x => string.Equals(x, "en", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads one translation column by reflection. Returns null when the property does not
        /// exist or holds a non-string.
        /// </summary>
        private static string GetTranslationPropertyValue(translations translation, string propertyName)
        {
            var property = typeof(translations).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
                return null;

            return property.GetValue(translation, null) as string;
        }

        /// <summary>
        /// General lock exposed through LockObject.
        /// </summary>
        private object m_lockObject = new object();
        private int[] m_cachedActiveUserGroupIds = null;
        /// <summary>
        /// Owner fields hold the user id the cached value belongs to; int.MinValue means nothing is
        /// cached yet.
        /// </summary>
        private int m_cachedActiveUserGroupIdOwner = int.MinValue;
        private int m_cachedActiveUserAdminOwner = int.MinValue;
        private bool m_cachedActiveUserIsAdmin = false;

    }
}
