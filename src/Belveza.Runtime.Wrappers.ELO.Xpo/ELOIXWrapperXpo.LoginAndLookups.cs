/*
 * Backs the wrapper's login, user and mask lookups, document version listing, workflow node
 * editing, repository path resolution, map reading and schema upkeep by querying the ELO archive
 * and user databases directly through XPO sessions. Login checks the user against the user
 * database session and, when no archive session exists yet, opens m_arcDbConnection, which the
 * archive queries below depend on. Schema helpers either send Oracle ALTER TABLE statements over a
 * raw provider connection or let XPO update a table from its persistent class. Aspect helpers turn
 * aspect definitions stored in the archive into an in-memory DataTable that is registered with the
 * archive connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Resources;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using ISDA.Data.Xpo;

using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// Provides direct db-access for ELO Index Server. Use of this wrapper implies a running instance
    /// of ELO Index Server on the system.
    /// </summary>
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Builds one version per dochistory row of the object, keyed by document id, then fills in
        /// extension and size from elodmdocs and adds the work document if it has no history row.
        /// Returns an empty array when the object can't be resolved.
        /// </summary>
        public Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocVersion[] GetDocumentVersions(string objectId, string documentId, ref bool isDocumentType)
        {
            objekte obj = getObjById(objectId, null);
            if (obj == null)
                return new ELODocVersion[0];
            // isDocumentType is only ever set to true here and never reset, so the caller must
            // pass it in as false.
            if(obj.objtype >= 254)
            {
                isDocumentType = true;
            }
            Dictionary<int, ELODocVersion> versions = new Dictionary<int, ELODocVersion>();

            // The query uses the resolved numeric objid rather than the objectId argument as
            // given. A documentId of null or "-1" selects every version of the object.
            CriteriaOperator dochistoryCriteria = CriteriaOperator.Parse(@"CompoundKey1.objectid = ?", obj.objid);
            if (documentId != null && documentId != "-1")
                dochistoryCriteria = CriteriaOperator.And(dochistoryCriteria, CriteriaOperator.Parse(@"CompoundKey1.documentid = ?", documentId));
            XPCollection<dochistory> dochistoryVersions = new XPCollection<dochistory>(m_arcDbConnection, dochistoryCriteria);
            List<int> docIds = new List<int>();

            // Caches user names for this call so that each distinct userid is looked up only once,
            // even when many versions share an author.
            Dictionary<int, string> userNames = new Dictionary<int, string>();
            foreach (dochistory history in dochistoryVersions)
            {
                ELODocVersion v = new ELODocVersion();
                v.Comment = history.histcomment;
                v.Version = history.histversion;
                v.CreateDate = getEloDate(history.createdate);
                v.DocumentID = history.CompoundKey1.documentid;
                v.GUID = history.docguid;
                // A version is the work version when its document id equals the object's current
                // document (objdoc).
                v.IsWorkVersion = (obj.objdoc == history.CompoundKey1.documentid);
                v.DocumentMD5 = history.docmd5;
                v.UserID = history.userid;
                v.Milestone = false;
                v.Timestamp = history.doctstamp;
                v.TimestampSync = history.doctstampsync;
                // Any non-zero docstatus counts as deleted.
                v.IsDeleted = (history.docstatus != 0);
                v.OwnerId = history.userid;

                string userName;
                if (!userNames.TryGetValue(history.userid, out userName))
                {
                    userName = LookupUserID(history.userid);
                    userNames[history.userid] = userName;
                }
                v.OwnerName = userName;

                docIds.Add(history.CompoundKey1.documentid);
                // Dictionary.Add throws if two history rows carry the same documentid.
                versions.Add(v.DocumentID, v);
            }

            int[] docIdArray = docIds.ToArray();
            // A second query fetches the elodmdocs rows for every collected document id in one IN
            // query, instead of one query per version.
            dochistoryCriteria = new InOperator("docid", docIdArray);
            XPCollection<elodmdocs> docInfoDocuments = new XPCollection<elodmdocs>(m_arcDbConnection, dochistoryCriteria);
            foreach (elodmdocs doc in docInfoDocuments)
            {
                // The query only returns ids collected above, so each doc.docid is already a key
                // in versions.
                var version = versions[doc.docid];
                if(version != null)
                {
                    version.Extension = doc.ext;
                    version.Size = doc.docsize;
                }
            }

            // ensure the work document is listed as version 1, even without a dochistory record
            if(obj.objdoc > 0 && !versions.ContainsKey(obj.objdoc))
            {
                // Reached only when the object points to a document (objdoc > 0) that the history
                // rows didn't cover; that document is added as a synthetic version "1".
                var archiveDoc = m_arcDbConnection.Session.GetObjectByKey<elodmdocs>(obj.objdoc);
                if(archiveDoc != null)
                {
                    var archiveVersion = new ELOIndexServerBS.Objects.ELODocVersion
                    {
                        DocumentID = archiveDoc.docid,
                        GUID = archiveDoc.docguid,
                        DocumentMD5 = archiveDoc.md5,
                        Extension = archiveDoc.ext,
                        Size = archiveDoc.docsize,
                        OwnerId = archiveDoc.owner,
                        OwnerName = LookupUserID(archiveDoc.owner),
                        UserID = archiveDoc.owner,
                        IsWorkVersion = true,
                        IsDeleted = false,
                        Milestone = false,
                        Comment = string.Empty,
                        Version = "1"
                    };

                    // use elodmdocs.lastupdate, or createdate as fallback, as the version timestamp
                    string sourceTimestamp = !string.IsNullOrWhiteSpace(archiveDoc.lastupdate) ? archiveDoc.lastupdate : archiveDoc.createdate;
                    // If both lastupdate and createdate are blank, Timestamp, TimestampSync,
                    // CreateDate and UpdateDate stay unset.
                    if (!string.IsNullOrWhiteSpace(sourceTimestamp))
                    {
                        archiveVersion.Timestamp = sourceTimestamp;
                        archiveVersion.TimestampSync = sourceTimestamp;

                        try
                        {
                            // If ConvertISODate throws, CreateDate and UpdateDate are left unset
                            // while the raw strings stay in Timestamp and TimestampSync.
                            archiveVersion.CreateDate = ELOTools.ConvertISODate(sourceTimestamp);
                            archiveVersion.UpdateDate = ELOTools.ConvertISODate(sourceTimestamp);
                        }
                        catch
                        {
                            // keep string fallback values in Timestamp/TimestampSync
                        }
                    }

                    // Indexer assignment instead of Add, because the key was just checked to be
                    // absent.
                    versions[archiveDoc.docid] = archiveVersion;
                }
            }

            return versions.Values.ToArray();
        }

        /// <summary>
        /// Makes sure the sordtype table has the icon and workflow icon columns. On Oracle it adds
        /// the four columns through explicit ALTER TABLE statements and returns. Otherwise XPO
        /// updates the table from the sordtype persistent class.
        /// </summary>
        private void EnsureSordTypeSchema()
        {
            // Without an open archive session there is nothing to update, so it returns quietly.
            if (m_arcDbConnection?.Session == null)
                return;

            var ixConfig = m_ixConfig as ELOIXConfigXpo;
            if (ixConfig != null && !string.IsNullOrWhiteSpace(ixConfig.ConnectionStringArchive))
            {
                // The provider is taken from the archive connection string. Only an Oracle
                // provider takes the explicit ALTER path; any other provider, or a config that
                // isn't ELOIXConfigXpo, falls through to the XPO schema update.
                var providerName = XpoHelper.GetProviderName(ixConfig.ConnectionStringArchive);
                if (XpoHelper.IsOracleProvider(providerName))
                {
                    using (var connection = XpoHelper.OpenProviderConnection(ixConfig.ConnectionStringArchive))
                    {
                        // Each column is added on its own command, so a column that already exists
                        // doesn't stop the others from being added.
                        EnsureOracleColumn(connection, "icon", "BLOB");
                        EnsureOracleColumn(connection, "icontype", "VARCHAR2(100)");
                        EnsureOracleColumn(connection, "workflowicon", "BLOB");
                        EnsureOracleColumn(connection, "workflowicontype", "VARCHAR2(100)");
                    }

                    return;
                }
            }

            var classInfo = m_arcDbConnection.Session.GetClassInfo(typeof(sordtype));
            // The false argument lets XPO create the table as well if it is missing, not just add
            // the columns that are missing.
            m_arcDbConnection.Session.DataLayer.UpdateSchema(false, classInfo);
        }

        /// <summary>
        /// Brings the savedviews table schema in line with its persistent class.
        /// </summary>
        private void EnsureSavedViewsSchema()
        {
            // Returns quietly when no archive session is open.
            if (m_arcDbConnection?.Session == null)
                return;

            var classInfo = m_arcDbConnection.Session.GetClassInfo(typeof(savedviews));
            m_arcDbConnection.Session.DataLayer.UpdateSchema(false, classInfo);
        }

        /// <summary>
        /// Makes sure the wiedervorlage table has the status and completion text columns.
        /// On Oracle they are added explicitly, otherwise through a schema update.
        /// </summary>
        private void EnsureReminderSchema()
        {
            if (m_arcDbConnection?.Session == null)
                return;

            var ixConfig = m_ixConfig as ELOIXConfigXpo;
            // Oracle is handled separately here, as in EnsureSordTypeSchema; every other case goes
            // through XPO's UpdateSchema.
            if (ixConfig != null && !string.IsNullOrWhiteSpace(ixConfig.ConnectionStringArchive)
                                  && XpoHelper.IsOracleProvider(XpoHelper.GetProviderName(ixConfig.ConnectionStringArchive)))
            {
                using (var connection = XpoHelper.OpenProviderConnection(ixConfig.ConnectionStringArchive))
                {
                    // wvstatus is added with DEFAULT 0 NOT NULL, so rows that already exist get 0
                    // instead of NULL.
                    EnsureOracleTableColumn(connection, "wiedervorlage", "wvstatus", "NUMBER(10) DEFAULT 0 NOT NULL");
                    EnsureOracleTableColumn(connection, "wiedervorlage", "completiontext", "NCLOB");
                }
            }
            else
            {
                var classInfo = m_arcDbConnection.Session.GetClassInfo(typeof(wiedervorlage));
                m_arcDbConnection.Session.DataLayer.UpdateSchema(false, classInfo);
            }
        }

        /// <summary>
        /// Adds one column to the named table and treats Oracle error ORA-01430 (the column already
        /// exists) as success, so the call can be repeated safely. Any other error is passed on to
        /// the caller.
        /// </summary>
        private static void EnsureOracleTableColumn(IDbConnection connection, string tableName, string columnName, string sqlType)
        {
            using (var command = connection.CreateCommand())
            {
                // Table and column names are double-quoted, which makes Oracle keep them in lower
                // case exactly as given, matching the quoted lower-case names used elsewhere.
                command.CommandText = $"ALTER TABLE \"{tableName}\" ADD (\"{columnName}\" {sqlType})";

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex) when (ex.Message.IndexOf("ORA-01430", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                }
            }
        }

        /// <summary>
        /// Same idempotent add as EnsureOracleTableColumn, with the table fixed to sordtype.
        /// </summary>
        private static void EnsureOracleColumn(IDbConnection connection, string columnName, string sqlType)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"ALTER TABLE \"sordtype\" ADD (\"{columnName}\" {sqlType})";

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex) when (ex.Message.IndexOf("ORA-01430", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                }
            }
        }

        /// <summary>
        /// Fetches the diagram of running workflow flowId filtered to nodeId and returns its only
        /// node. Throws when the flow is unknown or the node isn't in it. If the diagram comes back
        /// with more than one node, it returns null.
        /// </summary>
        public Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOWorkflowNode GetWorkflowNode(int flowId, int nodeId)
        {
            ELOIndexServerBS.Objects.ELOWorkflowNode node = null;
            ELOIndexServerBS.Objects.ELOWorkflowDiagram wfd = GetWorkflowDiagram(flowId.ToString(), WorkflowType.REP, nodeId.ToString());

            if (wfd != null)
            {
                if (wfd.Nodes.Count == 1)
                    node = wfd.Nodes[0];
                else if (wfd.Nodes.Count == 0)
                    throw new ArgumentException("Invalid node id " + nodeId);
            }
            else
            {
                throw new ArgumentException("Invalid flow id " + flowId);
            }

            return node;
        }
        /// <summary>
        /// Node ids are unique only within a flow (compound key flowid plus nodeid), so every node
        /// of the flow is loaded once and used both for the lookup and for the next free id.
        /// </summary>
        public int InsertWorkflowNode(int flowid, string nodeNameOrId, int beforeOrAfter, bool yesOrNo, string newNodeName, string userOrGroupName, string desc)
        {
            // Inserts a user node before (beforeOrAfter 0) or after (else) the node named or numbered nodeNameOrId of a running
            // workflow; after a condition node into its yes or no branch. Returns the new node's id, -1 when there is no such node.
            XPCollection<workflowactivedoc> nodes = new XPCollection<workflowactivedoc>(m_arcDbConnection.Session, CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", flowid));
            workflowactivedoc refNode = null;
            int newId = 0;
            foreach (workflowactivedoc n in nodes)
            {
                // The first match wins. nodeNameOrId is compared with the node id as text, and
                // with the node name ignoring case.
                if (refNode == null && (n.CompoundKey1.wf_nodeid.ToString() == nodeNameOrId || string.Equals(n.wf_name, nodeNameOrId, StringComparison.OrdinalIgnoreCase)))
                    refNode = n;
                // The new id is one above the highest existing id; for nodes 0, 1 and 5 it becomes
                // 6.
                newId = Math.Max(newId, n.CompoundKey1.wf_nodeid + 1);
            }
            if (refNode == null)
                return -1;

            // The node links are the twenty properties wf_succ_0 to wf_succ_19, reached by
            // reflection so they can be read and written by index. -1 marks an unused slot.
            var succ = Enumerable.Range(0, 20).Select(i => typeof(workflowactivedoc).GetProperty("wf_succ_" + i)).ToArray();
            workflowactivedoc newNode = new workflowactivedoc(m_arcDbConnection.Session);
            newNode.CompoundKey1 = new workflowactivedoc.CompoundKey1Struct { wf_flowid = flowid, wf_nodeid = newId };
            newNode.wf_flow_name = refNode.wf_flow_name;
            newNode.wf_eloobjid = refNode.wf_eloobjid;
            newNode.wf_name = newNodeName;
            newNode.wf_comment = desc;
            // With no user or group name the department is -1. An unknown name also gives -1,
            // because LookupUserName returns -1 when it finds nothing.
            newNode.wf_department = string.IsNullOrEmpty(userOrGroupName) ? -1 : LookupUserName(userOrGroupName);
            foreach (var p in succ)
                p.SetValue(newNode, -1);

            if (beforeOrAfter == 0)
            {
                // the node's predecessors lead to the new node, the new node to the node
                foreach (workflowactivedoc n in nodes)
                    foreach (var p in succ.Where(p => (int)p.GetValue(n) == refNode.CompoundKey1.wf_nodeid))
                    {
                        p.SetValue(n, newId);
                        n.Save();
                    }
                succ[0].SetValue(newNode, refNode.CompoundKey1.wf_nodeid);
            }
            else
            {
                // the new node takes over the node's successors (of a condition node only the yes or the no one)
                int first = 0, last = 19;
                // For a condition node, slot 0 is the yes branch and slot 1 the no branch. Only
                // that one slot is moved; for any other node type all twenty are.
                if ((WorkflowNodeType)refNode.wf_node_type == WorkflowNodeType.Condition)
                    first = last = yesOrNo ? 0 : 1;
                for (int i = first; i <= last; i++)
                {
                    // Slots are copied to the new node starting at index 0. For a condition node's
                    // no branch (first = last = 1), refNode.wf_succ_1 moves to newNode.wf_succ_0,
                    // then refNode.wf_succ_1 is set to newId.
                    succ[i - first].SetValue(newNode, succ[i].GetValue(refNode));
                    succ[i].SetValue(refNode, -1);
                }
                succ[first].SetValue(refNode, newId);
                refNode.Save();
            }
            // The new node is saved last, after the links pointing to it have been saved.
            newNode.Save();
            return newId;
        }
        /// <summary>
        /// Logs in with the configuration already held by the wrapper.
        /// </summary>
        public void Login()
        {
            Login(m_ixConfig);
        }
        public void Login(IELOIXConfig config)
        {
            Login(config, false);
        }
        /// <summary>
        /// The first config passed in becomes m_ixConfig and loads the custom options. Later calls
        /// authenticate with the new config's credentials but keep the stored config.
        /// </summary>
        public void Login(IELOIXConfig config, bool initInitialSeed)
        {
            // This is a process-wide XPO setting: loading an object whose referenced row is
            // missing no longer throws, and that holds for every session.
            DevExpress.Xpo.Session.GlobalSuppressExceptionOnReferredObjectAbsentInDataStore = true;
            if (m_ixConfig == null)
            {
                m_ixConfig = config;
                LoadCustomOptions();
            }
            Init(true);
            
            // Matches the login name against either username or prop1, both ignoring case.
            var c = CriteriaOperator.Parse("lower(username) = ? or lower(prop1) = ?", config.UserName.ToLower(), config.UserName.ToLower());
            var user = m_userDbConnection.Session.FindObject<userdata>(c);

            if (!String.IsNullOrEmpty(config.RunAs))
            {
                // The RunAs user is only checked to exist; nothing from it is stored here.
                var runAsCriteria = CriteriaOperator.Parse("lower(username) = ? or lower(prop1) = ?", config.RunAs.ToLower(), config.RunAs.ToLower());
                var runAsUser = m_userDbConnection.Session.FindObject<userdata>(runAsCriteria);
                if (runAsUser == null)
                    throw new Exception("Cannot find runas user " + config.RunAs);
            }

            bool success = false;
            if (user != null)
            {
                if (config.UseSSO)
                {
                    success = true;
                }
                else
                {
                    // Without SSO, the stored userpwd hash is checked against the plain password
                    // given in the config.
                    success = VerifyUserPassword(user.userpwd, config.Password);
                }
            }

            // With SSO, success depends only on the user being found; no password is checked.
            if (config.UseSSO) success = user != null;
            if (!success)
                throw new Exception("Error while logging in user " + config.UserName);
            if (user != null)
            {
                m_activeUserId = user.userid;
                m_activeUserName = user.username;
            }


            // The archive session is created only once. Later logins reuse it even if the config
            // names a different archive.
            if (m_arcDbConnection == null)
            {
                string connectionString = null;
                string csEloAMConnectionString = null;

                if (config is ELOIXConfigXpo)
                {
                    connectionString = ((ELOIXConfigXpo)config).ConnectionStringArchive;
                    csEloAMConnectionString = ((ELOIXConfigXpo)config).ConnectionStringAccessManager;
                }

                // When there is no Access Manager connection string, IndexServerURL is used in its
                // place as the connection string template.
                if (string.IsNullOrEmpty(csEloAMConnectionString))
                {
                    csEloAMConnectionString = config.IndexServerURL;
                }

                if (string.IsNullOrEmpty(connectionString))
                {
                    // no connection string for archive given, we are in the one-IxAdmin-multiple-archives legacy world
                    // => create connection string to first database in given list
                    IList<string> archiveNames = GetArchiveNames();

                    // If no archive names come back, connectionString stays empty.
                    if (archiveNames.Count > 0)
                    {
                        string dbName = archiveNames[0];

                        // adjust connection string replacing initial catalog
                        string[] elems = csEloAMConnectionString.Split(';');
                        for (int i = 0; i < elems.Length; i++)
                        {
                            // Only the first part starting with "initial c" is replaced. For
                            // example, with "Data Source=srv;Initial Catalog=eloam" and first
                            // archive "Archiv1", the result is "Data Source=srv;Initial
                            // Catalog=Archiv1".
                            if (elems[i].TrimStart().StartsWith("initial c", StringComparison.OrdinalIgnoreCase))
                            {
                                elems[i] = "Initial Catalog=" + dbName;
                                break;
                            }
                        }

                        connectionString = String.Join(";", elems);
                    }
                }

                List<Type> types = new List<Type>(GetArchivePersistentTypes());

                // SchemaUpdateMode.None means opening the session changes no tables; schema
                // changes come only from the Ensure*Schema helpers.
                m_arcDbConnection = XpoHelper.GetSessionHandle(connectionString, types.ToArray(), SchemaUpdateMode.None);

                InitArchive(true);
            }
        }
        /// <summary>
        /// Clears only the active user; the database sessions stay open.
        /// </summary>
        public void Logout()
        {
            m_activeUserId = 0;
            m_activeUserName = null;
        }
        /// <summary>
        /// Returns an empty string, not null, when no user has that id.
        /// </summary>
        public string LookupUserID(int userID)
        {
            Session sess = m_userDbConnection;
            var obj = sess.GetObjectByKey<userdata>(userID);
            if (obj != null)
                return obj.username;
            else
                return string.Empty;
        }
        /// <summary>
        /// Returns -1 when the mask can't be resolved.
        /// </summary>
        public int LookupMaskName(string maskName)
        {
            var mask = getMaskById(maskName);
            if (mask != null)
                return mask.maskno;
            else
                return -1;

        }

        public string LookupMaskNumber(int maskNumber)
        {
            // The number is passed to getMaskById as text. Returns an empty string when the mask
            // can't be resolved.
            var mask = getMaskById(maskNumber.ToString());
            if (mask != null)
                return mask.maskname;
            else
                return string.Empty;
        }

        /// <summary>
        /// Counts objects of the mask whose objtype is 254 or higher. Unless includeDeleted is set,
        /// only rows with objstatus 0 are counted.
        /// </summary>
        public int CountDocumentsByMask(string maskNameOrIdOrGuid, bool includeDeleted = false)
        {
            if (String.IsNullOrWhiteSpace(maskNameOrIdOrGuid)) throw new ArgumentException("maskNameOrIdOrGuid parameter must not be empty", "maskNameOrIdOrGuid");

            var mask = getMaskById(maskNameOrIdOrGuid);
            if (mask == null) throw new ArgumentException("Document mask '" + maskNameOrIdOrGuid + "' could not be resolved.", "maskNameOrIdOrGuid");

            var whereClauses = new List<CriteriaOperator>
            {
                CriteriaOperator.Parse("objmask = ?", mask.maskno),
                CriteriaOperator.Parse("objtype >= ?", 254)
            };
            if (!includeDeleted) whereClauses.Add(CriteriaOperator.Parse("objstatus = ?", 0 /*active*/));

            var countResult = m_arcDbConnection.Session.Evaluate(typeof (objekte), CriteriaOperator.Parse("Count()"), CriteriaOperator.And(whereClauses.ToArray()));
            // A null Evaluate result is counted as 0.
            return Convert.ToInt32(countResult ?? 0);
        }

        /// <summary>
        /// Walks arcPath one level at a time from startParent (the object with id 1 when none is
        /// given). At each level it looks for an active child with the element as short name, and
        /// when create is set it adds missing folders. Returns the GUID of the last element, or
        /// null when a level is missing and create is false.
        /// </summary>
        public override string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder, string arcIndex, string startParent, bool folderCheck)
        {
            if (String.IsNullOrEmpty(startParent))
            {
                startParent = "1";
            }

            string result = null;
            var parentObj = getObjById(startParent);

            if (parentObj == null)
                throw new ArgumentException("Invalid start parent id " + startParent);

            // Element 0 is skipped, so the path must begin with the delimiter. With delimiter "/",
            // the path "/Sales/North" splits into "", "Sales" and "North", and only the last two
            // are looked up. A path without any delimiter returns null.
            string[] pathElems = arcPath.Split(new[] { delimiter }, StringSplitOptions.None);

            for (int i = 1; i < pathElems.Length; i++)
            {
                string shortName = pathElems[i].Trim();
                bool isLeaf = (i + 1 == pathElems.Length);

                if (String.IsNullOrEmpty(shortName))
                {
                    // An empty path element is looked up, and created, under the short name
                    // "<empty>".
                    shortName = "<empty>";
                }

                var c1 = CriteriaOperator.Parse("objshort = ?", shortName);
                // The child must hang below the current parent through a relation with relstatus
                // 0, so a plain name match elsewhere in the tree doesn't count.
                var c2 = CriteriaOperator.Parse("[<relation>][^.objid = CompoundKey1.objectid And CompoundKey1.parentid = ? And relstatus = 0]", parentObj.objid);
                var c3 = CriteriaOperator.Parse("objstatus = ?", 0 /*active*/);

                var obj = parentObj.Session.FindObject<objekte>(CriteriaOperator.And(c1, c2, c3));

                if (obj == null && !create)
                {
                    return null;
                }

                if (obj == null)
                {
                    var newNode = CreateNode(parentObj.objid.ToString());
                    newNode.MaskGUID = m_defaultFolderMaskId;
                    newNode.ShortName = shortName;

                    // A new folder's type is one more than its parent's, except below a parent of
                    // type 9999, where it becomes 1.
                    if (parentObj.objtype == 9999)
                        newNode.Type = 1;
                    else
                        newNode.Type = parentObj.objtype + 1;

                    // The written record becomes the parent of the next level, so deeper missing
                    // levels are created below it in the same pass.
                    parentObj = WriteNodeInternal(newNode, null, false).ObjectRecord;
                }
                else
                {
                    parentObj = obj;
                }

                if (isLeaf)
                {
                    result = parentObj.objguid;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches only username, ignoring case, unlike Login, which also accepts prop1. Returns -1
        /// when the user isn't found.
        /// </summary>
        public int LookupUserName(string userName)
        {
            Session sess = m_userDbConnection;
            var user = sess.FindObject<userdata>(CriteriaOperator.Parse("lower(username) = ?", userName.ToLower()));
            if (user != null)
                return user.userid;
            else
                return -1;
        }
        public void MoveReference(string objectId, string oldParentId, string newParentId, int manSortIndex)
        {
            // New reference at its manual sort position, then the old one removed
            CreateReference(objectId, newParentId);
            // The reference created just above is read back so that its ordinal can be set to the
            // manual sort position. The old reference is deleted only after that.
            relation rel = getRelation(objectId, newParentId);
            rel.ordinal = manSortIndex;
            rel.Save();
            DeleteReference(objectId, oldParentId);
        }
        /// <summary>
        /// Moves the reference with sort position 0.
        /// </summary>
        public void MoveReference(string objectId, string oldParentId, string newParentId)
        {
            MoveReference(objectId, oldParentId, newParentId, 0);
        }
        public ELOMapData ReadMap(string domainName, string id)
        {
            if (String.IsNullOrEmpty(domainName)) throw new ArgumentException("DomainName parameter must not be empty");
            if (String.IsNullOrEmpty(id)) throw new ArgumentException("Id parameter must not be empty");

            // Map data lives in two tables per domain, maphead_<domain> and map_<domain>. The
            // entries are read from map_<domain>, filtered by mapid.
            Session sess = m_arcDbConnection.Connection.Session;
            ELOMapData result = new ELOMapData(domainName, id);

            string mapTableName = "maphead_" + domainName;
            string mapDetailTableName = "map_" + domainName;

            var criteria = CriteriaOperator.Parse("mapid = ?", id);

            var mapClassInfo = m_arcDbConnection.Connection.DataTableClasses.ContainsKey(mapTableName) ? m_arcDbConnection.Connection.DataTableClasses[mapTableName] : null;
            var mapDetailClassInfo = m_arcDbConnection.Connection.DataTableClasses.ContainsKey(mapDetailTableName) ? m_arcDbConnection.Connection.DataTableClasses[mapDetailTableName] : null;

            XPCollection entries = new XPCollection(sess, mapDetailClassInfo, criteria);

            foreach (XpoDataTableObject entry in entries)
            {
                string key = entry.GetMemberValue("mapkey") as string;
                byte[] blob = entry.GetMemberValue("mapblob") as byte[];
                string contentType = entry.GetMemberValue("mapcontenttype") as string;
                string val = entry.GetMemberValue("mapvalue") as string;

                // A non-empty blob takes precedence over the text value. The last argument to
                // SetValue tells which one was stored.
                if (blob != null && blob.Length > 0)
                    result.SetValue(key, blob, contentType, true);
                else
                    result.SetValue(key, val, contentType, false);
            }

            return result;
        }

        private aspects getAspectById(string aspectIdOrGuid, Session session = null)
        {
            return getAspectById(new IdNameGuid(aspectIdOrGuid), session);
        }

        /// <summary>
        /// Resolves in a fixed order: GUID first, then numeric id (primary key), then name. Returns
        /// null for a null or empty identifier. Without an explicit session it uses the archive
        /// session.
        /// </summary>
        private aspects getAspectById(IdNameGuid guidOrId, Session session = null)
        {
            if (guidOrId == null || guidOrId.IsEmpty) return null;
            if (session == null) session = m_arcDbConnection.Session;

            if (guidOrId.HasGUID) return session.FindObject<aspects>(CriteriaOperator.Parse("guid = ?", guidOrId.GUID));
            else if (guidOrId.HasID) return session.GetObjectByKey<aspects>(guidOrId.ID.Value);
            else if (guidOrId.HasName) return session.FindObject<aspects>(CriteriaOperator.Parse("name = ?", guidOrId.Name));
            else return null;
        }

        /// <summary>
        /// Fixed subtypes, compared ignoring case, map to fixed line types. Any other subtype, or
        /// none, gives the stored line type plus 3000; stored 2 becomes 3002.
        /// </summary>
        private static AspectLineType ResolveAspectLineType(int storedLineType, string subType)
        {
            if (!string.IsNullOrWhiteSpace(subType))
            {
                if (string.Equals(subType, "elo.base.Mail", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)30000;

                if (string.Equals(subType, "elo.base.Url", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)300001;

                if (string.Equals(subType, "elo.base.LongText", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)300002;

                if (string.Equals(subType, "elo.base.FixedPointNumber", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)40000;

                if (string.Equals(subType, "elo.base.Choice", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)50000;

                if (string.Equals(subType, "elo.base.Checkbox", StringComparison.OrdinalIgnoreCase))
                    return (AspectLineType)50001;
            }

            return (AspectLineType)(storedLineType + 3000);
        }

        private static string GetAspectValueColumnName(string lineKey)
        {
            return ELOIndexServerBS.ELOTools.EscapeFieldName(lineKey ?? string.Empty, "I_").ToLowerInvariant();
        }

        /// <summary>
        /// Takes 3000 off before resolving again, so the round trip keeps the type. A line read as
        /// 3005 with no subtype resolves to (3005 - 3000) + 3000 = 3005, and a known subtype
        /// resolves to its fixed type once more.
        /// </summary>
        private static System.Type GetAspectValueColumnType(AspectLineType lineType, string subType, out string sqlType)
        {
            sqlType = null;

            var resolved = ResolveAspectLineType((int)lineType - 3000, subType);
            switch (resolved)
            {
                case AspectLineType.ALTBOOL:
                case AspectLineType.ALTMULTICHOICE:
                    return typeof(int);
                case AspectLineType.ALTDATE:
                case AspectLineType.ALTNUMBER:
                    // Dates and numbers are both stored as double, with the SQL type "double
                    // precision" set explicitly.
                    sqlType = "double precision";
                    return typeof(double);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Every aspect table starts with an auto-increment primary key oid and fixed columns for
        /// object, association, ordinal, region, mask and timestamp. Then comes one value column
        /// per aspect line, named from its escaped, lower-case key.
        /// </summary>
        private static System.Data.DataTable BuildAspectDataTable(string tableName, IEnumerable<ELOIndexServerBS.Objects.ELOAspectLine> lines)
        {
            var table = new System.Data.DataTable(tableName);

            var oidColumn = table.Columns.Add("oid", typeof(int));
            oidColumn.AutoIncrement = true;
            oidColumn.AutoIncrementSeed = 1;
            oidColumn.AutoIncrementStep = 1;

            table.Columns.Add("objid", typeof(int));
            table.Columns.Add("assoc", typeof(string)).ExtendedProperties["MaxLength"] = 128;
            table.Columns.Add("ordinal", typeof(int));
            table.Columns.Add("regionobjid", typeof(int));
            table.Columns.Add("maskid", typeof(int));
            table.Columns.Add("tstamp", typeof(string)).ExtendedProperties["MaxLength"] = 20;

            foreach (var line in lines ?? Enumerable.Empty<ELOIndexServerBS.Objects.ELOAspectLine>())
            {
                string sqlType;
                var columnType = GetAspectValueColumnType(line.Type, line.SubType, out sqlType);
                var col = table.Columns.Add(GetAspectValueColumnName(line.Key), columnType);

                if (columnType == typeof(string))
                {
                    // Text columns use the line's MaxTextLength and fall back to 255 when it is
                    // zero or less. ALTGROUP lines are always limited to 40.
                    var maxLength = line.MaxTextLength > 0 ? line.MaxTextLength : 255;
                    if (line.Type == AspectLineType.ALTGROUP)
                        maxLength = 40;

                    col.ExtendedProperties["MaxLength"] = maxLength;
                }

                if (!string.IsNullOrEmpty(sqlType))
                    col.ExtendedProperties["SqlType"] = sqlType;
            }

            table.PrimaryKey = new[] { table.Columns["oid"] };
            return table;
        }

        /// <summary>
        /// Aspects that are null or have a negative Id get no table. Lines are ordered by key, so
        /// the column order is the same on every call.
        /// </summary>
        private void EnsureAspectDataTable(ELOIndexServerBS.Objects.ELOAspect aspect)
        {
            if (aspect == null || aspect.Id < 0)
                return;

            var table = BuildAspectDataTable(aspect.GetTableName(), aspect.Lines.Values.OrderBy(i => i.Key));
            m_arcDbConnection.Connection.AddTable(table);
        }

        /// <summary>
        /// Rebuilds an ELOAspect from the aspects row and its aspectlines rows, then registers its
        /// data table through the overload above.
        /// </summary>
        private void EnsureAspectDataTable(aspects aspectEntity, Session session = null)
        {
            if (aspectEntity == null)
                return;

            if (session == null)
                session = m_arcDbConnection.Session;

            var aspect = new ELOIndexServerBS.Objects.ELOAspect(null, null)
            {
                Id = aspectEntity.id,
                Name = aspectEntity.name,
                Guid = aspectEntity.guid,
                LockId = aspectEntity.lockid,
                TranslationKey = aspectEntity.translationkey,
                Deleted = aspectEntity.status != 0,
                PackageName = aspectEntity.packagename
            };

            var lines = new XPCollection<aspectlines>(session, CriteriaOperator.Parse("CompoundKey1.aspectid = ?", aspectEntity.id));
            foreach (var line in lines)
            {
                var item = new ELOIndexServerBS.Objects.ELOAspectLine(null)
                {
                    Key = line.CompoundKey1.linekey,
                    Type = ResolveAspectLineType(line.CompoundKey1.linetype, line.subtype),
                    SubType = line.subtype,
                    ExternalData = line.lineext,
                    DefaultValue = line.linedefault,
                    NameTranslationKey = line.linenametrkey,
                    Comment = line.linecomment,
                    CommentTranslationKey = line.linecommenttrkey,
                    DynamicKeywordingReference = line.dynkeywordreference,
                    MaxTextLength = line.maxtextlength
                };

                // allowedrefmaskids is a comma-separated list of mask ids. Empty entries are
                // dropped, and int.Parse throws on any entry that isn't numeric.
                if (!String.IsNullOrWhiteSpace(line.allowedrefmaskids))
                {
                    item.AllowedMaskIdsForKeywordingRelation = line.allowedrefmaskids
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(int.Parse)
                        .ToList();
                }

                // Assigning by key means that a later line with the same key replaces the earlier
                // one.
                aspect.Lines[item.Key] = item;
            }

            EnsureAspectDataTable(aspect);
        }
    }
}
