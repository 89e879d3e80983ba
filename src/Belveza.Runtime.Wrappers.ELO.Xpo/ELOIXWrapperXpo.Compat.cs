/*
 * Extends the wrapper with adapters to the index-server client types. It loads internal sord-type
 * definitions from a JSON file or an embedded resource and converts them. It builds Sord, AclItem,
 * ArcPath, DocMask and MaskName arrays from the wrapper's own repository nodes and masks, and it
 * reads a docmasks row with plain SQL when the XPO lookup cannot be used. Exceptions are
 * classified by walking their inner-exception chains for message fragments. Most reads go through
 * the archive XPO session in m_arcDbConnection, while TryActivateUser reads the user session and
 * sets m_activeUserId and m_activeUserName for the instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Copies every property into a new ELOSordType. Extensions goes through ToArray, so the
        /// clone gets its own array and changing it leaves the source untouched. A null Extensions
        /// becomes an empty array rather than staying null.
        /// </summary>
        private static Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType CloneSordType(Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType source)
        {
            return new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType
            {
                ID = source.ID,
                GUID = source.GUID,
                Name = source.Name,
                DisplayName = source.DisplayName,
                NameTranslationKey = source.NameTranslationKey,
                PackageName = source.PackageName,
                Extensions = source.Extensions?.ToArray() ?? new string[0],
                Type = source.Type
            };
        }

        /// <summary>
        /// Prefers Resources/systemData/internalSordTypes.json under the application base
        /// directory. If that file is absent, it returns the plain base-directory path without
        /// checking that it exists, so callers must test the returned path themselves.
        /// </summary>
        private static string ResolveInternalSordTypesJsonPath()
        {
            string baseDirectory = AppContext.BaseDirectory;
            string resourcesPath = Path.Combine(baseDirectory, "Resources", "systemData", "internalSordTypes.json");
            if (File.Exists(resourcesPath))
                return resourcesPath;

            return Path.Combine(baseDirectory, "internalSordTypes.json");
        }

        /// <summary>
        /// Reads the JSON from disk when the resolved path exists. Otherwise it falls back to the
        /// first embedded resource whose name ends with the resource suffix, ignoring case, so any
        /// namespace prefix matches. Returns null when neither source is found.
        /// </summary>
        private static string ReadInternalSordTypesJson()
        {
            string path = ResolveInternalSordTypesJsonPath();
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                return File.ReadAllText(path, Encoding.UTF8);

            // Manifest resource names carry the assembly's namespace prefix, which is why the
            // match uses EndsWith instead of an exact name.
            string resourceName = typeof(ELOIXWrapperXpo).Assembly
                .GetManifestResourceNames()
                .FirstOrDefault(name => name.EndsWith("Resources.systemData.internalSordTypes.json", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(resourceName))
                return null;

            using Stream stream = typeof(ELOIXWrapperXpo).Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                return null;

            using StreamReader reader = new StreamReader(stream, Encoding.UTF8, true);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Uses the UI culture first, then the current culture, and falls back to "en" only when
        /// both are blank. For example, de-DE gives "de". The invariant culture reports "iv", which
        /// is not blank, so it passes through unchanged.
        /// </summary>
        private static string ResolveInternalSordTypeLanguage()
        {
            string language = CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;
            if (string.IsNullOrWhiteSpace(language))
                language = CultureInfo.CurrentCulture?.TwoLetterISOLanguageName;
            return string.IsNullOrWhiteSpace(language) ? "en" : language.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Returns null for a null entry or an id of zero or below, so callers can filter out
        /// unusable entries. DisplayName uses the localized caption and falls back to the raw name
        /// when the caption is blank. sf_type is cast straight to SordTypeEnum, so any number in
        /// the JSON passes through.
        /// </summary>
        private static Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType ConvertInternalSordType(
            InternalSordTypeJsonEntry entry,
            string language)
        {
            if (entry == null || entry.id <= 0)
                return null;

            string caption = entry.ResolveCaption(language);
            return new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOSordType
            {
                ID = entry.id,
                Name = entry.name ?? string.Empty,
                DisplayName = string.IsNullOrWhiteSpace(caption) ? entry.name ?? string.Empty : caption,
                Extensions = entry.extensions ?? new string[0],
                PackageName = entry.packagename ?? string.Empty,
                GUID = entry.guid ?? string.Empty,
                Type = (EloixClient.IndexServer.SordTypeEnum)entry.sf_type,
                NameTranslationKey = entry.nameTranslationKey ?? string.Empty
            };
        }

        /// <summary>
        /// Only the map name and the source id reach ReadMap. keyNames and doLock are accepted for
        /// signature compatibility and have no effect here. mapName must be non-null because its
        /// MapName is read directly.
        /// </summary>
        public Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOMapData GetMapData(string mapSrcId, Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOMapName mapName, string[] keyNames = null, bool doLock = false)
        {
            return ReadMap(mapName.MapName, mapSrcId);
        }

        /// <summary>
        /// Works in two queries. First it runs the find options as an XPCollection of objekte and
        /// collects their objids. Then it loads the objkeys rows whose okeyname equals the field
        /// and whose parent is one of those ids. Rows with empty data are dropped, and the rest are
        /// grouped by ReadValue and counted. Ties are ordered by term using ordinal comparison. For
        /// example, values A, B, A, C with maxTerms 2 give A:2, then B:1.
        /// </summary>
        public Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOContextTerm[] GetContextTerms(Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOFindOptions fo, string field, int maxTerms = 100)
        {
            // The values of the field among the entries the search finds, the most frequent first
            XPCollection<objekte> hits = new ELOFindSQLBuilder(this).BuildXPCollection(fo, m_arcDbConnection.Session);
            // Enumerating hits loads every matching object into memory just to build the id list
            // for the InOperator.
            CriteriaOperator crit = CriteriaOperator.And(CriteriaOperator.Parse("okeyname = ?", field), new InOperator("CompoundKey1.parentid", hits.Select(o => o.objid).ToList()));
            // Grouping, counting, sorting and Take run in memory over the loaded key rows, not in
            // the database.
            return new XPCollection<objkeys>(m_arcDbConnection.Session, crit)
                .Where(k => !string.IsNullOrEmpty(k.okeydata))
                .GroupBy(k => k.ReadValue())
                .Select(g => new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOContextTerm { Term = g.Key, Count = g.Count() })
                .OrderByDescending(t => t.Count).ThenBy(t => t.Term, StringComparer.Ordinal)
                .Take(maxTerms)
                .ToArray();
        }

        /// <summary>
        /// Marks notes as deleted instead of removing their rows. Each note gets the current date
        /// in deletedate and a notestatus of 1, and is saved on its own. Unknown ids and notes
        /// already flagged as deleted are skipped, so repeated or duplicate ids do no harm. A null
        /// array throws when enumerated.
        /// </summary>
        public override void DeleteNotes(string[] noteIds)
        {
            foreach (var noteId in noteIds)
            {
                var note = getNoteById(noteId);
                if (note != null)
                {
                    if (!note.IsDeleted)
                    {
                        note.deletedate = getCurrentEloDate();
                        note.notestatus = 1;
                        note.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty value. expected must be non-null, because IndexOf
        /// throws on a null search string. An empty expected string matches any non-empty value.
        /// </summary>
        private static bool ContainsIgnoreCase(string value, string expected)
        {
            return !string.IsNullOrEmpty(value)
                && value.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Follows only the InnerException chain, so for an AggregateException only its first inner
        /// exception is examined. An exception matches only when it is an InvalidOperationException
        /// whose message contains the phrase, ignoring case.
        /// </summary>
        internal static bool ShouldIgnoreSequenceInitializationException(Exception ex)
        {
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                if (current is InvalidOperationException invalidOperationException
                    && ContainsIgnoreCase(invalidOperationException.Message, "CommandText property has not been initialized"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the sequence check, this one matches any exception type. It returns true when the
        /// message contains one of several German or English fragments, so localized database
        /// messages are caught as well. The fragments cover foreign-key violations and objects that
        /// already exist.
        /// </summary>
        internal static bool ShouldIgnoreArchiveBootstrapException(Exception ex)
        {
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                string message = current.Message ?? string.Empty;
                if (ContainsIgnoreCase(message, "FK_docmasks_packagename")
                    || ContainsIgnoreCase(message, "verletzt Fremdschl")
                    || ContainsIgnoreCase(message, "ixobjdata")
                    || ContainsIgnoreCase(message, "existiert bereits")
                    || ContainsIgnoreCase(message, "already exists"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches only the two foreign-key fragments, which are a subset of the bootstrap list.
        /// Any exception that triggers the mask fallback would therefore also be ignored during
        /// archive bootstrap.
        /// </summary>
        internal static bool ShouldFallbackMaskLookup(Exception ex)
        {
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                string message = current.Message ?? string.Empty;
                if (ContainsIgnoreCase(message, "FK_docmasks_packagename")
                    || ContainsIgnoreCase(message, "verletzt Fremdschl"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The key is trimmed before lookup. Returns false for a blank key, a null node, or any
        /// exception from ReadNode. node stays null on failure because the assignment never
        /// completes when ReadNode throws.
        /// </summary>
        public bool TryReadNode(string key, out Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode node)
        {
            node = null;
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            try
            {
                node = ReadNode(key.Trim(), ReadNodeFlags.None);
                return node != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no user session. The preferred name is trimmed and matched
        /// against either username or prop1. If nothing matches, the lowest userid of type ELOUser
        /// is chosen, then the lowest userid of any type. An unknown preferred name therefore falls
        /// back silently instead of failing.
        /// </summary>
        public bool TryActivateUser(string preferredUserName = null)
        {
            if (m_userDbConnection?.Session == null)
            {
                return false;
            }

            userdata selectedUser = null;
            if (!string.IsNullOrWhiteSpace(preferredUserName))
            {
                string trimmedUserName = preferredUserName.Trim();
                var criteria = CriteriaOperator.Parse(
                    "username = ? or prop1 = ?",
                    trimmedUserName,
                    trimmedUserName);
                selectedUser = m_userDbConnection.Session.FindObject<userdata>(criteria);
            }

            if (selectedUser == null)
            {
                // The whole userdata table is loaded, and the ordering by userid happens in
                // memory.
                var users = new XPCollection<userdata>(m_userDbConnection.Session);
                selectedUser = users
                    .Cast<userdata>()
                    .OrderBy(x => x.userid)
                    .FirstOrDefault(x => x.utype == (short)UserType.ELOUser);

                selectedUser ??= users.Cast<userdata>().OrderBy(x => x.userid).FirstOrDefault();
            }

            if (selectedUser == null)
            {
                return false;
            }

            m_activeUserId = selectedUser.userid;
            // The stored name is the selected row's username. The preferred name is used only when
            // that column is null, so a match on prop1 still records the real username.
            m_activeUserName = selectedUser.username ?? preferredUserName ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Reads one docmasks row with ADO.NET instead of XPO. It needs an ELOIXConfigXpo with an
        /// archive connection string and returns false otherwise. The mask object is created in the
        /// given session from the row, but nothing here saves it. Errors from opening the
        /// connection or running the query are not caught.
        /// </summary>
        internal bool TryGetMaskByIdFallback(IdNameGuid guidOrId, Session session, out docmasks mask)
        {
            mask = null;
            var ixConfig = m_ixConfig as ELOIXConfigXpo;
            if (ixConfig == null || string.IsNullOrWhiteSpace(ixConfig.ConnectionStringArchive))
            {
                return false;
            }

            string providerName = XpoHelper.GetProviderName(ixConfig.ConnectionStringArchive);
            // Row limiting depends on the dialect. SQL Server yields "select top 1 ... where
            // maskguid = @value", while other providers get the same query with " limit 1"
            // appended.
            string selectPrefix = XpoHelper.IsSqlServerProvider(providerName) ? "select top 1 " : "select ";
            string sql = selectPrefix + "maskno, maskname, maskguid, maskdpath, dataorg, sordtype, maskflags, maskflowid, maskflowid2, maskdacl, maskacl, maskindex, maskbarcode, masktext, masktstamp, masktstampsync, masknametrkey, masktexttrkey from docmasks where ";
            string parameterName = string.Empty;
            object parameterValue;
            // Lookup precedence is GUID, then numeric ID, then name. An IdNameGuid that has none
            // of them yields false before any connection is opened.
            if (guidOrId.HasGUID)
            {
                sql += "maskguid = @value";
                parameterName = "@value";
                parameterValue = guidOrId.GUID;
            }
            else if (guidOrId.HasID)
            {
                sql += "maskno = @value";
                parameterName = "@value";
                parameterValue = guidOrId.ID;
            }
            else if (guidOrId.HasName)
            {
                sql += "maskname = @value";
                parameterName = "@value";
                parameterValue = guidOrId.Name;
            }
            else
            {
                return false;
            }

            if (!XpoHelper.IsSqlServerProvider(providerName))
            {
                sql += " limit 1";
            }

            // Uses a separate connection from the XPO session. The connection, command and reader
            // are disposed when the method returns, and only the first row is read.
            using var connection = XpoHelper.OpenProviderConnection(ixConfig.ConnectionStringArchive);
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            AddCommandParameter(command, parameterName, parameterValue);
            using var reader = command.ExecuteReader();

            if (!reader.Read())
            {
                return false;
            }

            // Reader indexes follow the order of the select list above, so the two must change
            // together. maskno is read without a null check, while every other column maps NULL to
            // 0 or an empty string.
            mask = new docmasks(session)
            {
                maskno = reader.GetInt32(0),
                maskname = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                maskguid = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                maskdpath = reader.IsDBNull(3) ? 0 : reader.GetInt32(3),
                dataorg = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                sordtype = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                maskflags = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                maskflowid = reader.IsDBNull(7) ? 0 : reader.GetInt32(7),
                maskflowid2 = reader.IsDBNull(8) ? 0 : reader.GetInt32(8),
                maskdacl = reader.IsDBNull(9) ? string.Empty : reader.GetString(9),
                maskacl = reader.IsDBNull(10) ? string.Empty : reader.GetString(10),
                maskindex = reader.IsDBNull(11) ? string.Empty : reader.GetString(11),
                maskbarcode = reader.IsDBNull(12) ? string.Empty : reader.GetString(12),
                masktext = reader.IsDBNull(13) ? string.Empty : reader.GetString(13),
                masktstamp = reader.IsDBNull(14) ? string.Empty : reader.GetString(14),
                masktstampsync = reader.IsDBNull(15) ? string.Empty : reader.GetString(15),
                masknametrkey = reader.IsDBNull(16) ? string.Empty : reader.GetString(16),
                masktexttrkey = reader.IsDBNull(17) ? string.Empty : reader.GetString(17)
            };

            return true;
        }

        /// <summary>
        /// A null value is sent as DBNull.Value, which ADO.NET providers use to represent SQL NULL.
        /// </summary>
        private static void AddCommandParameter(DbCommand command, string parameterName, object parameterValue)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = parameterValue ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Lists the direct children of a parent, both documents and folders, because EndLevel is
        /// 1. An optional short-name filter narrows the list. A blank parentId or a non-positive
        /// max returns an empty array without searching.
        /// </summary>
        public EloixClient.IndexServer.Sord[] FindSordsByParent(string parentId, string requestedName, int max, bool includeDocVersion, bool includeDetails)
        {
            if (string.IsNullOrWhiteSpace(parentId) || max <= 0)
            {
                return Array.Empty<EloixClient.IndexServer.Sord>();
            }

            var options = new ELOFindOptions
            {
                ParentID = parentId.Trim(),
                EndLevel = 1,
                IncludeDocuments = true,
                IncludeFolders = true,
                MaxItems = max
            };

            if (!string.IsNullOrWhiteSpace(requestedName))
            {
                options.ShortName = requestedName.Trim();
            }

            using ELOFindResult result = FindFirstSords(options);

            // ToArray must run inside the using scope because the find result is disposed when the
            // method returns. Take(max) caps the output even if the search returns more than
            // MaxItems.
            return result.Nodes
                .Take(max)
                .Select(node => BuildCompatSord(node, includeDocVersion, includeDetails))
                .ToArray();
        }

        /// <summary>
        /// resolved is never null, even when the method returns false. The work version is
        /// preferred, then the first version. The file must pass both GetDocumentPath's MustExist
        /// check and File.Exists. When the version has no extension, the file path's extension is
        /// used, including its leading dot.
        /// </summary>
        public bool TryResolveDocumentFile(string key, out ELOResolvedDocumentFileInfo resolved)
        {
            resolved = new ELOResolvedDocumentFileInfo();
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            bool actualVersion = false;
            // actualVersion is passed by reference as the call requires, but its value is not used
            // afterwards.
            Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocVersion[] versions = GetDocumentVersions(key.Trim(), "-1", ref actualVersion);
            Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocVersion version = versions.FirstOrDefault(x => x.IsWorkVersion) ?? versions.FirstOrDefault();
            if (version == null)
            {
                return false;
            }

            string filePath = GetDocumentPath(key.Trim(), GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.MustExist);
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            resolved = new ELOResolvedDocumentFileInfo
            {
                DocId = version.DocumentID,
                DocGuid = version.GUID ?? string.Empty,
                FilePath = filePath,
                Extension = string.IsNullOrWhiteSpace(version.Extension) ? Path.GetExtension(filePath) : version.Extension
            };
            return true;
        }

        /// <summary>
        /// Returns an empty array, not null, when the key is blank, cannot be read, or throws
        /// during lookup.
        /// </summary>
        public EloixClient.IndexServer.ArcPath[] GetReferencePaths(string key)
        {
            if (!TryReadNode(key, out Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode node) || node == null)
            {
                return Array.Empty<EloixClient.IndexServer.ArcPath>();
            }

            return BuildReferencePaths(node);
        }

        /// <summary>
        /// Any exception from the MaskCache indexer, including for an unknown key, is treated as a
        /// missing mask and returns null.
        /// </summary>
        public EloixClient.IndexServer.DocMask TryGetDocMaskCompat(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMask mask;
            try
            {
                mask = MaskCache[key.Trim()];
            }
            catch
            {
                mask = null;
            }

            return mask == null ? null : ConvertToDocMask(mask);
        }

        /// <summary>
        /// Merges masks from two sources into a dictionary keyed by mask id: the keywording form
        /// names, then a fixed list of cache keys. The result is sorted by ascending id, and an
        /// empty merge yields an empty array.
        /// </summary>
        public EloixClient.IndexServer.MaskName[] GetMaskNamesCompat()
        {
            var mergedMasks = new Dictionary<int, EloixClient.IndexServer.MaskName>();

            foreach (var form in GetKeywordingFormNames2())
            {
                AddMergedMask(
                    form.ID,
                    form.Name,
                    form.GUID,
                    form.DocumentMask,
                    form.FolderMask,
                    form.SearchMask,
                    (int)form.DataOrg,
                    form.PackageName,
                    form.BarcodeMask,
                    form.Region,
                    ref mergedMasks);
            }

            // Each fixed key is looked up in the mask cache. Keys that are missing or that throw
            // are skipped without error.
            foreach (var key in new[] { "0", "1", "2", "3", "4", "5", "(E10E1000-E100-E100-E100-E10E10E10E30)", "(E10E1000-E100-E100-E100-E10E10E10E31)", "(E10E1000-E100-E100-E100-E10E10E10E32)", "(E10E1000-E100-E100-E100-E10E10E10E33)", "(E10E1000-E100-E100-E100-E10E10E10E34)", "(E10E1000-E100-E100-E100-E10E10E10E35)" })
            {
                Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMask mask;
                try
                {
                    mask = MaskCache[key];
                }
                catch
                {
                    mask = null;
                }

                if (mask == null)
                {
                    continue;
                }

                // The document, folder and search booleans come from flag bit tests. The barcode
                // flag is true when the mask has a non-blank barcode, and region is always false
                // for this source.
                var flags = mask.Flags;
                AddMergedMask(
                    mask.Number,
                    mask.Name,
                    mask.GUID,
                    (flags & DocMaskFlags.DOCSORD) == DocMaskFlags.DOCSORD,
                    (flags & DocMaskFlags.FOLDSORD) == DocMaskFlags.FOLDSORD,
                    (flags & DocMaskFlags.SEARCHSORD) == DocMaskFlags.SEARCHSORD,
                    (int)mask.DataOrg,
                    mask.PackageName,
                    !string.IsNullOrWhiteSpace(mask.Barcode),
                    false,
                    ref mergedMasks);
            }

            if (mergedMasks.Count == 0)
            {
                return Array.Empty<EloixClient.IndexServer.MaskName>();
            }

            // When no merged mask is marked as a search mask, every mask is marked as one, so the
            // list is never without search masks.
            if (!mergedMasks.Values.Any(mask => mask.searchMask))
            {
                foreach (var mask in mergedMasks.Values)
                {
                    mask.searchMask = true;
                }
            }

            return mergedMasks.Values.OrderBy(x => x.id).ToArray();
        }

        /// <summary>
        /// Builds a client Sord from a repository node. access is fixed at 63. Memo, reference
        /// paths, ACL items, details and object keys are filled only when includeDetails is set.
        /// Without details, refPaths is empty, so parentIds comes from the GUID of the node's
        /// ParentID.
        /// </summary>
        private EloixClient.IndexServer.Sord BuildCompatSord(Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode node, bool includeDocVersion, bool includeDetails)
        {
            var compatSord = new EloixClient.IndexServer.Sord
            {
                id = node.ID,
                guid = node.GUID,
                name = node.ShortName,
                desc = includeDetails ? node.Memo : string.Empty,
                acl = node.ACL ?? string.Empty,
                access = 63,
                parentId = node.ParentID,
                type = node.Type,
                mask = node.MaskID,
                maskName = node.MaskName,
                ownerId = node.OwnerId,
                lockId = node.LockID,
                childCount = node.ChildCount,
                refPaths = includeDetails ? BuildReferencePaths(node) : Array.Empty<EloixClient.IndexServer.ArcPath>(),
                aclItems = includeDetails ? BuildCompatAclItems(node) : Array.Empty<EloixClient.IndexServer.AclItem>()
            };

            // Each reference path runs from the root down to the direct parent, so its last
            // element is a parent. For example, paths ending in folders with GUIDs g5 and g7 give
            // parentIds [g5, g7], and GUIDs that differ only in case collapse to one entry.
            compatSord.parentIds = compatSord.refPaths
                .Where(path => path?.path != null && path.path.Length > 0)
                .Select(path => path.path[path.path.Length - 1].guid)
                .Where(guid => !string.IsNullOrWhiteSpace(guid))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // The fallback applies only when ParentID is positive. A node with no paths and no
            // parent keeps an empty parentIds array.
            if (compatSord.parentIds.Length == 0 && node.ParentID > 0)
            {
                compatSord.parentIds = new[] { GetSordGuid(node.ParentID) };
            }

            if (includeDetails)
            {
                compatSord.details = new EloixClient.IndexServer.SordDetails
                {
                    encryptionSet = 0
                };
            }

            // Object keys are copied only with details. A null Data becomes an empty array.
            compatSord.objKeys = includeDetails && node.Keys.Count > 0
                ? node.Keys.Cast<Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOObjectKey>().Select(key => new EloixClient.IndexServer.ObjKey
                {
                    id = key.Index,
                    name = key.Name ?? string.Empty,
                    data = key.Data ?? Array.Empty<string>()
                }).ToArray()
                : Array.Empty<EloixClient.IndexServer.ObjKey>();

            // The version is looked up by GUID first, then by the numeric id as a string. Folders
            // and nodes without versions leave doc and docVersion unset.
            if (includeDocVersion && node.IsDocument)
            {
                var version = GetDocumentVersions(node.GUID).FirstOrDefault()
                    ?? GetDocumentVersions(node.ID.ToString()).FirstOrDefault();
                if (version != null)
                {
                    compatSord.doc = version.DocumentID;
                    compatSord.docVersion = ConvertToDocVersion(version);
                }
            }

            return compatSord;
        }

        /// <summary>
        /// Returns the node's own ACL items when present. Otherwise it builds a list from the
        /// owner, the active user and the active user's groups. Each item is marked inherited with
        /// flags 63, and type 1 becomes "user" while 0 becomes "group". User and group ids share
        /// one seen-set, so a group whose id equals the owner's is skipped.
        /// </summary>
        private EloixClient.IndexServer.AclItem[] BuildCompatAclItems(Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode node)
        {
            if (node.ACLItems != null && node.ACLItems.Count > 0)
            {
                return node.ACLItems.ToNativeArray();
            }

            var aclItems = new List<EloixClient.IndexServer.AclItem>();
            var seenIds = new HashSet<int>();

            // Skips ids of zero or below and any id already added. When the owner is also the
            // active user, only one entry appears, and a blank name is resolved from the id.
            void addAce(int memberId, int type, string name, int flags)
            {
                if (memberId <= 0 || !seenIds.Add(memberId))
                {
                    return;
                }

                aclItems.Add(new EloixClient.IndexServer.AclItem
                {
                    memberId = memberId,
                    type = type,
                    memberType = type == 0 ? "group" : "user",
                    member = string.IsNullOrWhiteSpace(name) ? ResolveMemberName(memberId) : name,
                    flags = flags,
                    status = "inherited"
                });
            }

            int flags = 63;
            addAce(node.OwnerId, 1, ResolveUserName(node.OwnerId), flags);
            addAce(ActiveUserId, 1, ResolveUserName(ActiveUserId), flags);
            foreach (int groupId in GetActiveUserGroupIds())
            {
                addAce(groupId, 0, ResolveGroupName(groupId), flags);
            }

            // When every candidate was skipped, for example an owner and active user of 0 with no
            // groups, a single group entry 9999 named Everyone is added so the list is never
            // empty.
            if (aclItems.Count == 0)
            {
                addAce(9999, 0, "Everyone", flags);
            }

            return aclItems.ToArray();
        }

        /// <summary>
        /// Builds one path per distinct parent. The node's ParentID comes first, then active
        /// relation rows (relstatus 0), with the main relation before others and the rest by
        /// ordinal. When there are no candidates, parent 1 is used. Distinct keeps the first
        /// occurrence, so the ParentID path stays first.
        /// </summary>
        private ArcPath[] BuildReferencePaths(Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode node)
        {
            var results = new List<ArcPath>();
            var parentCandidates = new List<int>();

            if (node.ParentID > 0)
            {
                parentCandidates.Add(node.ParentID);
            }

            var criteria = CriteriaOperator.Parse("CompoundKey1.objectid = ? And relstatus = 0", node.ID);
            var relations = new XPCollection<relation>(m_arcDbConnection.Session, criteria);
            // Sorting descending on the relmain != 0 comparison puts true before false, so the
            // main relation comes first.
            parentCandidates.AddRange(relations
                .Where(row => row.CompoundKey1.parentid.objid > 0)
                .OrderByDescending(row => row.relmain != 0)
                .ThenBy(row => row.ordinal)
                .Select(row => row.CompoundKey1.parentid.objid));

            if (parentCandidates.Count == 0)
            {
                parentCandidates.Add(1);
            }

            foreach (int parentId in parentCandidates.Distinct())
            {
                var chain = new List<IdName>();
                var reversedChain = new Stack<IdName>();
                int currentParentId = parentId;
                var visited = new HashSet<int>();

                // The walk stops at id 1 or below, on a repeated id that would form a cycle, or
                // when a lookup throws or returns null. Object 1 itself never appears in a chain.
                while (currentParentId > 1 && visited.Add(currentParentId))
                {
                    objekte current;
                    try
                    {
                        current = getObjById(currentParentId.ToString());
                    }
                    catch
                    {
                        break;
                    }

                    if (current == null)
                    {
                        break;
                    }

                    reversedChain.Push(new IdName
                    {
                        id = current.objid,
                        name = string.IsNullOrEmpty(current.objshort) ? current.objid.ToString() : current.objshort,
                        guid = current.objguid
                    });
                    // A missing parent reference gives 0, which ends the loop on the next check.
                    currentParentId = current.objparent?.objid ?? 0;
                }

                while (reversedChain.Count > 0)
                {
                    chain.Add(reversedChain.Pop());
                }

                // The stack reverses the upward walk into root-first order. For parent 12
                // "Invoices" under 8 "Finance" under 1, the chain is [Finance, Invoices] and
                // pathAsString is "¶Finance¶Invoices". For parent 1 the chain is empty and
                // pathAsString is "¶".
                results.Add(new ArcPath
                {
                    path = chain.ToArray(),
                    pathAsString = "¶" + string.Join("¶", chain.Select(x => x.name ?? x.id.ToString()))
                });
            }

            return results.ToArray();
        }

    }
}
