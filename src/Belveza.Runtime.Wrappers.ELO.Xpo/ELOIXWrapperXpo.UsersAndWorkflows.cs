/*
 * Writes user, group and profile records, workflow diagrams and document content between the
 * wrapper's object model and the user and archive databases through XPO sessions. WriteUser
 * inserts or updates a user row, sets its password hash and brings its group relations in line
 * with the request. WriteWorkflowDiagram inserts or updates a workflow head and its node rows, and
 * calls WriteUser to create any user or group that a node names but that does not exist yet. User
 * rows go through the user database connection, while profile options, workflow rows and document
 * metadata go through the archive connection. The DownloadDocument overloads all lead into one
 * method that finds the stored file under the document's path entries and streams it out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using EloixClient.IndexServer;
using Newtonsoft.Json.Linq;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Belveza.Security;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// ELO Wrapper Class for XPO
    /// </summary>
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase
    {
        #region Create and Update Users

        /// <summary>
        /// Inserts or updates one user or group row, matched by id, guid or user name, then writes
        /// id and guid back into userInfo. Every call overwrites the profile columns and the
        /// timestamp and resets userstatus to 0, so each of these columns takes whatever userInfo
        /// holds rather than keeping the stored value.
        /// </summary>
        public void WriteUser(ELOUserInfo userInfo, string newPassword = null)
        {
            userdata user = null;
            IdNameGuid userHandle = new IdNameGuid(userInfo.ID.ToString(), userInfo.Guid, userInfo.UserName);
            DevExpress.Xpo.Session uSession = m_userDbConnection.Session;
            user = getUser(userHandle, uSession);
            bool bNew = false;

            if (user == null)
            {
                user = new userdata(uSession);
                bNew = true;
            }

            user.userid = userInfo.ID;
            user.prop1 = userInfo.NTName;
            user.prop2 = userInfo.Email;
            user.prop3 = userInfo.Properties[4];
            user.prop4 = userInfo.Action;
            user.prop5 = userInfo.E2;
            user.prop6 = userInfo.E3;
            user.prop7 = userInfo.E4;
            user.prop8 = userInfo.E5;
            user.userguid = userInfo.Guid;
            user.flags = userInfo.Flags;
            user.flags2 = userInfo.Flags2;
            user.utype = userInfo.IsGroup ? (short)UserType.ELOGroup : (short)UserType.ELOUser;
            user.tstamp = ELOTimestamp.Now().ToUTCTimestamp();
            user.parent = userInfo.Parent;
            user.annotation = userInfo.Annotation;
            user.username = userInfo.UserName;
            user.postbox = userInfo.Postbox;
            user.userstatus = 0;
            // Superior id is the one column that keeps its stored value when userInfo carries
            // none.
            if (userInfo.SuperiorId.HasValue)
                user.superiorid = userInfo.SuperiorId.Value;

            // New rows always get a hash: userInfo.Password first, then newPassword, then a
            // generated 12-character password, which is also put into NewPassword so the caller
            // can read it back.
            if (bNew)
            {
                if (string.IsNullOrEmpty(userInfo.Password))
                {
                    userInfo.Password = newPassword;
                }

                if (string.IsNullOrEmpty(userInfo.Password))
                {
                    userInfo.Password = PasswordGenerator.StrongPassword(12).Generate();
                    userInfo.NewPassword = userInfo.Password;
                }

                user.userpwd = CreateStoredUserPasswordHash(userInfo.Password);
            }
            else
            {
                // For an existing row newPassword wins over userInfo.Password; when both are null
                // or whitespace the stored hash is left as it is, so an update of profile data
                // alone does not clear a password.
                string passwordToHash = !string.IsNullOrWhiteSpace(newPassword) ? newPassword : userInfo.Password;

                if (!string.IsNullOrWhiteSpace(passwordToHash))
                {
                    user.userpwd = CreateStoredUserPasswordHash(passwordToHash);
                }
            }

            // Group references from GroupList and GroupListString are merged as strings; each may
            // be an id, a name or a guid and is resolved later through getUser.
            List<string> groupsSet = new List<string>();

            if (userInfo.GroupList != null && userInfo.GroupList.Length > 0)
                groupsSet.AddRange(userInfo.GroupList.Select(i => i.ToString()));

            if (userInfo.GroupListString != null && userInfo.GroupListString.Length > 0)
                groupsSet.AddRange(userInfo.GroupListString.Select(i => i.ToString()));

            // Saved before the relation step, which keys userrel rows by user.userid.
            user.Save();

            // make sure the ind id is updated
            userInfo.ID = user.userid;
            userInfo.Guid = user.userguid;

            // Distinct removes identical strings; grps below also catches two different strings,
            // such as an id and a name, that resolve to the same group.
            groupsSet = groupsSet.Distinct().ToList();

            // Need to update the group relation table
            // make sure user --> group relation is existing
            if (groupsSet.Count > 0)
            {
                // Collects the resolved group ids; it becomes the keep-list for the stale relation
                // delete.
                var grps = new List<int>();

                foreach (string grp in groupsSet)
                {
                    // get all groups by id, name or guid
                    IdNameGuid grpObj = new IdNameGuid(grp, null, null);
                    userdata group = getUser(grpObj, uSession);
                    // References that resolve to no row are skipped, so they create no relation
                    // and do not keep any existing relation from being deleted.
                    if (group == null) continue;

                    // make sure this relation is created
                    if (grps.Contains(group.userid))
                        continue;

                    CriteriaOperator crit = CriteriaOperator.Parse(
                        "CompoundKey1.userid = ? And CompoundKey1.parentid = ?", user.userid, group.userid);
                    // Looks up the relation by the compound key of user id and parent group id, so
                    // running the write again does not duplicate rows.
                    userrel userGrp = uSession.FindObject<userrel>(crit);

                    if (userGrp == null)
                    {
                        // create
                        userGrp = new userrel(uSession);
                        userGrp.CompoundKey1 = new userrel.CompoundKey1Struct();
                        userGrp.CompoundKey1.userid = user.userid;
                        userGrp.CompoundKey1.parentid = group.userid;
                        userGrp.Save();
                    }

                    grps.Add(group.userid);
                }

                // remove all other groups
                CriteriaOperator staleCrit = CriteriaOperator.Parse(
                    "CompoundKey1.userid = ?", user.userid);
                // Deletes every relation of this user whose parent is not in grps. Example: stored
                // groups 5 and 7, the request names only 5, so the row for 7 is removed. The whole
                // block is skipped when no group reference was given, so an empty group list
                // leaves memberships untouched.
                staleCrit = CriteriaOperator.And(staleCrit, new UnaryOperator(UnaryOperatorType.Not,
                    new InOperator("CompoundKey1.parentid", grps)));
                m_userDbConnection.Connection.Delete<userrel>(staleCrit, uSession);
            }
        }

        /// <summary>
        /// Writes the profile held in m_userProfile, doing nothing when none is loaded.
        /// </summary>
        public void WriteUserProfile()
        {
            if (m_userProfile != null)
                WriteUserProfile(m_userProfile);
        }

        /// <summary>
        /// Inserts or updates profile option rows keyed by user id and option key. The user is
        /// looked up in the user database; if absent, UserId must itself be a positive number, else
        /// ResolveProfileUserId throws. Only the archive unit of work is committed, so all option
        /// writes land in one commit at the end.
        /// </summary>
        public void WriteUserProfile(ELOUserProfile userProfile)
        {
            if (userProfile == null)
                throw new ArgumentNullException("userProfile");

            using (var uow = m_userDbConnection.NewUnitOfWork())
            using (var uoa = m_arcDbConnection.NewUnitOfWork())
            {
                var user = getUser(userProfile.UserId, uow);
                int userId = user != null ? user.userid : ResolveProfileUserId(userProfile.UserId);

                if (userId >= int.MaxValue)
                    return;

                // Only changed values are written when there are any; otherwise every option is
                // written, so a profile without tracked changes is stored in full.
                KeyValue[] profileOptions =
                    userProfile.ChangedValues.Count > 0
                        ? userProfile.ChangedValues.Values.ToArray()
                        : userProfile.Options.Select(x => x.InnerValue).ToArray();

                // Entries with a null object or a blank key are skipped, because the key is part
                // of the row's compound key.
                foreach (var profileOption in profileOptions.Where(x => x != null && !string.IsNullOrWhiteSpace(x.key)))
                {
                    var option = uoa.FindObject<profileopts>(
                        CriteriaOperator.Parse("CompoundKey1.userid = ? And CompoundKey1.optkey = ?", userId, profileOption.key));

                    if (option == null)
                    {
                        option = new profileopts(uoa)
                        {
                            CompoundKey1 = new profileopts.CompoundKey1Struct
                            {
                                userid = userId,
                                optkey = profileOption.key
                            }
                        };
                    }

                    // Null marks an over-long JSON value; it is skipped rather than cut, since a
                    // truncated JSON string would no longer parse.
                    string optionValue = NormalizeProfileOptionValue(profileOption.key, profileOption.value);
                    if (optionValue == null)
                    {
                        Trace.TraceWarning(
                            "ELOIXWrapperXpo.WriteUserProfile skipped profile option '{0}' because JSON content would be truncated.",
                            profileOption.key ?? string.Empty);
                        continue;
                    }

                    option.optvalue = optionValue;
                    option.Save();
                }

                uoa.CommitChanges();
            }
        }

        /// <summary>
        /// Caps a value at 255 characters, treating null as empty. Example: a 300-character plain
        /// string is cut to its first 255 characters with a warning, while a 300-character value
        /// starting with '{' returns null so the caller skips it.
        /// </summary>
        private static string NormalizeProfileOptionValue(string optionKey, string optionValue)
        {
            string value = optionValue ?? string.Empty;

            if (value.Length <= 255)
                return value;

            if (LooksLikeJsonOptionValue(value))
                return null;

            Trace.TraceWarning(
                "ELOIXWrapperXpo.WriteUserProfile truncated profile option '{0}' from {1} to {2} characters.",
                optionKey ?? string.Empty,
                value.Length,
                255);

            return value.Substring(0, 255);
        }

        /// <summary>
        /// Returns the value unchanged unless it looks like JSON and JToken.Parse rejects it, in
        /// which case it logs a warning and returns an empty string. Example: '{"a":' becomes
        /// empty, while plain text such as 'abc' passes through without parsing.
        /// </summary>
        private static string SanitizeProfileOptionValue(string optionKey, string optionValue)
        {
            string value = optionValue ?? string.Empty;
            if (value.Length == 0 || !LooksLikeJsonOptionValue(value))
                return value;

            try
            {
                JToken.Parse(value);
                return value;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(
                    "ELOIXWrapperXpo.ReadUserProfile ignored invalid JSON profile option '{0}': {1}",
                    optionKey ?? string.Empty,
                    ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A value counts as JSON-like when its first non-whitespace character is '{' or '['; only
        /// that character is tested, so '  [x' qualifies even though it is not valid JSON.
        /// </summary>
        private static bool LooksLikeJsonOptionValue(string value)
        {
            string trimmed = (value ?? string.Empty).TrimStart();
            if (trimmed.Length == 0)
                return false;

            return trimmed[0] == '{' || trimmed[0] == '[';
        }

        /// <summary>
        /// Accepts only strings that parse as an int greater than zero; names, guids, "0" and
        /// negative numbers throw ArgumentException.
        /// </summary>
        private static int ResolveProfileUserId(string userId)
        {
            int numericUserId;
            if (int.TryParse(userId, out numericUserId) && numericUserId > 0)
                return numericUserId;

            throw new ArgumentException("User id must resolve to a numeric user record");
        }
        #endregion

        #region Create and update workflows

        /// <summary>
        /// Finds a workflow head by guid, by numeric flow id within the requested type, or, for
        /// templates only, by name. Returns null when nothing matches or the input is empty.
        /// </summary>
        public workflowhead ResolveWorkflowHead(string idOrGuidOrName, WorkflowType type = WorkflowType.Instance)
        {
            // select wfdiag
            DevExpress.Xpo.Session aSession = m_arcDbConnection.Session;

            CriteriaOperator crit = null;
            bool bGuid = false;
            bool bId = false;

            int mType = (int)type;

            // Maps the enum to the wftype codes stored in the head table: templates 0, running
            // instances 1, completed instances 2; any other enum value keeps its numeric value.
            switch (type)
            {
                case WorkflowType.Instance:
                    mType = 1;
                    break;
                case WorkflowType.Template:
                    mType = 0;
                    break;
                case WorkflowType.CompletedInstance:
                    mType = 2;
                    break;
            }

            workflowhead wfHead = null;

            // A guid match ignores the type, so a guid can return a head of any wftype.
            if (ELOTools.IsGUID(idOrGuidOrName))
            {
                crit = CriteriaOperator.Parse("wfguid = ?", idOrGuidOrName);
                bGuid = true;
            }
            else
            {
                if (ELOTools.IsNumeric(idOrGuidOrName))
                {
                    crit = CriteriaOperator.Parse("wftype = ? And wfflowid = ?", mType, idOrGuidOrName);
                    bId = true;
                }
                else if (!string.IsNullOrEmpty(idOrGuidOrName))
                {
                    // Names live on template node rows, on node 0, so only templates can be found
                    // by name; for other types this path leaves crit null and the method returns
                    // null.
                    CriteriaOperator nameCrit = CriteriaOperator.Parse("wf_flow_name = ? and CompoundKey1.wf_nodeid = ?", idOrGuidOrName, 0);

                    if (type == WorkflowType.Template)
                    {
                        // lok workflow templ head
                        workflowtempl wfDiagTempl = aSession.FindObject<workflowtempl>(nameCrit);

                        if (wfDiagTempl != null)
                        {
                            int fInd = wfDiagTempl.CompoundKey1.wf_flowid;
                            crit = CriteriaOperator.Parse("wftype = ? And wfflowid = ?", mType, fInd);
                            bId = true;
                        }
                    }
                }
            }

            if (crit != null)
                wfHead = (workflowhead)aSession.FindObject(typeof(workflowhead), crit);

            return wfHead;
        }

        /// <summary>
        /// Writes a whole diagram: finds or creates the head row, settles its flow id, copies
        /// diagram and node properties onto one node row per diagram node, fills successor columns,
        /// deletes node rows that are no longer in the diagram and commits if a transaction is
        /// open. wfDiag.ID and Guid receive the stored values.
        /// </summary>
        public void WriteWorkflowDiagram(ELOWorkflowDiagram wfDiag)
        {
            DevExpress.Xpo.Session aSession = m_arcDbConnection.Session;

            // select wfdiag type
            Type wfNodeType = null;
            Type nwfHeadType = typeof(workflowhead);

            int mType = (int)wfDiag.Type;
            int nType = 0;

            string seqname = null;

            // Picks the node table, the wftype code and the id sequence for each type; completed
            // instances share the active-document sequence.
            if (wfDiag.Type == WorkflowType.Instance)
            {
                wfNodeType = typeof(workflowactivedoc);
                nType = 1;
                seqname = "workflowactivedoc_wf_flowid";
            }
            else if (wfDiag.Type == WorkflowType.CompletedInstance)
            {
                wfNodeType = typeof(workflowcompletiondoc);
                nType = 2;
                seqname = "workflowactivedoc_wf_flowid"; // a completed workflow keeps the id it had while active
            }
            else if (wfDiag.Type == WorkflowType.Template)
            {
                wfNodeType = typeof(workflowtempl);
                nType = 0;
                seqname = "workflowtempl_wf_flowid";
            }

            CriteriaOperator crit = null;
            bool bGuid = false;
            bool bId = false;
            bool bName = false;

            // Lookup order is guid, then a non-negative ID within the target type, then name,
            // which only resolves templates.
            if (!string.IsNullOrEmpty(wfDiag.Guid)) // guid check first
            {
                crit = CriteriaOperator.Parse("wfguid = ?", wfDiag.Guid);
                bGuid = true;
            }
            else if (wfDiag.ID >= 0)
            {
                crit = CriteriaOperator.Parse("wftype = ? And wfflowid = ?", nType, wfDiag.ID);
                bId = true;
            }
            else if (!string.IsNullOrEmpty(wfDiag.Name))
            {
                CriteriaOperator nameCrit = CriteriaOperator.Parse("wf_flow_name = ? and CompoundKey1.wf_nodeid = ?", wfDiag.Name, 0);

                if (wfDiag.Type == WorkflowType.Template)
                {
                    // lok workflow templ head
                    workflowtempl wfDiagTempl = aSession.FindObject<workflowtempl>(nameCrit);

                    if (wfDiagTempl != null)
                    {
                        wfDiag.ID = wfDiagTempl.CompoundKey1.wf_flowid;
                        crit = CriteriaOperator.Parse("wftype = ? And wfflowid = ?", nType, wfDiag.ID);
                        bId = true;
                    }
                }
            }

            XPLiteObject wfHead = null;

            if (crit != null)
                wfHead = (XPLiteObject)aSession.FindObject(nwfHeadType, crit);

            int oldwftype = -1;
            int newwfflowid = -1;

            // A guid or id that matches nothing throws instead of creating a head. A name that
            // matches nothing, or a negative ID with no guid, goes on to create a new head with a
            // fresh guid.
            if (wfHead == null)
            {
                if (bGuid)
                    throw new ArgumentException("Cannot find existing workflow with GUID --> " + wfDiag.Guid);
                if (bId)
                    throw new ArgumentException("Cannot find existing workflow with ID --> " + wfDiag.ID.ToString());

                wfHead = (XPLiteObject)Activator.CreateInstance(nwfHeadType, aSession);

                wfHead.SetMemberValue("wfguid", ELOTools.NewGuid());
                wfHead.SetMemberValue("wftstampsync", "");
                wfHead.SetMemberValue("wfstatus", 0);
                wfHead.SetMemberValue("wfparent", 0);
                wfHead.SetMemberValue("callnodeid", 0);
            }
            else
            {
                oldwftype = (int)wfHead.GetMemberValue("wftype");
            }

            // A new flow id is drawn from the sequence when the head is new or its stored type
            // changes, except when an instance becomes completed, which keeps its id. Example: a
            // head stored with wftype 0 written as an instance gets a new id; one stored with
            // wftype 1 written as completed keeps its id.
            if (oldwftype == -1 || !(oldwftype == nType || oldwftype == 1 && nType == 2))
            {
                if (!string.IsNullOrEmpty(seqname))
                {
                    string wfseqname = wfDiag.Type == WorkflowType.Template ? "workflowtempl" : "workflowactivedoc";
                    newwfflowid = GetNextArchiveSequenceValue(wfseqname, "wf_flowid", seqname, 0, true);
                    wfHead.SetMemberValue("wfflowid", newwfflowid);
                }
            }
            else
            {
                newwfflowid = (int)wfHead.GetMemberValue("wfflowid");
            }

            // make it fit for reserved workflow types
            wfHead.SetMemberValue("wftype", nType);
            wfHead.SetMemberValue("wftstamp", new ELOTimestamp().ToUTCTimestamp());

            wfHead.Save();

            wfDiag.ID = newwfflowid;
            wfDiag.Guid = Convert.ToString(wfHead.GetMemberValue("wfguid"));

            // Maps from properties to columns for the diagram type and the node type, read from
            // ELODBFieldAttribute; both maps are applied to each node row.
            Dictionary<ELODBFieldAttribute, PropertyInfo> attrsD = ELODBFieldAttribute.GetAttributes(wfDiag.GetType());
            Dictionary<ELODBFieldAttribute, PropertyInfo> attrsN = ELODBFieldAttribute.GetAttributes(typeof(ELOWorkflowNode));

            List<int> nodeIdList = new List<int>();

            BindingFlags nFlags = BindingFlags.Instance | BindingFlags.Public;

            foreach (ELOWorkflowNode wfNode in wfDiag.Nodes)
            {
                // Node rows are keyed by flow id and node id, so an existing node is updated in
                // place and a missing one is created with that compound key.
                CriteriaOperator nodeCrit = CriteriaOperator.Parse("CompoundKey1.wf_flowid = ? and CompoundKey1.wf_nodeid = ?", newwfflowid, wfNode.Id);

                XPLiteObject wfDiagNode = (XPLiteObject)aSession.FindObject(wfNodeType, nodeCrit);

                if (wfDiagNode == null)
                {
                    wfDiagNode = (XPLiteObject)Activator.CreateInstance(wfNodeType, aSession);

                    // Each node table has its own key struct type, so the key is set through the
                    // concrete class.
                    if (wfDiagNode is workflowtempl) {
                        var node = (workflowtempl)wfDiagNode;
                        node.CompoundKey1 = new workflowtempl.CompoundKey1Struct { wf_flowid = newwfflowid, wf_nodeid = wfNode.Id };
                    }
                    else if (wfDiagNode is workflowactivedoc) {
                        var node = (workflowactivedoc)wfDiagNode;
                        node.CompoundKey1 = new workflowactivedoc.CompoundKey1Struct { wf_flowid = newwfflowid, wf_nodeid = wfNode.Id };
                    }
                    else if (wfDiagNode is workflowcompletiondoc) {
                        var node = (workflowcompletiondoc)wfDiagNode;
                        node.CompoundKey1 = new workflowcompletiondoc.CompoundKey1Struct { wf_flowid = newwfflowid, wf_nodeid = wfNode.Id };
                    }
                }

                int i = 0;

                // Pass 0 copies diagram-level fields and pass 1 copies node-level fields; when
                // both map to the same column, the node value is written last and wins.
                for (i = 0; i < 2; i++)
                {
                    Dictionary<ELODBFieldAttribute, PropertyInfo> attrs = (i == 0) ? attrsD : attrsN;
                    object aSrcObj = (i == 0) ? (object)wfDiag : wfNode;

                    foreach (var kvp in attrs)
                    {
                        ELODBFieldAttribute attr = kvp.Key;
                        PropertyInfo pai = kvp.Value;
                        // pni is the target column property on the node row, looked up by the
                        // attribute's field name.
                        PropertyInfo pni = wfDiagNode.GetType().GetProperty(attr.FieldName, nFlags);

                        // test for name fields
                        if (!string.IsNullOrEmpty(attr.NameField))
                        {
                            // Fields with a NameField hold a user or group id; when that id is
                            // null or negative, it is resolved from the name instead.
                            object lookedupId = pai.GetValue(aSrcObj, null);

                            if (lookedupId == null || (lookedupId is int && (int)lookedupId < 0))
                            {
                                PropertyInfo pnai = aSrcObj.GetType().GetProperty(attr.NameField, nFlags);
                                // lookup group by name
                                string name = pnai.GetValue(aSrcObj) as string;

                                if (!string.IsNullOrEmpty(name))
                                {
                                    bool bIsGroup = false;

                                    // A trailing ';G' marks a group and ';U' a user; the suffix is
                                    // stripped before lookup. Example: 'Sales;G' looks up or
                                    // creates the group 'Sales'.
                                    if (name.EndsWith(";G"))
                                    {
                                        bIsGroup = true;
                                        name = name.Substring(0, name.Length - 2);
                                    }
                                    else if (name.EndsWith(";U"))
                                    {
                                        name = name.Substring(0, name.Length - 2);
                                    }

                                    // An unknown name is created as a new user or group with ID -1
                                    // through WriteUser, which writes the stored id back into
                                    // nUserInfo.
                                    if (!TestUser(name))
                                    {
                                        // create user
                                        ELOUserInfo nUserInfo = new ELOUserInfo
                                        {
                                            UserName = name,
                                            IsGroup = bIsGroup,
                                            ID = -1
                                        };

                                        WriteUser(nUserInfo, null);
                                        lookedupId = nUserInfo.ID;
                                    }
                                    else
                                    {
                                        lookedupId = LookupUserName(name);
                                    }
                                }
                            }

                            // Anything that is not an int after resolution, including an empty
                            // name with no id, is stored as -1.
                            if (lookedupId is int)
                            {
                                pni.SetValue(wfDiagNode, (int)lookedupId);
                            }
                            else
                            {
                                pni.SetValue(wfDiagNode, -1);
                            }
                        }
                        else
                        {
                            // Plain fields are only written to columns that exist on the row type
                            // and are writable.
                            if (pni != null && pni.CanWrite)
                            {
                                // Values that need no special conversion go through
                                // Convert.ChangeType to the column type, which throws when no
                                // conversion exists.
                                object value = pai.GetValue(aSrcObj, null);

                                // DateTime values bound for int columns are converted with
                                // ELOTools.GetELODate, and 0 is stored when it yields no value.
                                if (value is DateTime && pni.PropertyType.Equals(typeof(int)))
                                {
                                    // transfer date values to ELO Date format
                                    DateTime aDate = (DateTime)value;
                                    int? aELODate = ELOTools.GetELODate(aDate);
                                    if (aELODate.HasValue)
                                        pni.SetValue(wfDiagNode, aELODate);
                                    else
                                        pni.SetValue(wfDiagNode, 0);
                                }
                                else if (pni.PropertyType == typeof(byte[]) && value is string)
                                {
                                    // Strings bound for binary columns are stored as their UTF-8
                                    // bytes.
                                    pni.SetValue(wfDiagNode, Encoding.UTF8.GetBytes(value as string));
                                }
                                else
                                    pni.SetValue(wfDiagNode, Convert.ChangeType(value, pni.PropertyType));
                            }
                        }
                    }
                }

                // now look for the succ property
                var nodeMatrix = wfDiag.InnerDiagram.matrix;
                // Successors are the nodeTo ends of matrix associations that start at this node,
                // in association order; a missing matrix or association list yields no successors.
                List<int> succIds = nodeMatrix != null ? nodeMatrix.assocs?.Where(assoc => assoc.nodeFrom == wfNode.Id).Select(assoc => assoc.nodeTo).ToList() : null;
                if (succIds == null) succIds = new List<int>();

                List<int> succIdList = succIds;

                // Fills those of the columns wf_succ_0 to wf_succ_19 that the row type has.
                // Example: successors [3, 5] give wf_succ_0 = 3, wf_succ_1 = 5 and -1 in every
                // other slot; successors past the twentieth are not stored.
                for (int j = 0; j <= 19; j++)
                {
                    string succId = "wf_succ_" + j.ToString();
                    PropertyInfo pni = wfDiagNode.GetType().GetProperty(succId, nFlags);

                    if (pni != null)
                    {
                        int aSucc = -1;

                        if (succIdList.Count > j)
                            aSucc = succIdList[j];

                        pni.SetValue(wfDiagNode, aSucc);
                    }
                }

                wfDiagNode.Save();
                // Records the node id so the cleanup below keeps this row.
                nodeIdList.Add(wfNode.Id);
            }

            // nodes no longer in the diagram are removed
            foreach (XPLiteObject oldNode in new XPCollection(aSession, wfNodeType, CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", newwfflowid)).Cast<XPLiteObject>().ToList())
            {
                // Reads wf_nodeid from the compound key by reflection because the key struct
                // differs per node table; rows of this flow id whose node id was not written in
                // this call are deleted.
                object oldKey = oldNode.GetMemberValue("CompoundKey1");
                if (!nodeIdList.Contains((int)oldKey.GetType().GetProperty("wf_nodeid").GetValue(oldKey)))
                    oldNode.Delete();
            }

            // Commits only when a transaction is open on the session.
            if (aSession.InTransaction)
                aSession.CommitTransaction();
        }

        #endregion

        #region Document Support

        /// <summary>
        /// Overload that supplies a new transfer status object.
        /// </summary>
        public void DownloadDocument(string guidObject, ref string fileName)
        {
            DownloadDocument(guidObject, ref fileName, new ELOTransferStatus());
        }

        /// <summary>
        /// Passing 0 as documentid makes the full overload take it from the object.
        /// </summary>
        public void DownloadDocument(string guidObject, Stream docStream, ref string docExtension, ELOTransferStatus transferStatus)
        {
            int documentid = 0;
            DownloadDocument(guidObject, docStream, ref docExtension, transferStatus, ref documentid);
        }

        /// <summary>
        /// Supplies an empty md5 holder and passes on to the full overload.
        /// </summary>
        public void DownloadDocument(string guidObject, Stream docStream, ref string docExtension, ELOTransferStatus transferStatus, ref int documentid)
        {
            string documentmd5 = string.Empty;
            DownloadDocument(guidObject, docStream, ref docExtension, transferStatus, ref documentid, ref documentmd5);
        }

        /// <summary>
        /// Streams the stored file of a document into docStream and reports its extension, md5 and
        /// progress through the ref arguments and transferStatus. A positive documentid selects
        /// that elodmdocs entry directly; otherwise the object's objdoc is used.
        /// </summary>
        public void DownloadDocument(string guidObject, Stream docStream, ref string docExtension, ELOTransferStatus transferStatus, ref int documentid, ref string documentmd5)
        {
            objekte theDocument = getObjById(guidObject, null);
            // An unknown object only throws here when its objdoc is needed, that is when
            // documentid is 0 or negative.
            if (documentid <= 0) documentid = (theDocument ?? throw new ArgumentException("Invalid object with id " + guidObject)).objdoc;

            var sess = this.m_arcDbConnection.Session;
            var archiveDoc = sess.GetObjectByKey<elodmdocs>(documentid);
            if (archiveDoc == null) throw new Exception("Cannot find elodmdocs entry for document " + documentid);
            // Up to five path ids are tried in order; zero or negative ids are skipped, and the
            // first one whose file exists is used.
            var pathIds = new List<int>(new[] { archiveDoc.pathid, archiveDoc.pathid2, archiveDoc.pathid3, archiveDoc.pathid4, archiveDoc.pathid5 });
            foreach (var pathid in pathIds)
            {
                if (pathid <= 0) continue;

                var pathBuilder = new Belveza.DMS.EloNativeClient.ELO.EloDocumentPathBuilder();

                var curPath = this.resolveDocPath(pathid, GetDocumentPathFlags.Default);
                var fileExt = archiveDoc.ext;

                // The stored extension may lack a leading dot, so one is added: 'pdf' becomes
                // '.pdf'.
                if (!fileExt.StartsWith(".")) fileExt = "." + fileExt;

                // The relative file path is built from the document id, the path's scatter info
                // and the document md5, then joined to the resolved base path of that path id.
                var relativePath = pathBuilder.BuildPath(documentid, (Belveza.DMS.EloNativeClient.ELO.EloDocumentPathBuilder.ScatterInfo)sess.GetObjectByKey<elodmpath>(pathid).scatterinfo, archiveDoc.md5);

                var fileName = Path.Combine(curPath, relativePath) + fileExt;
                if (File.Exists(fileName))
                {
                    documentmd5 = archiveDoc.md5;
                    docExtension = fileExt;
                    // Copies in 64 KB chunks and checks transferStatus.Cancel before each read;
                    // TotalBytes is set from the stored size so callers can compare it with
                    // BytesTransferred.
                    var buffer = new byte[65536];
                    transferStatus.TotalBytes = archiveDoc.docsize;
                    using (var fileStream = File.OpenRead(fileName))
                    {
                        while (transferStatus.Cancel == false)
                        {
                            var bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                            if (bytesRead <= 0) break;
                            docStream.Write(buffer, 0, bytesRead);
                            transferStatus.BytesTransferred += bytesRead;
                        }
                    }
                    // A cancelled copy also returns here, leaving only the bytes written so far in
                    // docStream.
                    return;
                }
            }
            // Reached when no path id yields an existing file.
            throw new FileNotFoundException("Cannot find the file of document " + documentid);
        }

        #endregion
    }
}
