/*
 * Resolves stored document files on disk and records new documents, versions, attachments and
 * signatures by working directly on archive tables through XPO sessions: m_arcDbConnection.Session
 * holds the archive tables and m_userDbConnection the user table. Writes go through WriteDocument,
 * which yields an elodmdocs record (docid, md5, docguid); that id is then set on the object row
 * and on a new dochistory row stamped with m_activeUserId. Path lookups go the other way, from an
 * object or document id through elodmdocs and elodmpath to a file name. The same file also links
 * objects through ELO_XLINK key rows, reads workflow heads, users, keywording masks, MD5 matches
 * and public downloads, and edits object rows for parent, short name, flags and the archive root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using EloixClient.IndexServer;
using Newtonsoft.Json.Linq;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using static Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapperBase;
using EloUsers = Belveza.Runtime.Wrappers.ELO.Xpo.eloam;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        #region override methods ELOIXWrapperBase
        /// <summary>
        /// Find the most preferred document located on disc
        /// </summary>
        /// <param name="guidObject"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public string GetDocumentPath(string guidObject, GetDocumentPathFlags flags = GetDocumentPathFlags.ObjectId, string fixedExt = null)
        {
            // The id kind comes from the flags. ObjectId is tested first, so if both ObjectId and
            // DocumentId are set, guidObject is taken as an object id and its current document
            // (objdoc) is used.
            int docId;
            if (flags.HasFlag(GetDocumentPathFlags.ObjectId))
            {
                var
                    obj = getObjById(guidObject) ?? throw new ArgumentException("Invalid object with id " + guidObject);
                docId = obj.objdoc;
            }
            else if (flags.HasFlag(GetDocumentPathFlags.DocumentId))
            {
                if (!int.TryParse(guidObject, out docId))
                {
                    throw new ArgumentException("Cannot parse guidObject to a numerical document id --> " + guidObject);
                }
            }
            else
            {
                throw new ArgumentException("Flags does not have indicator what id has been specified");
            }

            // Every later step needs this elodmdocs row, so a missing row stops the lookup with an
            // exception instead of returning null.
            var dmDocObject = m_arcDbConnection.Session.GetObjectByKey<elodmdocs>(docId);
            if (dmDocObject == null)
                throw new Exception("Cannot find elodmdocs entry for document " + docId);
            // Up to five storage path ids are tried in column order (pathid, then pathid2 through
            // pathid5), and the first usable one decides the result.
            var pathIds = new List<int>(new[] { dmDocObject.pathid, dmDocObject.pathid2, dmDocObject.pathid3, dmDocObject.pathid4, dmDocObject.pathid5 });
            foreach (int pathId in pathIds)
            {
                // A path id of zero or below marks an empty slot and produces no candidate.
                if (pathId <= 0)
                    continue;
                EloDocumentPathBuilder
                    pb = new EloDocumentPathBuilder();
                string
                    basePath = resolveDocPath(pathId, flags);
                // fixedExt overrides the stored extension. A null stored extension becomes empty,
                // and the dot check below then leaves just "." as the extension.
                string
                    extension = string.IsNullOrEmpty(fixedExt) ? (dmDocObject.ext ?? string.Empty) : fixedExt;
                if (!extension.StartsWith("."))
                    extension = "." + extension;
                // The relative file name is derived from the document id, the scatter info of that
                // path row and the document's md5. The base path and the extension are then added
                // to it.
                string
                    relSearchPath = pb.BuildPath(docId, (EloDocumentPathBuilder.ScatterInfo)m_arcDbConnection.Session.GetObjectByKey<elodmpath>(pathId).scatterinfo, dmDocObject.md5);
                string
                    searchPath = Path.Combine(basePath, relSearchPath) + extension;
                Console.WriteLine("Search-Path " + searchPath);
                // Only one variant is applied, in the order Preview, Thumbnail, FullText. For a
                // candidate ".../ABC.pdf" the results are ".../pABC.pdf", ".../tABC.png" and
                // ".../ftABC.txt".
                if (flags.HasFlag(GetDocumentPathFlags.Preview))
                {
                    searchPath = Path.Combine(Path.GetDirectoryName(searchPath), "p" + Path.GetFileName(searchPath));
                }
                else if (flags.HasFlag(GetDocumentPathFlags.Thumbnail))
                {
                    searchPath = Path.Combine(Path.GetDirectoryName(searchPath), "t" + Path.GetFileNameWithoutExtension(searchPath) + ".png");
                }
                else if (flags.HasFlag(GetDocumentPathFlags.FullText))
                {
                    searchPath = Path.Combine(Path.GetDirectoryName(searchPath), "ft" + Path.GetFileNameWithoutExtension(searchPath) + ".txt");
                }
                // Without MustExist, the candidate from the first positive path id is returned
                // unchecked and later ids are never tried. With MustExist, each path id is probed
                // until a file is found.
                if (flags.HasFlag(GetDocumentPathFlags.MustExist))
                {
                    if (File.Exists(searchPath))
                    {
                        return searchPath;
                    }
                }
                else
                {
                    return searchPath;
                }
            }

            // Reached when every path slot is empty or, with MustExist, no candidate file exists
            // on disk.
            return null;
        }

        /// <summary>
        /// Download a document to the filesystem. The file extension is
        /// appended depending on the file type of the document.
        /// </summary>
        /// <param name="guidObject">Document ID</param>
        /// <param name="fileName">Full path of local file system</param>
        /// <param name="transferStatus">Progress reporting object</param>
        /// <returns>Full path to the file saved in the filesystem</returns>
        /// <example><![CDATA[
        /// var transferStatus = new ELOTransferStatus();
        /// var fileName = @"C:\Temp";        
        /// elo.DownloadDocument("GDUSHG7SH9SA.1.2", ref fileName, transferStatus);
        /// ]]>        
        /// </example>
        public void DownloadDocument(string guidObject, ref string fileName, ELOTransferStatus transferStatus)
        {
            string extension = "";
            // File.Create truncates any existing file at fileName. The stream overload fills it
            // and reports the document's file type through the extension ref.
            var fs = System.IO.File.Create(fileName);
            try
            {
                DownloadDocument(guidObject, fs, ref extension, transferStatus);
                fs.Flush();
            }
            finally
            {
                // The file is closed in finally so its handle is released before the rename below.
                // If the download throws, the partial file stays at fileName and the exception
                // propagates.
                fs.Close();
            }

            if (!extension.StartsWith("."))
                extension = "." + extension;

            var dirName = Path.GetDirectoryName(fileName);
            var fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
            // Example: fileName "C:\Work\report.tmp" with extension "pdf" becomes ".pdf" and then
            // "C:\Work\report.pdf", because the old extension is replaced rather than appended to.
            var newFileName = Path.Combine(dirName, fileNameOnly) + extension;

            if (Path.GetFullPath(newFileName) == Path.GetFullPath(fileName))
                return; // the name already carries the extension
            // An existing file with the target name has its attributes reset to Normal first, so
            // read-only files can also be deleted before the move.
            if (File.Exists(newFileName))
            {
                try
                {
                    System.IO.File.SetAttributes(newFileName, FileAttributes.Normal);
                    System.IO.File.Delete(newFileName);
                }
                catch (Exception)
                {
                    // If the old file cannot be deleted, a numbered name is searched instead:
                    // report_0000.pdf, report_0001.pdf and so on, up to the first name not yet on
                    // disk.
                    int i = 0;
                    while (true)
                    {
                        newFileName = Path.Combine(dirName, fileNameOnly + "_" + i.ToString("0000")) + extension;
                        if (!File.Exists(newFileName))
                        {
                            break;
                        }
                        i++;
                    }
                }
            }
            File.Move(fileName, newFileName);
            // The caller's variable receives the final path, which may carry a numeric suffix.
            fileName = newFileName;
        }

        public void AddLink(string guidSource, string guidTarget)
        {
            // Wraps the single target in an array, so both overloads share the same validation and
            // key writing.
            AddLink(guidSource, new[] { guidTarget });
        }

        public void AddLink(string guidSource, string[] guidTarget)
        {
            // One session is used for every lookup and key write, so all new key rows belong to
            // the same unit of work.
            Session session = m_arcDbConnection.Session;
            objekte source = getObjById(guidSource, session);
            if (source == null) throw new ArgumentException("Invalid object with id " + guidSource);

            foreach (string target in guidTarget)
            {
                objekte targetObj = getObjById(target, session);
                // Targets are checked one at a time inside the loop. An invalid target throws
                // after the keys for earlier targets in the array have already been saved.
                if (targetObj == null) throw new ArgumentException("Invalid object with id " + target);

                // one link id, stored as ELO_XLINK on both sides: "+" at the source, "-" at the target (see CollectLinks)
                string linkId = Guid.NewGuid().ToString("N").ToUpperInvariant();
                AddXLinkKey(session, source, linkId + "+");
                AddXLinkKey(session, targetObj, linkId + "-");
            }
        }

        /// <summary>
        /// Adds one ELO_XLINK key row to obj, choosing an okeyno that is still free. The first link
        /// uses the mask line's own index, and further links use a numbered range derived from that
        /// index.
        /// </summary>
        private void AddXLinkKey(Session session, objekte obj, string value)
        {
            // First throws InvalidOperationException when no system mask line is named ELO_XLINK,
            // so every link needs that line to be configured.
            int baseOkeyNo = m_systemMaskLines.Values.First(l => l.Name == "ELO_XLINK").Index;
            int compKnownum = 16777216 * baseOkeyNo; // first key of multi line
            // Collects every okeyno that obj already uses for this line: the base number itself
            // plus any value in the 16777216-wide range that starts at compKnownum.
            int[] used = new XPCollection<objkeys>(session, CriteriaOperator.Parse("CompoundKey1.parentid = ? and (CompoundKey1.okeyno = ? or (CompoundKey1.okeyno >= ? and CompoundKey1.okeyno < ?))",
                obj, baseOkeyNo, compKnownum, compKnownum + 16777216)).Select(k => k.CompoundKey1.okeyno).ToArray();

            objkeys key = new objkeys(session);
            key.CompoundKey1 = new objkeys.CompoundKey1Struct();
            key.CompoundKey1.parentid = obj;
            // Example with base index 5: compKnownum is 83886080. If only 5 is used, the result is
            // Max(83886079, 5) + 1 = 83886080. If 83886080 is also used, it is 83886081. used is
            // never empty here, because this branch runs only when it contains the base number.
            key.CompoundKey1.okeyno = !used.Contains(baseOkeyNo) ? baseOkeyNo : Math.Max(compKnownum - 1, used.Max()) + 1;
            key.okeyname = "ELO_XLINK";
            key.okeydata = value;
            key.Save();
        }

        /// <param name="targetId">Must be ObjectId</param>
        /// <param name="fileName"></param>
        public override void AddSignature(string targetId, string fileName)
        {
            var obj = getObjById(targetId);
            if (obj == null)
            {
                throw new ArgumentException("Invalid object id " + targetId);
            }

            // Finds the history row of the object's current document (objid plus objdoc). The
            // signature is attached to that version only.
            var histeintrag = m_arcDbConnection.Session.FindObject<dochistory>(CriteriaOperator.Parse("CompoundKey1.objectid = ? And CompoundKey1.documentid = ?", obj.objid, obj.objdoc));
            if (histeintrag == null)
            {
                throw new ArgumentException("Object " + targetId + " has no document version");
            }

            // The signature file is always written under m_defaultDocPath, and only its new doc id
            // is stored on the history row. The object's objdoc stays unchanged.
            var dmdoc = WriteDocument(fileName, m_defaultDocPath);
            histeintrag.docsignature = dmdoc.docid;
            histeintrag.Save();
        }

        /// <summary>
        /// Does only collect first level. Ignores Tabled documents and structures
        /// </summary>
        /// <param name="guidParent"></param>
        /// <param name="orderBy"></param>
        /// <param name="collectDocuments"></param>
        /// <param name="collectStructures"></param>
        /// <returns></returns>
        public ELORepositoryNodeCollection CollectChildList(string guidParent, string orderBy, bool collectDocuments, bool collectStructures)
        {
            // Supplies sort order 1001, which the last overload casts to SortOrder.
            return CollectChildList(guidParent, orderBy, collectDocuments, collectStructures, 1001);
        }

        public ELORepositoryNodeCollection CollectChildList(string guidParent, string orderBy, bool collectDocuments, bool collectStructures, int sortOrder)
        {
            return CollectChildList(guidParent, orderBy, collectDocuments, collectStructures, sortOrder, false);
        }

        public ELORepositoryNodeCollection CollectChildList(string guidParent, string orderBy, bool collectDocuments, bool collectStructures, int sortOrder, bool localized)
        {
            return CollectChildList(guidParent, orderBy, collectDocuments, collectStructures, sortOrder, localized, null);
        }

        public ELORepositoryNodeCollection CollectChildList(string guidParent, string orderBy, bool collectDocuments, bool collectStructures, int sortOrder, bool localized, ELORepositoryNodeCollection ret)
        {
            // When the caller passes a collection, the found nodes are appended to it and that
            // same reference is returned. Otherwise the search result's own node collection is
            // returned.
            bool returnReference = false;
            if (ret == null)
                ret = new ELORepositoryNodeCollection();
            else
                returnReference = true;
            ELOFindOptions opts = new ELOFindOptions();
            opts.ParentID = guidParent;
            opts.MainParent = false;
            opts.IncludeDocuments = collectDocuments;
            opts.IncludeFolders = collectStructures;
            opts.SortOrder = (SortOrder)sortOrder;
            opts.OrderBy = orderBy;

            // Only ParentID is set as the location, so the search covers the direct children of
            // guidParent.
            var fr = FindFirstSords(opts);

            if (returnReference)
            {
                foreach (var t in fr.Nodes)
                {
                    ret.Add(t);
                }
            }
            else
            {
                ret = fr.Nodes;
            }


            // FindClose runs after the nodes are taken, and the returned collection keeps them
            // afterwards.
            FindClose(fr);

            return ret;
        }


        public override string GetFulltextContent(string guid, string docId, ref EditInfo einfo)
        {
            // A null, empty or "-1" docId falls back to the object's current document found
            // through guid. Otherwise docId is parsed as a numeric document id.
            string ftPath = string.IsNullOrEmpty(docId) || docId == "-1" ?
                GetDocumentPath(guid, GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.FullText | GetDocumentPathFlags.MustExist) :
                GetDocumentPath(docId, GetDocumentPathFlags.DocumentId | GetDocumentPathFlags.FullText | GetDocumentPathFlags.MustExist);
            // With MustExist, a missing full-text file yields null, which is returned as an empty
            // string rather than an error. einfo is never touched.
            if (ftPath == null)
                return string.Empty;
            return File.ReadAllText(ftPath);
        }

        public ELOWorkflowTable GetWorkflowTemplates()
        {
            return GetWorkflowTemplates(string.Empty);
        }

        public ELOWorkflowTable GetWorkflowTemplates(string nameFilter)
        {
            ELOWorkflowTable result = new ELOWorkflowTable();
            // Only heads with wftype 0 and wfstatus 0 are read.
            var flt = CriteriaOperator.Parse("wftype = 0 And wfstatus = 0");
            var col = new XPCollection<workflowhead>(m_arcDbConnection.Session, flt);
            foreach (workflowhead head in col)
            {
                // Each head's diagram is fully loaded before the name test. The filter is an exact
                // match that ignores case, not a substring match, and an empty filter keeps every
                // diagram.
                ELOWorkflowDiagram diagram = GetWorkflowDiagram(head.wfflowid.ToString(), WorkflowType.Template);
                if (string.IsNullOrEmpty(nameFilter) || string.Equals(diagram.Name, nameFilter, StringComparison.OrdinalIgnoreCase))
                    result.Add(diagram);
            }
            return result;
        }

        public ELOWorkflowDiagram[] FindWorkflowDiagrams(WorkflowType workflowType, string nameFilter = null, int max = 1000, bool includeDeleted = false)
        {
            // ProcessTemplate maps to wftype 0 and AdHoc to 2, and any other WorkflowType maps to
            // 1.
            int wftype =
                workflowType == WorkflowType.ProcessTemplate ?
                    0 :
                    (workflowType == WorkflowType.AdHoc ?
                        2 : 1);
            // includeDeleted only removes the wfstatus = 0 condition, so heads with any status are
            // included.
            CriteriaOperator flt = includeDeleted ?
                CriteriaOperator.Parse("wftype = ?", wftype) :
                CriteriaOperator.Parse("wftype = ? And wfstatus = 0", wftype);
            var col = new XPCollection<workflowhead>(m_arcDbConnection.Session, flt);
            // Sorting by wfflowid in memory makes the max cut-off pick the lowest flow ids first.
            var heads = col.Cast<workflowhead>().OrderBy(head => head.wfflowid).ToArray();
            List<ELOWorkflowDiagram> arrDiagrams = new List<ELOWorkflowDiagram>();
            foreach (var head in heads)
            {
                var diagram = GetWorkflowDiagram(head.wfflowid.ToString(), workflowType);
                // Diagrams without nodes are skipped and do not count toward max.
                if (diagram.Nodes == null || diagram.Nodes.Count == 0)
                    continue;
                if (!string.IsNullOrWhiteSpace(nameFilter))
                {
                    if (!string.Equals(diagram.Name, nameFilter, StringComparison.OrdinalIgnoreCase))
                        continue;
                }
                arrDiagrams.Add(diagram);
                // max is clamped to at least 1, so max = 0 or a negative value still returns one
                // diagram if any match.
                if (arrDiagrams.Count >= Math.Max(1, max))
                    break;
            }
            return arrDiagrams.ToArray();
        }

        /// <summary>
        /// Get user informations from the user database
        /// </summary>
        /// <param name="userNameOrId"></param>
        /// <returns></returns>
        public ELOUserInfo GetUserInfo(string userNameOrId)
        {
            // Only users with userstatus 0 are returned. Unknown users and users with any other
            // status both give null.
            EloUsers.userdata user = getUser(userNameOrId);
            if (user != null && user.userstatus == 0)
                return convertToUser(user);
            return null;
        }

        /// <summary>
        /// Get all active users
        /// </summary>
        /// <returns></returns>
        /// <example>
        /// <code>
        /// var list = arc.GetUserInfos();
        /// </code>
        /// </example>
        public ELOUserInfoList GetUserInfos()
        {
            // A null filter returns every active user.
            return GetUserInfos(null);
        }


        /// <param name="userNamesStr">Ids, GUIDs or names of the wanted users</param>
        /// <example>
        /// <code>
        /// var list = arc.GetUserInfos(new []{
        ///     "user1"
        /// });
        /// </code>
        /// </example>
        public ELOUserInfoList GetUserInfos(string[] userNamesStr)
        {
            return GetUserInfos(userNamesStr, false);
        }

        public ELOUserInfoList GetUserInfos(string[] userNamesStr, bool catchExceptions)
        {
            ELOUserInfoList arrRes = new ELOUserInfoList();
            // Without an open user database session the result is an empty list, not an exception.
            if (m_userDbConnection == null || m_userDbConnection.Session == null)
                return arrRes;

            // Blank entries are dropped and the rest are trimmed. If nothing remains, no name
            // filter is applied and all active users are returned.
            var wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (userNamesStr != null)
            {
                foreach (var userName in userNamesStr)
                {
                    if (!string.IsNullOrWhiteSpace(userName))
                        wanted.Add(userName.Trim());
                }
            }

            try
            {
                // All user rows are loaded and ordered by userid in memory, so the result comes in
                // ascending id order.
                var users = new XPCollection<EloUsers.userdata>(m_userDbConnection.Session)
                    .Cast<EloUsers.userdata>()
                    .OrderBy(x => x.userid)
                    .ToArray();

                foreach (var user in users)
                {
                    if (user.userstatus != 0)
                        continue;

                    var candidate = convertToUser(user);
                    // A user matches if its numeric ID, GUID or user name appears in the set,
                    // ignoring case. A user named "admin" therefore matches a wanted " Admin ".
                    if (wanted.Count > 0)
                    {
                        string userId = candidate.ID.ToString();
                        string userGuid = candidate.Guid ?? string.Empty;
                        string userName = candidate.UserName ?? string.Empty;
                        if (!wanted.Contains(userId) &&
                            !wanted.Contains(userGuid) &&
                            !wanted.Contains(userName))
                            continue;
                    }

                    arrRes.Add(candidate);
                }
            }
            catch
            {
                // With catchExceptions set, a failure returns the users collected up to that point
                // instead of throwing.
                if (!catchExceptions)
                    throw;
            }
            return arrRes;
        }

        public void InvalidateUserCache()
        {
            try
            {
                // Dropping the session cache and identity map makes the next user query re-read
                // rows from the database instead of reusing loaded objects.
                m_userDbConnection?.Session?.DropCache();
                m_userDbConnection?.Session?.DropIdentityMap();
                // The cached group ids and their owner are cleared together, and the empty catch
                // means this method never throws.
                m_cachedActiveUserGroupIds = null;
                m_cachedActiveUserGroupIdOwner = int.MinValue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts a document into the archive
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override string StoreDocument(ELOStoreDocumentParameters parameters)
        {
            // Builds a node from the parameters and writes it with WriteNodeInternal. If a file
            // name is given, the method then stores the file, points the new object at it and adds
            // a first history row.
            ELORepositoryNode sord = new ELORepositoryNode();

            // Type 254 is used when no file name is given or no known type matches its extension.
            const int sordTypeEmail = 254;
            int type = sordTypeEmail;
            if (!string.IsNullOrEmpty(parameters.DocFileName))
            {
                string ext = Path.GetExtension(parameters.DocFileName);
                // The first type in m_sordTypes that claims the extension wins, so the order of
                // that list decides between types sharing an extension.
                var stype =
                    (from i in m_sordTypes
                     where i.HasExtension(ext)
                     select i).FirstOrDefault();
                if (stype != null)
                {
                    // gefunden
                    type = stype.ID;
                }
            }

            sord.ShortName = parameters.ShortName;
            sord.MaskID = LookupMaskName(parameters.KeywordingFormName);
            sord.Memo = parameters.MemoText;
            sord.ExternalDate = parameters.ExternalDate;
            sord.InsertDate = parameters.InsertDate;
            sord.Type = type;
            sord.ParentGUID = parameters.ParentGuid;
            sord.UserID = m_activeUserId;
            sord.HistCount = 0;

            if (parameters.KeywordingFormIndexes != null && parameters.KeywordingFormIndexes.Length > 0)
            {
                // Values are paired with names by position, so KeywordingFormValues must be at
                // least as long as KeywordingFormIndexes.
                for (int i = 0; i < parameters.KeywordingFormIndexes.Length; i++)
                {
                    string indexName = parameters.KeywordingFormIndexes[i];
                    string indexValue = parameters.KeywordingFormValues[i];
                    sord.Keys.SetValue(indexName, indexValue);
                }
            }
            else if (parameters.Metadata != null)
            {
                foreach (var kvp in parameters.Metadata)
                {
                    sord.Keys.SetValue(kvp.Key, kvp.Value);
                }
            }

            // The object row must exist before the document is written, because objdoc and the
            // history row both refer to it.
            var result = WriteNodeInternal(sord);

            var obj = result.ObjectRecord;

            if (!string.IsNullOrEmpty(parameters.DocFileName))
            {
                string basePath = m_defaultDocPath;
                // A document path of "0" or empty on the mask means the mask has no own path, and
                // m_defaultDocPath is used.
                if (result.DocMask != null && result.DocMask.DocumentPath != "0" && result.DocMask.DocumentPath != "")
                    basePath = result.DocMask.DocumentPath;
                var dmdoc = WriteDocument(parameters.DocFileName, basePath, null, parameters.DocFileStream);

                // objhistcount starts at 1 for the first stored version.
                obj.objdoc = dmdoc.docid;
                obj.objhistcount = 1;
                obj.Save();

                var histeintrag = new dochistory(obj.Session);
                histeintrag.CompoundKey1 = new dochistory.CompoundKey1Struct();
                histeintrag.CompoundKey1.documentid = dmdoc.docid;
                histeintrag.CompoundKey1.objectid = obj;
                histeintrag.createdate = ELOTools.GetELODateNow();
                histeintrag.deletedate = 0;
                histeintrag.docmd5 = dmdoc.md5;
                histeintrag.docguid = dmdoc.docguid;
                if (!string.IsNullOrEmpty(parameters.VersionNumber))
                    histeintrag.histversion = parameters.VersionNumber;
                if (!string.IsNullOrEmpty(parameters.VersionComment))
                    histeintrag.histcomment = parameters.VersionComment;
                // doctype 1 is the value used for document versions in this file, and attachments
                // use 2.
                histeintrag.doctype = 1;
                histeintrag.userid = m_activeUserId;
                histeintrag.Save();

            }

            return sord.GUID;
        }
        /// <summary>
        /// Writes a new file version for an existing object, sets it as the current document,
        /// raises the history count and adds a dochistory row. The object's GUID is returned.
        /// </summary>
        public override string StoreDocumentVersion(ELOStoreDocumentOptions options, ELOTransferStatus transferStatus)
        {
            string basePath = m_defaultDocPath;
            var obj = getObjById(options.ObjectID);
            var docMask = m_docMaskCache[obj.objmask];
            // The storage path follows the object's mask under the same "0"/empty rule as
            // StoreDocument.
            if (docMask != null && docMask.DocumentPath != "0" && docMask.DocumentPath != "")
                basePath = docMask.DocumentPath;
            var dmdoc = WriteDocument(options.FileName, basePath, null, options.FileStream);

            obj.objdoc = dmdoc.docid;
            obj.objhistcount++;
            // Only objects whose type is below 254 or equals 9999 get a new type. It is taken from
            // a sord type matching the file extension if that type's ID is at least 254 and not
            // 9999, otherwise 254. Example: type 9999 and a ".pdf" file matching a type with ID
            // 300 gives 300, and no match gives 254.
            if (obj.objtype < 254 || obj.objtype == 9999)
            {
                // existiert noch kein erweiterter Objektyp, dann wird es anhand der Dateiendung gesetzter
                string extension = System.IO.Path.GetExtension(options.FileName);
                var sordType = (from candidate in m_sordTypes
                                where candidate.HasExtension(extension)
                                select candidate).FirstOrDefault();
                obj.objtype = (sordType != null && sordType.ID >= 254 && sordType.ID != 9999) ? sordType.ID : 254;
            }
            obj.Save();

            // The history row is created after obj.Save, so the new objdoc and objhistcount are
            // stored before the version is recorded.
            var histeintrag = new dochistory(obj.Session);
            histeintrag.CompoundKey1 = new dochistory.CompoundKey1Struct();
            histeintrag.CompoundKey1.documentid = dmdoc.docid;
            histeintrag.CompoundKey1.objectid = obj;
            histeintrag.createdate = ELOTools.GetELODateNow();
            histeintrag.deletedate = 0;
            histeintrag.docmd5 = dmdoc.md5;
            histeintrag.docguid = dmdoc.docguid;
            if (!string.IsNullOrEmpty(options.Version))
                histeintrag.histversion = options.Version;
            if (!string.IsNullOrEmpty(options.Comment))
                histeintrag.histcomment = options.Comment;
            histeintrag.doctype = 1;
            histeintrag.userid = m_activeUserId;
            histeintrag.Save();
            return obj.objguid;
        }

        /// <summary>
        /// Stores a file as an attachment of an existing object. Unlike versions, it always uses
        /// m_defaultDocPath regardless of the mask and leaves objdoc and objhistcount unchanged.
        /// </summary>
        public override void AddAttachment(string targetId, string fileName, Stream inputStream, string comment, string version)
        {
            string basePath = m_defaultDocPath;

            var obj = getObjById(targetId);
            if (obj == null)
            {
                throw new ArgumentException("Invalid object id " + targetId);
            }


            var dmdoc = WriteDocument(fileName, basePath, null, inputStream);

            var histeintrag = new dochistory(obj.Session);
            histeintrag.CompoundKey1 = new dochistory.CompoundKey1Struct();
            histeintrag.CompoundKey1.documentid = dmdoc.docid;
            histeintrag.CompoundKey1.objectid = obj;
            histeintrag.createdate = ELOTools.GetELODateNow();
            histeintrag.deletedate = 0;
            histeintrag.docmd5 = dmdoc.md5;
            histeintrag.docguid = dmdoc.docguid;
            if (!string.IsNullOrEmpty(version))
                histeintrag.histversion = version;
            if (!string.IsNullOrEmpty(comment))
                histeintrag.histcomment = comment;
            // doctype 2 marks this history row as an attachment, in contrast to the 1 used for
            // versions.
            histeintrag.doctype = 2;
            histeintrag.userid = m_activeUserId;
            histeintrag.Save();

            // objattach now points at the newest attachment document.
            obj.objattach = dmdoc.docid;
            obj.Save();
        }

        public override Hashtable GetKeywordingFormNames(bool documentForms, bool structureForms, bool searchForms)
        {
            System.Collections.Hashtable arrRes = new System.Collections.Hashtable();
            var names = GetKeywordingFormNames2();
            foreach (var name in names)
            {
                // A mask is included if any requested kind matches its flags, so a mask that is
                // both document and folder mask appears once when either kind is requested.
                if ((name.DocumentMask && documentForms) || (name.FolderMask && structureForms) || (name.SearchMask && searchForms))
                {
                    // The Hashtable maps mask number to mask name.
                    arrRes.Add(name.ID, name.Name);
                }
            }
            return arrRes;
        }

        public ELODocMaskName[] GetKeywordingFormNames2()
        {
            var arrRes = new List<ELODocMaskName>();
            // Reads every docmasks row with no filter, in the order the collection returns them.
            XPCollection<docmasks> xpCol = new XPCollection<docmasks>(m_arcDbConnection.Session);
            foreach (var docmask in xpCol)
            {
                var item = new ELODocMaskName(new EloixClient.IndexServer.MaskName());
                item.ID = docmask.maskno;
                item.Name = docmask.maskname;
                item.GUID = docmask.maskguid;
                item.DataOrg = (DocMaskDataOrg)docmask.dataorg;
                // Each kind flag is set only when its whole DocMaskFlags bit pattern is present in
                // maskflags.
                item.DocumentMask = (docmask.maskflags & (int)DocMaskFlags.DOCSORD) == (int)DocMaskFlags.DOCSORD;
                item.SearchMask = (docmask.maskflags & (int)DocMaskFlags.SEARCHSORD) == (int)DocMaskFlags.SEARCHSORD;
                item.FolderMask = (docmask.maskflags & (int)DocMaskFlags.FOLDSORD) == (int)DocMaskFlags.FOLDSORD;
                // PackageName stays unset for masks without a package.
                if (docmask.packagename != null)
                    item.PackageName = docmask.packagename.pkname;
                arrRes.Add(item);
            }
            return arrRes.ToArray();
        }

        public ELOFindMD5Entry[] FindMD5Entries(string md5Hash)
        {
            if (string.IsNullOrEmpty(md5Hash))
                throw new ArgumentException("md5Hash parameter must not be empty");
            // Normalises the hash to the stored form: "ab-cd-ef" becomes "ABCDEF". Hex strings in
            // this dashed format are produced by BitConverter.ToString.
            md5Hash = md5Hash.ToUpper();
            md5Hash = md5Hash.Replace("-", "");
            var arrRes = new List<ELOFindMD5Entry>();
            // One entry is returned per history row with this md5, so an object whose versions or
            // attachments share the content appears more than once.
            XPCollection<dochistory> xpCol = new XPCollection<dochistory>(m_arcDbConnection.Session, CriteriaOperator.Parse("docmd5 = ?", md5Hash));
            foreach (var hist in xpCol)
            {
                var item = new ELOFindMD5Entry();
                item.SordId = hist.CompoundKey1.objectid.objid;
                item.DocId = hist.CompoundKey1.documentid;
                arrRes.Add(item);
            }
            return arrRes.ToArray();
        }

        public List<ELOPublicDownload> GetPublicDownloads()
        {
            var arrRes = new List<ELOPublicDownload>();
            // Every public download row is copied as is, including expired ones.
            XPCollection<publicdownloads> xpCol = new XPCollection<publicdownloads>(m_arcDbConnection.Session);

            foreach (var dled in xpCol)
            {
                var item = new ELOPublicDownload();
                item.ObjId = dled.objid;
                item.DocId = dled.docid;
                item.AttachmentCode = dled.acode;
                item.GUID = dled.guid;
                item.Expiration = dled.expiration;
                item.FileName = dled.fname;
                item.UserId = dled.userid;
                arrRes.Add(item);
            }
            return arrRes;
        }

        public System.Drawing.Bitmap GetIconBitmap()
        {
            return Resources.Resources.elodocbmps16;

        }

        /// <summary>
        /// Builds the chain of short names from the object up to the archive root and joins them in
        /// root-to-leaf order. The root object (objid 1) is never included.
        /// </summary>
        public override string GetArcPath(string guidObject, string delimiter, bool includeLast)
        {
            List<string> arrSNames = new List<string>();
            List<int> arrParentPtrs = new List<int>();
            bool first = true;
            objekte obj = getObjById(guidObject);
            while (obj != null && obj.objid != 1)
            {
                // Object ids already visited are tracked, so a parent cycle ends the walk instead
                // of looping forever.
                if (!arrParentPtrs.Contains(obj.objid))
                {

                    arrParentPtrs.Add(obj.objid);
                }
                else
                {
                    break;
                }
                // By operator precedence this is (first and includeLast) or not first, so the
                // starting object is included only when includeLast is true.
                if (first & includeLast == true || first == false)
                {
                    arrSNames.Add(obj.objshort);
                }

                obj = obj.objparent;
                first = false;
            }

            // Example: with root 1 above B above C, starting at C with delimiter "/", the result
            // is "B" when includeLast is false and "B/C" when it is true.
            arrSNames.Reverse();

            return string.Join(delimiter, arrSNames.ToArray());
        }

        /// <summary>
        /// Set ot remove Fulltext Flag for a specific Object
        /// </summary>
        /// <param name="objId"></param>
        /// <param name="isInFulltext"></param>
        public void SetFulltextFlag(string objId, bool isInFulltext = true)
        {

            var obj = getObjById(objId);
            if (obj == null)
                throw new ArgumentException("Object with id " + objId + " not found");

            // Bit 64 of objflags is the one toggled here, and all other bits are kept.
            int newFlags = obj.objflags;
            if (isInFulltext)
            {
                newFlags = newFlags | 64;
            }
            else
            {
                newFlags = newFlags & ~64;
            }
            // The object is saved only when the bit actually changes, so repeated calls with the
            // same value write nothing.
            if (obj.objflags != newFlags)
            {
                obj.objflags = newFlags;
                {
                    obj.Save();
                }
            }


        }

        public void SetArcName(string arcName)
        {
            // Looks up the object with id "1" and creates it if it is missing, so calling this
            // method repeatedly updates the same row.
            var obj = getObjById("1");
            bool isNew = false;
            if (obj == null)
            {
                obj = new objekte(m_arcDbConnection.Session);
                isNew = true;
            }
            obj.objid = 1;
            obj.objshort = arcName;
            obj.objtype = 9999;
            obj.objflags = 1;
            obj.objkind = 1;
            obj.objmask = 0;
            obj.objlock = -1;
            // The root is its own parent. GetArcPath stops at objid 1, so this self-reference does
            // not make it loop.
            obj.objparent = obj;
            obj.doclock = -1;
            obj.deleteuser = -1;
            obj.objstatus = 0;
            obj.objtstamp = new ELOTimestamp().ToUTCTimestamp();
            obj.objtstampacl = "1900.01.01.00.00.00";
            // Child count, document, attachment and acl values are set only on creation, so
            // existing ones are kept on renames.
            if (isNew)
            {
                obj.objchildcount = 0;
                obj.objdoc = 33;
                obj.objattach = 40;
                obj.objacl = "75PYJA";
            }
            obj.Save();
            // The cached name is updated only after the save succeeds.
            m_arcName = arcName;
        }

        /// <summary>
        /// Sets the short description of an object
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="value"></param>
        /// <example>
        /// SetShortDescription("GDUSHG7SH9SA.4", "TEST");
        /// </example>
        public void SetShortDescription(string guid, string value)
        {
            // Unknown ids throw instead of being ignored.
            var obj = getObjById(guid);
            if (obj != null)
            {
                obj.objshort = value;
                obj.Save();
            }
            else
            {
                throw new ArgumentException("Cannot find object " + guid);
            }
        }


        public override void MoveObject(string guidObject, string guidParent, int manSortIndex)
        {
            var targetchild = getObjById(guidObject);
            var neuerparent = getObjById(guidParent);

            if (targetchild != null && neuerparent != null)
            {
                // The old parent is kept so its relation and child count can be updated after the
                // move.
                var alterparent = targetchild.objparent;
                targetchild.objparent = neuerparent;
                targetchild.Save();

                // Relation to the new parent, old main relation ended, as WriteNode does on a parent change
                CreateReference(targetchild.objguid, neuerparent.objguid);
                // The main relation state is synchronised against the old parent after the
                // reference to the new parent exists.
                SynchronizeMainRelationState(targetchild, alterparent);
                // Child counts are refreshed for both parents, because one lost a child and the
                // other gained one.
                RefreshParentChildCounts(alterparent, neuerparent);
            }
            else
            {

                // The parent is checked first, so when both ids are invalid the message names the
                // parent.
                if (neuerparent == null)
                {
                    throw new ArgumentException("Parent object " + guidParent + " does not exist");
                }
                else if (targetchild == null)
                {
                    throw new ArgumentException("Object " + guidObject + " does not exist");
                }
            }
        }


        #endregion
    }
}
