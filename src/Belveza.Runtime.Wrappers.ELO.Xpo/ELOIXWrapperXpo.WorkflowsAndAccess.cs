/*
 * Reads and writes archive records through XPO sessions: public download entries, child counts,
 * object relations, postbox files, workflow diagrams, group membership and sord types. Most public
 * methods first resolve an identifier string with getObjById or getUser, then query or save
 * entities on m_arcDbConnection.Session, or on m_userDbConnection.Session for user relations.
 * Workflow diagrams are built by finding a workflowhead row, loading its node rows sorted by node
 * id, copying columns onto ELOWorkflowDiagram and ELOWorkflowNode by reflection through
 * ELODBFieldAttribute mappings, and turning the wf_succ_ columns into edges. Sord types combine an
 * internal list, loaded once and cached in m_internalSordTypes, with database rows that replace
 * internal entries of the same ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using DevExpress.Xpo;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using System.Data;
using System.Reflection;
using DevExpress.Data.Filtering;
using System.IO;
using Newtonsoft.Json;

using System.Text.Json;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        #region IELOIXWrapper Members


        /// <summary>
        /// Builds one publicdownloads row from the options. ObjId must name an existing object.
        /// DocId may be numeric, and is then stored as given, or an object identifier, and then
        /// that object's document is used. The object named by DocId also becomes the target object
        /// when ObjId is blank. The saved row's fields are copied into the returned
        /// ELOPublicDownload.
        /// </summary>
        public ELOPublicDownload RegisterPublicDownload(ELOPublicDownloadOptions download)
        {
            if (download == null)
                throw new ArgumentNullException(nameof(download));

            // The entity is created on the archive session and only persisted by the Save call
            // further down.
            Session session = m_arcDbConnection.Session;
            publicdownloads entity = new publicdownloads(session);

            objekte obj = null;
            int docID = 0;

            if (!string.IsNullOrWhiteSpace(download.ObjId))
            {
                obj = getObjById(download.ObjId, session);
                if (obj == null)
                    throw new ArgumentException("Invalid object id " + download.ObjId, nameof(download));
                entity.objid = obj.objid;
            }

            if (!string.IsNullOrWhiteSpace(download.DocId))
            {
                // A numeric DocId such as "123" is stored directly as docid 123, and no elodmdocs
                // row is looked up here.
                if (int.TryParse(download.DocId, out docID))
                {
                    entity.docid = docID;
                }
                else
                {
                    //GUID?
                    objekte objDoc = getObjById(download.DocId, session);
                    // A non-numeric DocId is resolved as an object. An ObjId that was given still
                    // wins for objid, and only the document id is taken from this object.
                    if (objDoc != null)
                    {
                        entity.docid = objDoc.objdoc;
                        if (obj == null)
                        {
                            obj = objDoc;
                            entity.objid = objDoc.objid;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Invalid document id " + download.DocId, nameof(download));
                    }
                }
            }

            // Falls back to the object's current document when no positive doc id was set, for
            // example when only ObjId was given.
            if (entity.docid <= 0 && obj != null)
                entity.docid = obj.objdoc;

            // Loads the object by key when objid is set on the entity but no object was loaded
            // above, so the file name step can still use it.
            if (obj == null && entity.objid > 0)
                obj = session.GetObjectByKey<objekte>(entity.objid);

            // A fresh random GUID, encoded by ELOTools, becomes the download key returned in
            // result.GUID.
            entity.guid = ELOTools.EncodeGuid(Guid.NewGuid());
            entity.tstamp = ELOTimestamp.Now().ToUTCTimestamp();
            entity.expiration = download.InnerOptions.expiration;
            entity.remaining = download.Remaining;
            entity.userid = m_activeUserId;
            entity.acode = download.ContentDispositionAttachment ? "attachment" : "inline";

            // The file name is only set when it is requested and an object is known; otherwise
            // fname keeps its default.
            if (download.FileNameFromSordName && obj != null)
            {
                string ext = null;
                if (entity.docid > 0)
                {
                    elodmdocs doc = session.GetObjectByKey<elodmdocs>(entity.docid);
                    ext = doc?.ext;
                    // Normalises the stored extension to a leading dot, for example "pdf" becomes
                    // ".pdf". A missing document row leaves ext null, and then nothing is
                    // appended.
                    if (!string.IsNullOrEmpty(ext) && !ext.StartsWith("."))
                        ext = "." + ext;
                }

                entity.fname = obj.objshort;
                // Appends the extension only if the name does not already end with it, ignoring
                // case. "Report" becomes "Report.pdf", while "Report.PDF" stays as it is.
                if (!string.IsNullOrEmpty(ext) && !entity.fname.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    entity.fname += ext;
                }
            }

            entity.Save();

            ELOPublicDownload result = new ELOPublicDownload(new PublicDownload());
            result.ObjId = entity.objid;
            result.DocId = entity.docid;
            result.AttachmentCode = entity.acode;
            result.GUID = entity.guid;
            result.Expiration = entity.expiration;
            result.FileName = entity.fname;
            result.UserId = entity.userid;

            return result;
        }

        /// <summary>
        /// Counts the active relations (relstatus 0) in which the object is the parent and stores
        /// that number in objchildcount.
        /// </summary>
        public void RefreshChildCount(string objGuid)
        {
            objekte obj = getObjById(objGuid, null);
            CriteriaOperator paramIds = CriteriaOperator.Parse("CompoundKey1.parentid = ? And relstatus = 0", obj.objid);
            // Session.Evaluate returns an untyped aggregate. Any result that is not an int, such
            // as null, is stored as 0.
            object count = m_arcDbConnection.Session.Evaluate(typeof(relation), CriteriaOperator.Parse("Count()"), paramIds);
            if (count is int)
                obj.objchildcount = (int)count;
            else
                obj.objchildcount = 0;
            obj.Save();
        }

        /// <summary>
        /// Deletes depth-first, so each child subtree is removed before its parent. The visited set
        /// stops cycles and stops an object that is linked under several parents from being deleted
        /// twice.
        /// </summary>
        private void DeleteObjectRecursiveInternal(objekte obj, bool deleteFinally, HashSet<int> visited)
        {
            if (!visited.Add(obj.objid))
                return;

            // Relations that point back to the object itself are filtered out, so an object listed
            // as its own child is not recursed into.
            var relations = new XPCollection<relation>(obj.Session,CriteriaOperator.Parse("CompoundKey1.parentid = ? And relstatus = 0",obj))
                .Cast<relation>()
                .Where(x => x.CompoundKey1.objectid != null && x.CompoundKey1.objectid.objid != obj.objid)
                .ToArray();

            foreach (relation rel in relations)
            {
                DeleteObjectRecursiveInternal(rel.CompoundKey1.objectid, deleteFinally, visited);
            }

            DeleteObjectEntity(obj.Session, obj, deleteFinally);
        }

        /// <summary>
        /// Sets relmain to 1 only on the active relation to the object's current objparent and to 0
        /// on every other active relation. If the parent changed, it then retires the relation to
        /// the previous parent by setting relstatus 1 and a delete date. All rows touched in one
        /// call share one timestamp.
        /// </summary>
        private void SynchronizeMainRelationState(objekte obj, objekte previousParent)
        {
            if (obj == null)
                return;

            String tstamp = ELOTimestamp.Now().ToUTCTimestamp();
            var relations = new XPCollection<relation>(obj.Session,CriteriaOperator.Parse("CompoundKey1.objectid = ? And relstatus = 0",obj))
                .Cast<relation>()
                .ToArray();
            int? currentParentId = obj.objparent?.objid;
            int? previousParentId = previousParent?.objid;
            // Parents are compared by id. Two instances of the same parent therefore count as no
            // change, and so does null before and null after.
            bool hasParentChange = previousParentId != currentParentId;

            foreach (relation rel in relations)
            {
                // With objparent id 42, the relation from parent 42 expects relmain 1 and a
                // relation from parent 7 expects 0. An object with no parent expects 0 everywhere.
                int expectedMain = currentParentId != null && rel.CompoundKey1.parentid != null && rel.CompoundKey1.parentid.objid == currentParentId.Value ? 1 : 0;
                // Only relations whose flag differs are saved, so unchanged rows keep their old
                // timestamps.
                if (rel.relmain != expectedMain)
                {
                    rel.relmain = expectedMain;
                    rel.reltstamp = tstamp;
                    rel.reltstampsync = tstamp;
                    rel.Save();
                }
            }

            // When there was no previous parent, there is no old relation to retire.
            if (hasParentChange && previousParent != null)
            {
                relation oldRelation = obj.Session.FindObject<relation>(CriteriaOperator.Parse("CompoundKey1.objectid = ? And CompoundKey1.parentid = ? And relstatus = 0", obj, previousParent));
                if (oldRelation != null)
                {
                    oldRelation.relmain = 0;
                    oldRelation.relstatus = 1;
                    oldRelation.reldeletedate = getCurrentEloDate();
                    oldRelation.reltstamp = tstamp;
                    oldRelation.reltstampsync = tstamp;
                    oldRelation.Save();
                }
            }
        }

        /// <summary>
        /// Recounts the children of up to two parents. The second one is skipped when it has the
        /// same id as the first, so the same parent is not recounted twice.
        /// </summary>
        private void RefreshParentChildCounts(objekte firstParent, objekte secondParent)
        {
            if (firstParent != null)
            {
                RefreshChildCount(firstParent.objguid);
            }

            if (secondParent != null && (firstParent == null || firstParent.objid != secondParent.objid))
            {
                RefreshChildCount(secondParent.objguid);
            }
        }


        /// <summary>
        /// Find by index (mask and index mask values)
        /// </summary>
        /// <param name="indexFieldName"></param>
        /// <param name="indexData"></param>
        /// <returns></returns>
        public string[] FindIdsByIndex(string[] indexFieldName, string[] indexData, string maskName)
        {
            // Searches both folders and documents.
            return FindIdsByIndex(indexFieldName, indexData, maskName, true, true);
        }

        /// <summary>
        /// Pairs field names with values by position, so indexData must be at least as long as
        /// indexFieldName. If either array is null, the search uses only the mask and the folder
        /// and document flags.
        /// </summary>
        public string[] FindIdsByIndex(string[] indexFieldName, string[] indexData, string maskName, bool findFolder, bool findDocuments)
        {
            List<string> ids = new List<string>();

            Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOFindOptions findRequest = new ELOFindOptions();
            findRequest.MaskID = maskName;
            if (indexFieldName != null && indexData != null)
            {
                for (int idx = 0; idx < indexFieldName.Length; idx++)
                {
                    findRequest.SetKeyCriteria(indexFieldName[idx], indexData[idx]);
                }
            }
            findRequest.IncludeFolders = findFolder;
            findRequest.IncludeDocuments = findDocuments;


            // The GUIDs are copied out before the find result is disposed at the end of the using
            // block.
            using(ELOFindResult result = FindFirstSords(findRequest))
            {
                foreach (var item in result.Nodes) { 
                        ids.Add(item.GUID);
                    }
            }
            
            return ids.ToArray();
        }

        /// <summary>
        /// Returns the access rights of a user on the given object.
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="guidObject"></param>
        /// <returns></returns>
        public ELOAccessResult HasAccess(ELOUserInfo userInfo, string guidObject)
        {
            // Wraps the single user in an array, so the array result always has exactly one entry.
            ELOAccessResult[] result = HasAccess(new ELOUserInfo[] { userInfo }, guidObject);
            return result[0];
        }

        /// <summary>
        /// Parses the object's ACL string and, for each user, joins the rights of every entry whose
        /// UserID is the user's own id or one of the user's group ids. An unknown object gives an
        /// empty ACL, and then every flag is false.
        /// </summary>
        public ELOAccessResult[] HasAccess(ELOUserInfo[] userInfoArr, string guidObject)
        {
            ELOAccessResult[] result = new ELOAccessResult[userInfoArr.Length];
            objekte obj = getObjById(guidObject, null);
            var acl = new Belveza.DMS.EloNativeClient.ELO.Security.EloACL(obj?.objacl ?? string.Empty);

            for (int idx = 0; idx < result.Length; idx++)
            {
                // the rights of the entries naming the user or one of its groups
                ELOUserInfo userInfo = userInfoArr[idx];
                // GroupList is used when it is present; otherwise the groups are resolved from the
                // user id. The user's own id is added afterwards in any case.
                HashSet<int> principalIds = new HashSet<int>(userInfo.GroupList ?? ResolveUserGroupIds(userInfo.ID));
                principalIds.Add(userInfo.ID);
                // Rights from several entries are concatenated and upper-cased. A user entry "r"
                // plus a group entry "RW" gives "RRW", so ReadAccess and WriteAccess are true and
                // the other flags are false.
                string rights = string.Concat(acl.Where(ace => principalIds.Contains(ace.UserID)).Select(ace => ace.Rights)).ToUpperInvariant();

                result[idx] = new ELOAccessResult()
                {
                    DeleteAccess = rights.Contains('D'),
                    EditDocAccess = rights.Contains('E'),
                    ListAccess = rights.Contains('L'),
                    ReadAccess = rights.Contains('R'),
                    WriteAccess = rights.Contains('W'),
                    UserInfo = userInfo
                };
            }

            return result;
        }

        /// <summary>
        /// Resolves the user name to a user row and delegates to the id-based overload, so an
        /// unknown name fails before the file is opened.
        /// </summary>
        public void SendToPostbox(string userName, string fileName, string altFileName = null, bool deleteFile = false)
        {
            var user = getUser(userName);
            if (user == null)
                throw new ArgumentException("Unknown user " + userName);
            SendToPostbox(user.userid, fileName, altFileName, deleteFile);
        }

        /// <summary>
        /// The postbox copy takes the file's own name unless altFileName is given, and it keeps the
        /// source's last write time.
        /// </summary>
        public void SendToPostbox(int userId, string fileName, string altFileName = null, bool deleteFile = false)
        {
            using (var stm = File.OpenRead(fileName))
                SendToPostbox(userId, string.IsNullOrEmpty(altFileName) ? Path.GetFileName(fileName) : altFileName, File.GetLastWriteTime(fileName), stm);
            // The file is only deleted after the using block has disposed the read stream, so it
            // is no longer open at that point.
            if (deleteFile)
                File.Delete(fileName);
        }

        /// <summary>
        /// Copies the stream into a file in the user's postbox directory. The directory is created
        /// if needed, and a file with the same name is overwritten by File.Create.
        /// </summary>
        public void SendToPostbox(int userId, string altFileName, DateTime lastWriteTime, System.IO.Stream stm)
        {
            // The user is looked up by passing the numeric id as text to getUser.
            var user = getUser(userId.ToString());
            if (user == null)
                throw new ArgumentException("Unknown user " + userId);
            if (string.IsNullOrEmpty(user.postbox))
                throw new ArgumentException("User " + user.username + " has no postbox");
            Directory.CreateDirectory(user.postbox);
            string postboxFile = Path.Combine(user.postbox, altFileName);
            using (var fs = File.Create(postboxFile))
                stm.CopyTo(fs);
            // The timestamp is set after the writing stream is closed, so the copy itself does not
            // leave the current time on the file.
            File.SetLastWriteTime(postboxFile, lastWriteTime);
        }
        #region WF Methods

        /// <summary>
        /// Returns list of workflow diagrams for given object.
        /// </summary>
        /// <param name="wfType"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public ELOWorkflowTable GetWorkflowTable(WorkflowType wfType, string objectId)
        {
            // Only active and completed instances are tied to an object through wf_eloobjid.
            // Templates, or an object that cannot be resolved, yield an empty table.
            ELOWorkflowTable result = new ELOWorkflowTable();
            // templates belong to no object; instances name theirs in wf_eloobjid
            Type nodeType = wfType == WorkflowType.ActiveWorkflowInstance ? typeof(workflowactivedoc) :
                wfType == WorkflowType.CompletedWorkflowInstance ? typeof(workflowcompletiondoc) : null;
            objekte obj = getObjById(objectId, null);
            if (nodeType == null || obj == null)
                return result;

            List<int> flowIds = new List<int>();
            XPCollection nodes = new XPCollection(m_arcDbConnection.Session, nodeType, CriteriaOperator.Parse("wf_eloobjid = ?", obj.objid));
            foreach (XPLiteObject node in nodes)
            {
                // The collection is untyped, so the compound key and its wf_flowid are read by
                // reflection.
                object key = node.GetMemberValue("CompoundKey1");
                int flowId = (int)key.GetType().GetProperty("wf_flowid").GetValue(key);
                // Nodes of the same flow share a flow id, so each flow is loaded once, in order of
                // first appearance. Nodes of flows 5, 5 and 9 give two diagrams, 5 and 9.
                if (!flowIds.Contains(flowId))
                {
                    flowIds.Add(flowId);
                    result.Add(GetWorkflowDiagram(flowId.ToString(), wfType));
                }
            }
            return result;
        }

        public ELOWorkflowDiagram GetWorkflowDiagram(string flowid)
        {
            // Treats the flow as an active workflow instance.
            return GetWorkflowDiagram(flowid, WorkflowType.ActiveWorkflowInstance);
        }

        public ELOWorkflowDiagram GetWorkflowDiagram(string flowid, WorkflowType wfType)
        {
            return GetWorkflowDiagram(flowid, wfType, null);
        }

        /// <summary>
        /// Loads the head matching the identifier and the workflow type, then the node rows of that
        /// flow, optionally narrowed to one node id. The head's columns fill the diagram, each node
        /// row fills one ELOWorkflowNode, and successor columns become the association matrix.
        /// </summary>
        public ELOWorkflowDiagram GetWorkflowDiagram(string flowid, WorkflowType wfType, string nodeId = null)
        {
            var docFieldMappings = ELODBFieldAttribute.GetAttributes(typeof(ELOWorkflowDiagram));
            var nodeFieldMappings = ELODBFieldAttribute.GetAttributes(typeof(ELOWorkflowNode));
            ELOWorkflowDiagram diagram = new ELOWorkflowDiagram();

            int wftype;
            Type diagramType = null;
            string workflowFlowIdColumnName = null;

            IdNameGuid flowId = new IdNameGuid(flowid);

            if (wfType == WorkflowType.ActiveWorkflowInstance)
            {
                diagramType = typeof(workflowactivedoc);
                // These wftype numbers are compared against workflowhead.wftype to pick the head
                // of the requested kind.
                wftype = 1;
                workflowFlowIdColumnName = "workflowactivedoc_wf_flowid";
            }
            else if (wfType == WorkflowType.CompletedWorkflowInstance)
            {
                diagramType = typeof(workflowcompletiondoc);
                wftype = 2;
            }
            else if (wfType == WorkflowType.WorkflowTemplate)
            {
                diagramType = typeof(workflowtempl);
                wftype = 0;
                workflowFlowIdColumnName = "workflowtempl_wf_flowid";
            }
            else
            {
                throw new ArgumentException("Invalid workflow type " + wfType.ToString());
            }

            // load workflow head
            int wf_flowid = 0;
            workflowhead currentHead = null;
            CriteriaOperator criteria = null;
            bool requireExistingWorkflow = false;
            // Only a GUID identifier requires the head to exist. Ids and names that match no head
            // lead to a diagram without head data.
            if (flowId.HasGUID)
            {
                criteria = CriteriaOperator.Parse("wfguid = ? And wftype = ?",flowId.GUID, wftype);
                requireExistingWorkflow = true;
            }
            else if (flowId.HasID)
                criteria = CriteriaOperator.Parse("wfflowid = ? And wftype = ?", flowId.ID.Value, wftype);
            else if (flowId.HasName)
                criteria = CriteriaOperator.Parse("wfguid = ?", ResolveWorkflowHead(flowid, wfType)?.wfguid);
            currentHead = m_arcDbConnection.Session.FindObject<workflowhead>(criteria);

            // Without a head, wf_flowid stays 0 and the node query below filters on flow id 0.
            if (currentHead == null)
            {
                if (requireExistingWorkflow)
                {
                    throw new ArgumentException("Invalid workflow id " + flowid);
                }
                // no head -> no workflow -> simply no nodes
            }
            else
            {
                diagram.Guid = currentHead.wfguid;
                diagram.ID = currentHead.wfflowid;
                diagram.Type = wfType;
                wf_flowid = currentHead.wfflowid;
            }

            CriteriaOperator filter = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?",wf_flowid);
            if (!string.IsNullOrEmpty(nodeId))
                filter = CriteriaOperator.And(filter, CriteriaOperator.Parse("CompoundKey1.wf_nodeid = ?", nodeId));

            // load nodes
            XPCollection diagramNodes = new XPCollection(m_arcDbConnection.Session, diagramType, filter, new SortProperty("CompoundKey1.wf_nodeid", DevExpress.Xpo.DB.SortingDirection.Ascending));
            int nodeIndex = 0;
            List<KeyValuePair<int, int>> edges = new List<KeyValuePair<int, int>>();
            foreach (XPLiteObject workflowNode in diagramNodes)
            {
                ELOWorkflowNode node = new ELOWorkflowNode();

                object nodeKey = workflowNode.GetMemberValue("CompoundKey1");
                int wf_node_type = (int)(workflowNode.GetMemberValue("wf_node_type"));

                node.FlowId = wf_flowid;
                node.Id = (int)nodeKey.GetType().GetProperty("wf_nodeid").GetValue(nodeKey);

                if (nodeIndex == 0)
                {
                    // update wf id and wf name
                    PropertyInfo wfFlowNameProperty = workflowNode.GetType().GetProperty("wf_flow_name");
                    string wfFlowName = wfFlowNameProperty?.GetValue(workflowNode) as string;
                    if (wfFlowName != null)
                    {
                        diagram.Name = wfFlowName;
                    }

                    PropertyInfo wfEloObjIdProperty = workflowNode.GetType().GetProperty("wf_eloobjid");
                    object wfEloObjectIdRaw = wfEloObjIdProperty?.GetValue(workflowNode);
                    diagram.ObjID = Convert.ToString(wfEloObjectIdRaw) ?? string.Empty;
                }

                // map values
                XPLiteObject[] objArr = new XPLiteObject[] { currentHead, workflowNode };
                object[] targetArr = new object[] { diagram, node };
                for (int sourceIndex = nodeIndex == 0 ? 0 : 1; sourceIndex < objArr.Length; sourceIndex++)
                {
                    object target = targetArr[sourceIndex];
                    XPLiteObject o = objArr[sourceIndex];

                    Dictionary<ELODBFieldAttribute, System.Reflection.PropertyInfo> properties;
                    if (sourceIndex == 0)
                        properties = docFieldMappings;
                    else
                        properties = nodeFieldMappings;

                    foreach (var property in properties)
                    {
                        var targetProperty = property.Value;
                        var attr = property.Key;
                        // Each attribute names a source column. Columns that the source type lacks
                        // are skipped, and the target keeps its value.
                        var column = o.GetType().GetProperty(attr.FieldName);
                        if (column != null)
                        {
                            var value = column.GetValue(o);
                            // Integer dates are converted for DateTime targets. Byte arrays bound
                            // for strings are decoded as UTF-8 with trailing NUL bytes removed, so
                            // "Approve" followed by two zero bytes becomes "Approve".
                            if (value is int && targetProperty.PropertyType.Equals(typeof(DateTime)))
                            {
                                value = ELOTools.ConvertELODate((int?)value);
                            }
                            if (value is byte[] raw && targetProperty.PropertyType == typeof(string))
                                value = Encoding.UTF8.GetString(raw).TrimEnd('\0');
                            targetProperty.SetValue(target, value);
                        }
                    }
                }

                diagram.Nodes.Add(node);

                // collect edges
                for (int idx = 0; idx < 20; idx++)
                {
                    var prop = workflowNode.GetType().GetProperty("wf_succ_" + idx.ToString());
                    var objVal = prop?.GetValue(workflowNode);
                    int nextNodeIdRaw;
                    if (objVal is int && (nextNodeIdRaw = (int)objVal) >= 0)
                    {
                        edges.Add(new KeyValuePair<int, int>(node.Id, nextNodeIdRaw));
                    }
                }
                nodeIndex++;
            }

            // Nodes whose WFNode conversion gives null are dropped before the inner diagram is
            // built.
            WFNode[] arrNodes = diagram.Nodes
                .Select(node => (WFNode)node)
                .Where(node => node != null)
                .ToArray();

            // An edge is kept only if both of its ends are among the loaded nodes. With a nodeId
            // filter, edges to other nodes therefore disappear. Duplicate pairs are removed by
            // Distinct.
            HashSet<int> validNodeIds = new HashSet<int>(arrNodes.Select(node => node.id));
            diagram.InnerDiagram.nodes = arrNodes;
            diagram.InnerDiagram.matrix = new WFNodeMatrix()
            {
                assocs = edges
                    .Where(pair => validNodeIds.Contains(pair.Key) && validNodeIds.Contains(pair.Value))
                    .Distinct()
                    .Select(pair => new WFNodeAssoc()
                    {
                        nodeFrom = pair.Key,
                        nodeTo = pair.Value,
                        type = -3,
                        done = false
                    })
                    .ToArray()
            };

            return diagram;
        }
        /// <summary>
        /// Returns existence of a reference
        /// </summary>
        /// <param name="objId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public bool TestReference(string objId, string parentId)
        {
            // True only when both objects exist and the relation between them is active (relstatus
            // 0).
            bool result = false;
            if (TestObject(objId) && TestObject(parentId))
            {
                relation rel = getRelation(objId, parentId);
                result = rel != null && rel.relstatus == 0;
            }
            return result;
        }

        /// <summary>
        /// Returns existence of a mask
        /// </summary>
        /// <param name="maskNameOrIdOrGuid"></param>
        /// <returns></returns>
        public bool TestMask(string maskNameOrIdOrGuid)
        {
            docmasks mask = getMaskById(maskNameOrIdOrGuid, null);
            if (mask != null)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Returns existence of an object
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public bool TestObject(string objectId)
        {
            objekte obj = getObjById(objectId, null);
            if (obj != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns existence of a user or group
        /// </summary>
        /// <param name="userNameOrIdOrGuid"></param>
        /// <returns></returns>
        public bool TestUser(string userNameOrIdOrGuid)
        {
            eloam.userdata user = getUser(userNameOrIdOrGuid, null);
            if (user != null)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Assigns the active node to the taker by setting wf_department and the in-use date. An
        /// unknown user name throws before anything changes. Without doLock, an existing lock is
        /// left as it is.
        /// </summary>
        public void TakeWorkflowNode(int flowId, int nodeId, string userId = null, bool doLock = false)
        {
            CriteriaOperator criteria = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?  and CompoundKey1.wf_nodeid = ?",flowId, nodeId);            
            workflowactivedoc node = m_arcDbConnection.Session.FindObject<workflowactivedoc>(criteria);
            if (node == null)
                throw new ArgumentException("Invalid node id " + nodeId);
            // the node becomes the taker's (the active user unless another is named); a lock marks it as his alone
            int takerId = string.IsNullOrEmpty(userId) ? m_activeUserId : (getUser(userId, null) ?? throw new ArgumentException("Invalid user " + userId)).userid;
            node.wf_department = takerId;
            node.wf_in_use_date = ELOTools.GetELODateNow();
            if (doLock)
            {
                node.wf_locked = 1;
                node.wf_locked_owner = takerId;
            }
            node.Save();
        }        

        /// <summary>
        /// Returns a string containing the naviagtion path from the given object to the archvie root
        /// </summary>
        /// <param name="guidObject"></param>
        /// <param name="delimiter"></param>
        /// <param name="includeLast"></param>
        /// <returns></returns>
        public string GetArcPathIdList(string guidObject, string delimiter, bool includeLast)
        {
            List<string> ids = new List<string>();
            List<int> usedIds = new List<int>();

            bool first = true;

            objekte obj = getObjById(guidObject,null);
            while (obj != null && obj.objid != 1)
            {
                if (!usedIds.Contains(obj.objid))
                {
                    usedIds.Add(obj.objid);
                }
                else
                {
                    break;
                }

                // On the first step this is true only when includeLast is set; on every later step
                // it is always true.
                if (first & includeLast || !first)
                {
                    ids.Add(obj.objid.ToString());
                }

                obj = obj.objparent;
                first = false;
            }
            ids.Reverse();
            return ids.Count == 0 ? string.Empty : delimiter + string.Join(delimiter,ids.ToArray());
        }

        /// <summary>
        /// Walks the groups breadth-first through userrel rows. Unknown or repeated start names are
        /// skipped. Each active member is returned once, and members with a non-zero userstatus are
        /// skipped and also not expanded. Member groups appear in the result themselves. If G1
        /// holds user U and group G2, and G2 holds V, recursive gives U, G2, V; non-recursive gives
        /// U, G2.
        /// </summary>
        public override ELOUserInfo[] GetGroupMembers(string[] groupNames, bool recursive)
        {
            List<ELOUserInfo> members = new List<ELOUserInfo>();
            HashSet<int> visitedGroups = new HashSet<int>();
            HashSet<int> memberIds = new HashSet<int>();
            Queue<int> groupIds = new Queue<int>();

            foreach (string groupName in groupNames ?? new string[0])
            {
                eloam.userdata group = getUser(groupName, null);
                if (group != null && visitedGroups.Add(group.userid))
                    groupIds.Enqueue(group.userid);
            }

            // members are the users and groups whose relation names the group as parent
            while (groupIds.Count > 0)
            {
                XPCollection<eloam.userrel> rels = new XPCollection<eloam.userrel>(m_userDbConnection.Session,
                    CriteriaOperator.Parse("CompoundKey1.parentid = ?", groupIds.Dequeue()));
                foreach (eloam.userrel rel in rels)
                {
                    eloam.userdata member = getUserById(new IdNameGuid(rel.CompoundKey1.userid.ToString()), null);
                    if (member == null || member.userstatus != 0 || !memberIds.Add(member.userid))
                        continue;

                    members.Add(convertToUser(member));
                    // Only non-user members are expanded, and visitedGroups keeps a group from
                    // being queued again, which ends cycles between groups.
                    if (recursive && member.utype != (short)UserType.ELOUser && visitedGroups.Add(member.userid))
                        groupIds.Enqueue(member.userid);
                }
            }

            return members.ToArray();
        }
        #endregion

        /// <summary>
        /// Database sord types replace internal ones that have the same ID, and types with a new ID
        /// are added. The list is returned ordered by ID.
        /// </summary>
        public IList<ELOSordType> GetSordTypes()
        {
            Dictionary<int, ELOSordType> sordTypes = new Dictionary<int, ELOSordType>();

            foreach (ELOSordType systemType in LoadInternalSordTypes())
            {
                sordTypes[systemType.ID] = CloneSordType(systemType);
            }

            XPCollection<sordtype> types = new XPCollection<sordtype>(m_arcDbConnection.Session);
            foreach (sordtype entry in types)
            {
                ELOSordType t = new ELOSordType();
                t.ID = entry.id;
                t.GUID = entry.guid;
                t.Name = entry.name;
                t.DisplayName = entry.displayname;
                t.NameTranslationKey = entry.nametranslationkey;
                t.Type = (SordTypeEnum)entry.type;
                if (!string.IsNullOrEmpty(entry.extensions))
                {
                    // The extensions are split on commas without trimming, so "pdf, doc" gives
                    // "pdf" and " doc".
                    t.Extensions = entry.extensions.Split(',');
                }
                else
                {
                    t.Extensions = new string[0];
                }
                t.PackageName = entry.packagename;
                sordTypes[t.ID] = t;
            }
            return sordTypes.OrderBy(i => i.Key).Select(i => i.Value).ToList();

        }

        /// <summary>
        /// Loads the internal list once and caches it in m_internalSordTypes. An empty JSON text
        /// caches an empty list, so it is not read again. The language is resolved only on this
        /// first load, and entries that convert to null are dropped.
        /// </summary>
        private IList<ELOSordType> LoadInternalSordTypes()
        {
            if (m_internalSordTypes != null)
                return m_internalSordTypes;

            string json = ReadInternalSordTypesJson();
            if (string.IsNullOrWhiteSpace(json))
            {
                m_internalSordTypes = new List<ELOSordType>();
                return m_internalSordTypes;
            }

            List<InternalSordTypeJsonEntry> entries = Newtonsoft.Json.JsonConvert.DeserializeObject<List<InternalSordTypeJsonEntry>>(json) ?? new List<InternalSordTypeJsonEntry>();
            string language = ResolveInternalSordTypeLanguage();
            m_internalSordTypes = entries
                .Select(entry => ConvertInternalSordType(entry, language))
                .Where(entry => entry != null)
                .ToList();
            return m_internalSordTypes;
        }
        #endregion
    }
}
