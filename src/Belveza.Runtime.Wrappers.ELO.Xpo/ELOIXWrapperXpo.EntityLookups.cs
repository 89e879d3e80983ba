/*
 * Translations are moved between JSON and the archive's translations table, workflow instances are
 * built and walked node by node, reference relations between archive objects are created or
 * restored, and ids, GUIDs and names are resolved to persistent XPO objects. Most methods work on
 * the archive session held in m_arcDbConnection; user and option lookups use m_userDbConnection
 * instead. The public workflow methods (CompileWorkflow, ConfirmWorkflow, ForwardWorkflow) all end
 * in ActivateOrConfirmFlowNode, which marks nodes active through wf_is_next and follows the
 * wf_succ_* slots to later nodes. Translation import collects its changes in a UnitOfWork and
 * commits them once at the end, while workflow and relation changes are saved object by object on
 * the archive session.
 */
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Belveza.Parsers.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;


namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Writes the JSON built by ExportTranslationsToJson to the file as UTF-8, replacing any
        /// existing file, after making sure the target folder exists.
        /// </summary>
        public void ExportTranslationsToJsonFile(string fileName, string packageName = null, bool includeEmptyTranslations = false)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("File name must not be empty.", nameof(fileName));
            string dir = Path.GetDirectoryName(fileName);
            // A bare file name has no directory part, so nothing is created and the file is
            // written relative to the current directory.
            if (!string.IsNullOrWhiteSpace(dir))
            {
                // Directory.CreateDirectory also creates missing intermediate folders and does
                // nothing if the folder already exists.
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(fileName, ExportTranslationsToJson(packageName, includeEmptyTranslations), Encoding.UTF8);
        }

        /// <summary>
        /// Deserializes the JSON with Newtonsoft and inserts or updates one translations row per
        /// entry, matched by key. It returns how many entries were actually saved. Entries that
        /// already match the database are not counted.
        /// </summary>
        public int ImportTranslationsFromJson(string json, bool overwriteExisting = true)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON content must not be empty.", nameof(json));
            TranslationJsonRoot root = JsonConvert.DeserializeObject<TranslationJsonRoot>(json);
            // A JSON literal null or a root without Entries returns 0 before the session is
            // checked, so this case needs no database at all.
            if (root == null || root.Entries == null) return 0;

            Session session = m_arcDbConnection?.Session;
            if (session == null)
            {
                throw new InvalidOperationException("Archive database session is not available.");
            }

            int changedEntries = 0;
            // All entries share one UnitOfWork on the archive data layer, so nothing is visible or
            // stored until CommitChanges; an exception part-way through disposes the unit and
            // discards every entry of this call.
            using (UnitOfWork uow = new UnitOfWork(session.DataLayer))
            {
                foreach (TranslationJsonEntry rootEntry in root.Entries)
                {
                    // Null entries and blank keys are skipped silently and are not counted.
                    if (rootEntry == null || string.IsNullOrWhiteSpace(rootEntry.Key)) continue;

                    translations entry = FindTranslationByKey(uow, rootEntry.Key);
                    bool isNew = false;
                    bool changed = false;
                    if (entry == null)
                    {
                        entry = new translations(uow)
                        {
                            guid = string.IsNullOrWhiteSpace(rootEntry.Guid) ? Guid.NewGuid().ToString().ToUpperInvariant() : rootEntry.Guid,
                        };
                        // New entries start as changed, so they are saved and counted even when
                        // they carry no language values.
                        isNew = true;
                        changed = true;
                    }

                    // Comparisons are ordinal, so a difference in case alone counts as a change
                    // and is written.
                    if (!string.Equals(entry.trankey, rootEntry.Key, StringComparison.Ordinal))
                    {
                        entry.trankey = rootEntry.Key;
                        changed = true;
                    }

                    // The package is overwritten with whatever the JSON holds, including null;
                    // null and an empty string are treated as different.
                    if (!string.Equals(entry.pack, rootEntry.Package, StringComparison.Ordinal))
                    {
                        entry.pack = rootEntry.Package;
                        changed = true;
                    }

                    if (entry.tlevel != rootEntry.Level)
                    {
                        entry.tlevel = rootEntry.Level;
                        changed = true;
                    }

                    if (entry.status != rootEntry.Status)
                    {
                        entry.status = rootEntry.Status;
                        changed = true;
                    }

                    // Only languages listed in Values are touched; language columns missing from
                    // the JSON keep their stored text.
                    if (rootEntry.Values != null)
                    {
                        foreach (KeyValuePair<string, string> value in rootEntry.Values)
                        {
                            // Each language key is mapped to a language index and then to the
                            // property name that holds that language's text on the entry.
                            int language = ResolveTranslationLanguageIndex(value.Key);
                            string propertyName = GetTranslationLanguagePropertyName(language);
                            string currentValue = GetTranslationPropertyValue(entry, propertyName);
                            // With overwriteExisting false, only empty or whitespace slots are
                            // filled; for example, stored "Hallo" with JSON "Hello" is kept, while
                            // a stored "  " is replaced.
                            if (!overwriteExisting && !string.IsNullOrWhiteSpace(currentValue))
                            {
                                continue;
                            }

                            // For existing entries an identical value is skipped so unchanged rows
                            // are not saved or counted; new entries always take every value.
                            if (!isNew && string.Equals(currentValue, value.Value, StringComparison.Ordinal))
                            {
                                continue;
                            }

                            SetTranslationPropertyValue(entry, propertyName, value.Value);
                            changed = true;
                        }
                    }

                    // Rows with no difference in key, package, level, status or values are neither
                    // saved nor counted.
                    if (!changed)
                    {
                        continue;
                    }

                    entry.Save();
                    changedEntries++;
                }

                uow.CommitChanges();
            }

            return changedEntries;
        }

        /// <summary>
        /// Reads the file as UTF-8 and hands the text to ImportTranslationsFromJson; a missing file
        /// raises the usual File.ReadAllText exception before any database work.
        /// </summary>
        public int ImportTranslationsFromJsonFile(string fileName, bool overwriteExisting = true)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("File name must not be empty.", nameof(fileName));
            string content = File.ReadAllText(fileName, Encoding.UTF8);
            return ImportTranslationsFromJson(content, overwriteExisting);
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string GetWorkflowFormServerURL()
        {
            return "";
        }

        /// <summary>
        /// Loads the template's diagram, saves a copy as an instance and binds every node of the
        /// new flow to the object's objid. The ID read back after WriteWorkflowDiagram is used both
        /// to query the nodes and as the return value. An unknown template or object throws before
        /// anything is written.
        /// </summary>
        public int CompileWorkflow(string objectId, string wfTemplateName, string wfInstanceName)
        {
            // Builds an instance of the template for the object without activating a node (StartWorkflow also activates)
            workflowhead wfh = ResolveWorkflowHead(wfTemplateName, WorkflowType.Template);
            if (wfh == null)
                throw new Exception("Invalid workflow template " + wfTemplateName);
            objekte obj = getObjById(objectId);
            if (obj == null)
                throw new Exception("Object is invalid " + objectId);

            ELOWorkflowDiagram instance = GetWorkflowDiagram(wfh.wfflowid.ToString(), WorkflowType.Template);
            // The ID is set to -1 and the Guid cleared before the write so the copy does not carry
            // the template's identity.
            instance.ID = -1;
            instance.Guid = null;
            instance.Type = WorkflowType.Instance;
            if (!string.IsNullOrEmpty(wfInstanceName))
                instance.Name = wfInstanceName;
            WriteWorkflowDiagram(instance);
            // Each node row of the new flow is saved on its own on the archive session; no node is
            // given wf_is_next here.
            foreach (workflowactivedoc node in new XPCollection<workflowactivedoc>(m_arcDbConnection.Session, CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", instance.ID)))
            {
                node.wf_eloobjid = obj.objid;
                node.Save();
            }
            return instance.ID;
        }

        /// <summary>
        /// Builds an unsaved note for the object, owned by the active user, with the current UTC
        /// time in ISO form, an encoded uppercase GUID, lockId -1 and type 1. Nothing in this
        /// method writes to the database.
        /// </summary>
        public ELONote CreateNote(string objId)
        {
            Note n = new Note { objId = objId, ownerId = m_activeUserId, createDateIso = ELOTools.GetISODate(DateTime.UtcNow), guid = ELOTools.EncodeGuid(System.Guid.NewGuid().ToString().ToUpper()), lockId = -1, deleted = false, type = 1 };
            return new ELONote(n, this);
        }

        /// <summary>
        /// Works in two modes. In activation mode it stamps the activation time, sets wf_is_next to
        /// 1, saves and returns true. In confirmation mode it closes the node, then walks its
        /// successor slots and handles each successor by node type, recursing for condition,
        /// AND-join and end nodes. It returns true only when a SearchOrOR successor was activated
        /// directly; results of recursive calls are ignored.
        /// </summary>
        public bool ActivateOrConfirmFlowNode(workflowactivedoc flowNode, bool confirmNode = false,
            ELORepositoryNode repNode = null, List<int> nodesToActivate = null)
        {
            // A null or empty list means no filter, so every used successor slot is followed.
            if (nodesToActivate == null) nodesToActivate = new List<int>();
            WorkflowNodeType nodeType = (WorkflowNodeType)flowNode.wf_node_type;

            bool ok = false;
            if (!confirmNode)
            {
                // Activation returns at once and never looks at successors.
                flowNode.wf_activate = ELOTools.GetELODateNow();
                flowNode.wf_is_next = 1;
                ok = true;
                flowNode.Save();
                return ok;
            }

            // Confirmation clears the active flag and sets the termination time.
            flowNode.wf_is_next = 0;
            flowNode.wf_terminate = ELOTools.GetELODateNow();
            // A node confirmed without ever having been activated gets an activation time as well.
            if (flowNode.wf_activate <= 0) flowNode.wf_activate = ELOTools.GetELODateNow();

            // Go through the successor node indexes to get the node ids
            int maxSuccessors = 19;
            // The loop bound is inclusive, so normal nodes check wf_succ_0 to wf_succ_19 (20
            // slots) and condition nodes only wf_succ_0 and wf_succ_1, their yes and no branches.
            if (nodeType == WorkflowNodeType.Condition) maxSuccessors = 1;
            int foundCount = 0;
            for (int i = 0; i <= maxSuccessors; i++)
            {
                // Slots are read through reflection by name; a slot property missing on the type
                // is skipped.
                var prop = flowNode.GetType().GetProperty($"wf_succ_{i}", BindingFlags.Instance | BindingFlags.Public);
                if (prop != null)
                {
                    int nextNodeId = (int)prop.GetValue(flowNode);
                    // Negative slot values mean the slot is unused. With nodesToActivate {7}, only
                    // the slot holding 7 is followed.
                    if (nextNodeId >= 0 && (nodesToActivate.Count == 0 || nodesToActivate.Contains(nextNodeId)))
                    {
                        // Retrieve successor node and handle it accordingly
                        CriteriaOperator crit = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ? and CompoundKey1.wf_nodeid = ?", flowNode.CompoundKey1.wf_flowid, nextNodeId);
                        workflowactivedoc successorNode = m_arcDbConnection.Session.FindObject<workflowactivedoc>(crit);
                        WorkflowNodeType succType = (WorkflowNodeType)successorNode.wf_node_type;
                        // A plain search node becomes the new active node; it is only activated,
                        // not confirmed, so the walk stops there.
                        if (succType == WorkflowNodeType.SearchOrOR)
                        {
                            // Search node without condition, activate next node
                            ActivateOrConfirmFlowNode(successorNode, false, repNode, null);
                            ok = true;
                        }
                        else if (succType == WorkflowNodeType.Condition)
                        {
                            // Two-character operators come before single ones so "amount>=100"
                            // splits at ">=" into "amount" and "100"; if "=" were tried first it
                            // would give "amount>" and "100".
                            string[] separators = new string[] { "<>", ">=", "<=", "=", ">", "<" };
                            // Search node with condition; evaluate it
                            string conditionString = successorNode.wf_yesnocondition;
                            // The no branch is the default; it is kept when the condition is
                            // empty, the mask line is unknown or the comparison fails.
                            int nextnode = successorNode.wf_succ_1; // Activate no node
                            if (!string.IsNullOrEmpty(conditionString))
                            {
                                string[] vergleich = null;
                                // The repository node is read once, from the confirmed node's
                                // object, and passed down the recursion so later conditions reuse
                                // it.
                                if (repNode == null) repNode = this.ReadNode(flowNode.wf_eloobjid.ToString());
                                ELODocMask doc = ReadMask(repNode.MaskID.ToString());
                                for (int condition = 0; condition < separators.Length; condition++)
                                {
                                    // Splitting with a count of 2 cuts at the first occurrence
                                    // only; no trimming is done, so "amount >= 100" yields the
                                    // index name "amount " with a trailing space.
                                    vergleich = conditionString.Split(new string[] { separators[condition] }, 2, StringSplitOptions.None);
                                    if (vergleich.Length == 2)
                                    {
                                        string indexName = vergleich[0];
                                        string value = vergleich[1];
                                        object conditionValue = value;
                                        // If no mask line is found, the default no branch stays.
                                        ELODocMaskLine maskKey = doc.Lines[indexName];
                                        if (maskKey != null)
                                        {
                                            var keyValue = repNode.Keys.GetValue(indexName);
                                            // For numeric mask lines both sides are converted to
                                            // decimal, so "100" becomes 100m and is compared by
                                            // value rather than as text; other lines compare the
                                            // raw values.
                                            if (maskKey.IsNumberType)
                                            {
                                                conditionValue = Convert.ToDecimal(conditionValue);
                                                keyValue = Convert.ToDecimal(keyValue);
                                            }
                                            string comparisonOperator = separators[condition];
                                            // The literal from the condition is passed as the left
                                            // operand and the object's index value as the right
                                            // operand.
                                            if (ExpressionUtils.IIfOperator(conditionValue, comparisonOperator, keyValue))
                                            {
                                                nextnode = successorNode.wf_succ_0;
                                            }
                                        }
                                        // The loop stops at the first operator that splits the
                                        // string, whether or not a mask line matched.
                                        break;
                                    }
                                }
                            }
                            // The condition node itself is then confirmed with only the chosen
                            // branch allowed, so exactly one of its two slots is followed.
                            ActivateOrConfirmFlowNode(successorNode, true, repNode, new List<int>() { nextnode });

                        }
                        else if (succType == WorkflowNodeType.SearchAnd)
                        {
                            // Check predecessor nodes
                            List<CriteriaOperator> successorCrit = new List<CriteriaOperator>();
                            // Builds an OR over all 20 slot columns equal to the join node's id,
                            // which finds every node in the same flow that points to the join.
                            for (int succId = 0; succId <= 19; succId++)
                            {
                                successorCrit.Add(CriteriaOperator.Parse($"wf_succ_{succId} = ?", successorNode.CompoundKey1.wf_nodeid));
                            }
                            CriteriaOperator filter = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", successorNode.CompoundKey1.wf_flowid);
                            CriteriaOperator predecessorFilter = CriteriaOperator.Or(successorCrit.ToArray());
                            CriteriaOperator completeFilter = CriteriaOperator.And(filter, predecessorFilter);
                            // The join is confirmed only when none of its predecessors is still
                            // active; an earlier branch that arrives first leaves it waiting.
                            bool eligible = true;
                            XPCollection<workflowactivedoc> wfPredecessors = new XPCollection<workflowactivedoc>(successorNode.Session, completeFilter);
                            foreach (workflowactivedoc wfPred in wfPredecessors)
                            {
                                if (wfPred.wf_is_next == 1)
                                {
                                    eligible = false;
                                }
                            }
                            if (eligible)
                            {
                                // The join is confirmed directly rather than activated, so the
                                // walk continues past it into its own successors.
                                ActivateOrConfirmFlowNode(successorNode, true, repNode, null); // Continue search
                            }
                        }
                        else if (succType == WorkflowNodeType.End)
                        {
                            // The end node is confirmed like any other node.
                            ActivateOrConfirmFlowNode(successorNode, true, repNode, null); // End node; close workflow
                        }
                        else if (succType == WorkflowNodeType.CopyObject)
                        {
                        }

                        foundCount++;
                    }
                }
            }

            // The confirmed node is saved after all of its successors have been handled.
            flowNode.Save();
            return ok;
        }

        /// <summary>
        /// Accepts the flow as a GUID, resolved through wfguid, or as a numeric id, parsed with
        /// Convert.ToInt32, so other text throws a format error. The node must exist and be active
        /// before it is confirmed.
        /// </summary>
        public void ConfirmWorkflow(string flowId, string nodeId)
        {
            int wfFlowId;
            if (ELOTools.IsGUID(flowId))
            {
                CriteriaOperator critwf = CriteriaOperator.Parse("wfguid = ?", flowId);
                workflowhead foundWf = m_arcDbConnection.Session.FindObject<workflowhead>(critwf);
                if (foundWf != null)
                {                    
                    wfFlowId = foundWf.wfflowid;
                }
                else
                {
                    throw new Exception("Cannot find workflow with GUID " + flowId);
                }
            }
            else
            {
                wfFlowId = Convert.ToInt32(flowId);                
            }
            // -> load workflow nodes
            CriteriaOperator crit = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ? and CompoundKey1.wf_nodeid = ?", wfFlowId, nodeId);
            workflowactivedoc foundNode = m_arcDbConnection.Session.FindObject<workflowactivedoc>(crit);
            if (foundNode == null)
            {
                throw new Exception("Cannot find workflow node with id " + nodeId);
            }
            // Only a node currently marked active with wf_is_next equal to 1 may be confirmed.
            if (foundNode.wf_is_next!=1)
            {
                throw new Exception("Node with id " + nodeId + " is currently not active");
            }
            ActivateOrConfirmFlowNode(foundNode, true);
        }

        /// <summary>
        /// Links an object under a parent through a relation row keyed by parent and object. An
        /// existing row is reused: if its relstatus is 1 it is restored with status 0, a cleared
        /// delete date, fresh timestamps and a recomputed main flag; otherwise only its metadata is
        /// refreshed. A missing object is reported before a missing parent.
        /// </summary>
        public void CreateReference(string guidObject, string guidParent)
        {
            objekte obj = getObjById(guidObject);
            objekte parent = getObjById(guidParent);
            ELOTimestamp now = ELOTimestamp.Now();
            if (obj != null && parent != null)
            {
                CriteriaOperator crit = CriteriaOperator.Parse("CompoundKey1.parentid = ? and CompoundKey1.objectid = ?", parent.objid, obj.objid);
                relation rel = obj.Session.FindObject<relation>(crit);
                // The relation counts as main when the parent is the object's direct parent; for
                // example, objparent.objid 42 and parent.objid 42 give 1.
                int mainRel = (obj.objparent!=null && obj.objparent.objid == parent.objid)?1:0;
                if (rel == null)
                {
                    rel = new relation(obj.Session);
                    rel.CompoundKey1 = new relation.CompoundKey1Struct();
                    rel.CompoundKey1.parentid = parent;
                    rel.CompoundKey1.objectid = obj;
                    rel.relmain = mainRel;
                    rel.relstatus = 0;
                    rel.ordinal = 0;
                    rel.reldeletedate = 0;
                    rel.relguid = ELOTools.EncodeGuid(System.Guid.NewGuid());
                    // Both timestamps come from the same "now" so the local and sync stamps match.
                    rel.reltstamp = now.ToUTCTimestamp();
                    rel.reltstampsync = now.ToUTCTimestamp();
                    ApplyPersistentRelationMetadata(rel, obj.Session);
                    rel.Save();
                }
                else
                {
                    if (rel.relstatus == 1)
                    {
                        rel.relstatus = 0;
                        rel.reldeletedate = 0;
                        rel.reltstamp = now.ToUTCTimestamp();
                        rel.reltstampsync = now.ToUTCTimestamp();
                        rel.relmain = mainRel;
                        ApplyPersistentRelationMetadata(rel, obj.Session);
                        rel.Save();
                    }
                    else
                    {
                        // For a relation that is not status 1, its main flag and timestamps are
                        // left as they are.
                        ApplyPersistentRelationMetadata(rel, obj.Session);
                        rel.Save();
                    }
                }
            }
            else
            {
                if (obj == null)
                {
                    throw new ArgumentException("Cannot find source object "+guidObject);
                }
                else if (parent == null)
                {
                    throw new ArgumentException("Cannot find parent object "+guidParent);
                }
            }
        }

        /// <summary>
        /// For each node whose name matches case-insensitively, it searches the active nodes for
        /// one that has the target in any of its 20 successor slots. It confirms that node with
        /// only the target allowed and returns the target's node id. The first match ends the
        /// search; -1 means no name matched or no active node leads to it.
        /// </summary>
        public int ForwardWorkflow(int flowid, string nodeName)
        {
            // Confirms the active node that leads to the node named nodeName and activates only that successor
            XPCollection<workflowactivedoc> nodes = new XPCollection<workflowactivedoc>(m_arcDbConnection.Session, CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", flowid));
            foreach (workflowactivedoc target in nodes)
            {
                if (!string.Equals(target.wf_name, nodeName, StringComparison.OrdinalIgnoreCase)) continue;
                foreach (workflowactivedoc node in nodes)
                {
                    if (node.wf_is_next != 1) continue;
                    for (int i = 0; i <= 19; i++)
                    {
                        if ((int)node.GetType().GetProperty($"wf_succ_{i}").GetValue(node) == target.CompoundKey1.wf_nodeid)
                        {
                            ActivateOrConfirmFlowNode(node, true, null, new List<int>() { target.CompoundKey1.wf_nodeid });
                            return target.CompoundKey1.wf_nodeid;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads all option rows from the user database and keeps the values whose optid lies
        /// between 3000 and 3999 and is divisible by 5; for example 3000 and 3005 are kept and 3001
        /// is skipped. Order follows the collection's enumeration.
        /// </summary>
        public string[] GetArchiveNames()
        {
            List<string> result = new List<string>();
            XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.amoptions> opts = new XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.eloam.amoptions>(m_userDbConnection.Session);
            foreach (Belveza.Runtime.Wrappers.ELO.Xpo.eloam.amoptions item in opts)
            {
                int optId = item.CompoundKey1.optid;
                if ((optId >= 3000) && (optId <= 3999))
                {
                    if ((optId % 5) == 0)
                    {
                        result.Add(item.optval);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the parent as a GUID by default.
        /// </summary>
        public string GetParentID(string objId)
        {
            return GetParentID(objId, true);
        }

        /// <summary>
        /// Returns null when the object is not found or has no direct parent. Otherwise it returns
        /// the parent's GUID through GetSordGuid, which gives an empty string if that lookup fails,
        /// or the numeric id as text.
        /// </summary>
        public string GetParentID(string objId, bool returnGuid)
        {
            string result = null;
            objekte obj = getObjById(objId);
            objekte parent = obj?.objparent;
            if (parent == null)
                return result;
            if (returnGuid)
            {
                result = GetSordGuid(parent.objid);                
            }
            else
            {
                result = parent.objid.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns the object's objshort, or an empty string when the object is not found.
        /// </summary>
        public string GetShortDescription(string guidObject, bool useNewFunction = true, bool useCheckoutDoc = false)
        {
            objekte obj = getObjById(guidObject);
            if (obj != null)
                return obj.objshort;
            else
                return "";
        }

        /// <summary>
        /// A name is looked up through pathname and a positive id by key; an id of zero or less
        /// returns null, and input with neither a name nor an id throws.
        /// </summary>
        private elodmpath getDocPathById(string guidOrId, Session session = null)
        {
            elodmpath path = null;
            if (session == null) session = m_arcDbConnection;
            IdNameGuid idNameGuid = new IdNameGuid(guidOrId);
            if (idNameGuid.HasName)
                path = session.FindObject<elodmpath>(CriteriaOperator.Parse("pathname = ?", idNameGuid.Name));
            else if (idNameGuid.HasID)
            {
                if (idNameGuid.ID.Value > 0)
                    path = session.GetObjectByKey<elodmpath>(idNameGuid.ID.Value);
            }
            else
                throw new ArgumentException("No name/ID provided for document path");
            return path;
        }

        /// <summary>
        /// Text that parses as an integer is used as the primary key, so "123" loads objid 123; any
        /// other text is matched against objguid after uppercasing. A null argument fails at
        /// ToUpper.
        /// </summary>
        private objekte getObjById(string guidOrId, Session session = null)
        {
            int num = 0;
            objekte obj = null;
            if (session == null) session = m_arcDbConnection;
            if (int.TryParse(guidOrId, out num))
                obj = session.GetObjectByKey<objekte>(num);
            else
            {
                obj = session.FindObject<objekte>(CriteriaOperator.Parse("objguid = ?", guidOrId.ToUpper()));
            }
            return obj;
        }

        /// <summary>
        /// An empty parentId means parent number 0, numeric text is used directly and anything else
        /// is resolved as an object, and an unknown parent throws. The object must have the given
        /// short name, compared case-insensitively, and sit under that parent either directly or
        /// through a relation row.
        /// </summary>
        private objekte getObjByShortName(string shortName, string parentId = null, Session session = null)
        {
            int parentNum = 0;
            if (!string.IsNullOrEmpty(parentId)) {
                if (!int.TryParse(parentId, out parentNum))
                {
                    objekte parent = getObjById(parentId, session);
                    if (parent == null)
                    {
                        throw new ArgumentException("Invalid parent "+parentId);
                    }
                    parentNum = parent.objid;
                }
            }
            if (session == null) session = m_arcDbConnection;
            CriteriaOperator nameOperator = CriteriaOperator.Parse("lower(objshort) = ?", shortName.ToLower());
            CriteriaOperator directParentOperator = CriteriaOperator.Parse("objparent = ?", parentNum);
            // The subquery over relation uses ^.objid to refer to the outer objekte row, so it
            // matches objects referenced under the parent as well as direct children.
            CriteriaOperator referenceOperator = CriteriaOperator.Parse("[<relation>][^.objid = CompoundKey1.objectid And CompoundKey1.parentid = ?]", parentNum);
            CriteriaOperator parentFilterOperator = CriteriaOperator.Or(directParentOperator, referenceOperator);            
            CriteriaOperator filterOperator = CriteriaOperator.And(nameOperator, parentFilterOperator);
            return session.FindObject<objekte>(filterOperator);
        }

        /// <summary>
        /// Numeric text is used as the note's key; other text must equal noteguid exactly, because
        /// it is not uppercased here.
        /// </summary>
        private haftnotiz getNoteById(string guidOrId, Session session = null)
        {
            int num = 0;
            haftnotiz n = null;
            if (session == null) session = m_arcDbConnection;
            if (int.TryParse(guidOrId, out num))
                n = session.GetObjectByKey<haftnotiz>(num);
            else
                n = session.FindObject<haftnotiz>(CriteriaOperator.Parse("noteguid = ?", guidOrId));
            return n;
        }

        private docmasks getMaskById(string guidOrId, Session session = null)
        {
            return getMaskById(new IdNameGuid(guidOrId), session);
        }

        /// <summary>
        /// GUID wins over ID and ID over name. Exceptions accepted by ShouldFallbackMaskLookup are
        /// routed to TryGetMaskByIdFallback, whose result, possibly null, is returned; all other
        /// exceptions propagate.
        /// </summary>
        private docmasks getMaskById(IdNameGuid guidOrId, Session session = null)
        {
            docmasks msk = null;
            if (session == null) session = m_arcDbConnection;
            try
            {
                if (guidOrId.HasGUID)
                    msk = session.FindObject<docmasks>(CriteriaOperator.Parse("maskguid = ?", guidOrId.GUID));
                else if (guidOrId.HasID)
                    msk = session.GetObjectByKey<docmasks>(guidOrId.ID);
                else if (guidOrId.HasName)
                    msk = session.FindObject<docmasks>(CriteriaOperator.Parse("maskname = ?", guidOrId.Name));
            }
            catch (Exception ex) when (ShouldFallbackMaskLookup(ex))
            {
                TryGetMaskByIdFallback(guidOrId, session, out msk);
            }
            return msk;
        }

        /// <summary>
        /// Packages are found by GUID or name only; input that holds just an ID returns null.
        /// </summary>
        private package getPackageById(string packageNameOrGuid, Session session = null)
        {
            IdNameGuid idNameGuid = new IdNameGuid(packageNameOrGuid);
            package pkg = null;
            if (session == null) session = m_arcDbConnection;
            if (idNameGuid.HasGUID)
                pkg = session.FindObject<package>(CriteriaOperator.Parse("pkguid = ?", idNameGuid.GUID));
            else if (idNameGuid.HasName)
                pkg = session.FindObject<package>(CriteriaOperator.Parse("pkname = ?", idNameGuid.Name));
            return pkg;
        }

        /// <summary>
        /// Both ids are resolved in the same session and both must exist, since their objid values
        /// are read to build the compound-key filter.
        /// </summary>
        private relation getRelation(string objectIdOrGuid, string parentIdOrGuid, Session session = null)
        {
            if (session == null) session = m_arcDbConnection;
            objekte obj = getObjById(objectIdOrGuid, session);
            objekte parent = getObjById(parentIdOrGuid, session);
            CriteriaOperator filter = CriteriaOperator.Parse("CompoundKey1.objectid = ? and CompoundKey1.parentid = ?", obj.objid, parent.objid);
            return session.FindObject<relation>(filter);
        }

        private userdata getUser(string idGuidOrName, Session session = null)
        {
            return getUser(new IdNameGuid(idGuidOrName), session);
        }

        /// <summary>
        /// GUIDs and ids go to the id lookup and names to the name lookup; input with none of them
        /// returns null.
        /// </summary>
        private userdata getUser(IdNameGuid guidOrId, Session session = null)
        {
            if (guidOrId.HasGUID || guidOrId.HasID)
                return getUserById(guidOrId, session);
            else if (guidOrId.HasName)
                return getUserByName(guidOrId, session);
            else
                return null;
        }

        /// <summary>
        /// Defaults to the user database. GUIDs are uppercased before matching, and the found
        /// object is reloaded so values already cached in the session are refreshed from the
        /// database.
        /// </summary>
        private userdata getUserById(IdNameGuid guidOrId, Session session = null)
        {
            userdata userObject = null;
            if (session == null)
            {
                session = m_userDbConnection;
            }
            if (guidOrId.HasGUID)
                userObject = session.FindObject<userdata>(CriteriaOperator.Parse("userguid = ?", guidOrId.GUID.ToUpper()));
            else if (guidOrId.HasID)
                userObject = session.GetObjectByKey<userdata>(guidOrId.ID);
            userObject?.Reload();
            return userObject;
        }

        /// <summary>
        /// The name matches either username or prop1, both compared in lowercase.
        /// </summary>
        private userdata getUserByName(IdNameGuid guidOrId, Session session = null)
        {
            userdata userObject = null;
            if (session == null)
            {
                session = m_userDbConnection;
            }
            CriteriaOperator criteria = CriteriaOperator.Parse("lower(username) = ? or lower(prop1) = ?", guidOrId.Name.ToLower(), guidOrId.Name.ToLower());
            userObject = session.FindObject<userdata>(criteria);
            userObject?.Reload();
            return userObject;
        }

        /// <summary>
        /// Only Xpo find results are disposed; any other kind of result is ignored.
        /// </summary>
        public void FindClose(ELOFindResult fr)
        {
            if (fr is ELOFindResultXpo)
            {
                ELOFindResultXpo r = (ELOFindResultXpo)fr;
                if (r != null)
                {
                    r.Dispose();
                }
            }
        }

        /// <summary>
        /// The result must be an ELOFindResultXpo, otherwise the cast throws. The next page is
        /// loaded into the same object, which is returned.
        /// </summary>
        public ELOFindResult FindNextSords(ELOFindResult findResult, int startIndex, int pageSize)
        {
            ELOFindResultXpo result = (ELOFindResultXpo)findResult;
            result.Populate(startIndex, pageSize);            
            return findResult;
        }

        /// <summary>
        /// Builds the query collection from the options and fills the first page: MaxItems when
        /// set, otherwise FindStep. For example, MaxItems null with FindStep 100 loads items 0 to
        /// 99.
        /// </summary>
        public ELOFindResult FindFirstSords(ELOFindOptions fo)
        {
            ELOFindSQLBuilder sqlBuilder = new ELOFindSQLBuilder(this);
            XPCollection<objekte> sords = sqlBuilder.BuildXPCollection(fo, m_arcDbConnection.Session);
            ELOFindResultXpo result = new ELOFindResultXpo(sords, fo, this);
            result.Populate(0, fo.MaxItems.HasValue?fo.MaxItems.GetValueOrDefault():fo.FindStep);
            return result;
        }

        /// <summary>
        /// Returns a fixed version string.
        /// </summary>
        public string GetIXVersion()
        {
            return "25.0.0";
        }

        /// <summary>
        /// Takes the first active node id and returns null when the flow has no active node; which
        /// node comes first follows the collection's order.
        /// </summary>
        public ELOWorkflowNode GetNextWorkflowNode(int flowid)
        {
            int[] nodeIds = GetNextWorkflowNodeIds(flowid.ToString());
            return nodeIds.Length > 0 ? GetWorkflowNode(flowid, nodeIds[0]) : null;
        }

        /// <summary>
        /// Returns the ids of all nodes with wf_is_next equal to 1, and an empty array when the
        /// flow cannot be resolved.
        /// </summary>
        public int[] GetNextWorkflowNodeIds(string flowId)
        {
            workflowhead wf = ResolveWorkflowHead(flowId, WorkflowType.FlowchartWorkflow);
            List<int> nextNodeIds = new List<int>();
            if (wf != null)
            {
                // Retrieve first node
                Session session = m_arcDbConnection.Session;
                CriteriaOperator crit = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ? and wf_is_next = ?", wf.wfflowid, 1);
                XPCollection<workflowactivedoc> nodes = new XPCollection<workflowactivedoc>(session, crit);
                foreach (workflowactivedoc node in nodes)
                {
                    nextNodeIds.Add(node.CompoundKey1.wf_nodeid);
                }
            }
            return nextNodeIds.ToArray();
        }

        /// <summary>
        /// Returns -1 when the object is not found.
        /// </summary>
        public int GetSordID(string objectId)
        {
            objekte obj = getObjById(objectId);
            if (obj != null) return obj.objid;
            else return -1;
        }

        /// <summary>
        /// Returns an empty string when no object has that id.
        /// </summary>
        public string GetSordGuid(int objId)
        {            
            objekte obj = getObjById(objId.ToString());
            if (obj != null) return obj.objguid;
            else return string.Empty;
        }

        /// <summary>
        /// The document-type flag is computed but discarded.
        /// </summary>
        public ELODocVersion GetDocumentWorkVersion(string objectId)
        {
            bool isDoc = false;
            return GetDocumentWorkVersion(objectId, ref isDoc);
        }

        /// <summary>
        /// Returns the first version flagged as work version, or null when there is none; a null
        /// document id is passed on.
        /// </summary>
        public ELODocVersion GetDocumentWorkVersion(string objectId, ref bool isDocumentType)
        {
            ELODocVersion[] versions = GetDocumentVersions(objectId, null, ref isDocumentType);
            ELODocVersion ver = null;
            for (int v=0;v<versions.Length;v++)
            {
                if (versions[v].IsWorkVersion)
                {
                    ver = versions[v];
                    break;
                }
            }
            return ver;
        }

        /// <summary>
        /// Passes "-1" as the document id.
        /// </summary>
        public ELODocVersion[] GetDocumentVersions(string objectId)
        {
            bool isDoc = false;
            return GetDocumentVersions(objectId, "-1", ref isDoc);
        }

        public ELODocVersion[] GetDocumentVersions(string objectId, string documentId)
        {
            bool isDoc = false;
            return GetDocumentVersions(objectId, documentId, ref isDoc);
        }
    }
}
