/*
 * Reads and writes archive records through XPO sessions and maps them to and from the wrapper's
 * ELO object types: notes, repository nodes, reminders, user profiles, passwords, workflows,
 * document masks with their lines and aspect associations, aspects with their lines, and document
 * paths. Readers look up a row by id, GUID or name and copy its columns into a new wrapper object.
 * Writers find or create the row, overwrite its columns, save it, then sync child rows: rows
 * matching the input are updated, missing ones are created, and leftovers are deleted. Passwords
 * are stored as bcrypt hashes, while older MD5 values still verify.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Management;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIndexServerBS.ELOIXWrapperBase
    {
        /// <summary>
        /// Turns a note into StoredNotePayloadPrefix followed by JSON, so a stored string can later
        /// be told apart from plain text. Null properties are left out and reference cycles are
        /// cut, which keeps the payload small and lets the serializer finish on cyclic graphs.
        /// </summary>
        static string SerializeStoredNote(EloixClient.IndexServer.Note note)
        {
            try
            {
                var options = new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                    ReferenceHandler = ReferenceHandler.IgnoreCycles
                };
                return StoredNotePayloadPrefix + JsonSerializer.Serialize(note, options);
            }
            catch
            {
                // If serialization throws, only readable text is kept: the description, else the
                // note text, else an empty string. This value has no prefix, so
                // DeserializeStoredNote cannot turn it back into a Note.
                return note?.desc ?? note?.noteText?.text ?? string.Empty;
            }
        }

        /// <summary>
        /// Reverses SerializeStoredNote. It returns null both for values that are not a serialized
        /// payload and for payloads whose JSON fails to parse, so callers cannot tell the two cases
        /// apart.
        /// </summary>
        static EloixClient.IndexServer.Note DeserializeStoredNote(string value)
        {
            if (!IsSerializedNotePayload(value))
                return null;

            try
            {
                // Strips the prefix so that only the JSON body reaches the deserializer.
                var json = value.Substring(StoredNotePayloadPrefix.Length);
                return JsonSerializer.Deserialize<EloixClient.IndexServer.Note>(json);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the notes attached to an object as ELONote wrappers. An object id that does not
        /// resolve gives an empty array, not an exception.
        /// </summary>
        public ELOIndexServerBS.Objects.ELONote[] ReadNotes(string objectId)
        {
            var objekt = getObjById(objectId);
            if (objekt == null)
                return Array.Empty<ELONote>();

            var result = new List<ELONote>();
            // Only notes whose notestatus is 0 are loaded. No sort is given to XPO, so the order
            // is set in memory on the next line.
            var notes = new DevExpress.Xpo.XPCollection<haftnotiz>(m_arcDbConnection.Session, DevExpress.Data.Filtering.CriteriaOperator.Parse("parentid = ? And notestatus = 0", objekt), Array.Empty<DevExpress.Xpo.SortProperty>());
            foreach (var note in notes.OrderBy(item => item.noteid))
            {
                result.Add(convertToNote(note));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds a repository node for the object with the given id, and adds more data depending
        /// on readFlags. An unknown id throws instead of returning null.
        /// </summary>
        public ELORepositoryNode ReadNode(string guid, ReadNodeFlags readFlags)
        {
            ELORepositoryNodeXpo retVal = null;
            objekte o = getObjById(guid);
            if (o != null)
            {
                try
                {
                    // Both reloads pull fresh values from the database, so a cached object in the
                    // session does not return stale columns or keys. Reload failures are ignored
                    // and the cached state is used instead.
                    o.Reload();
                }
                catch
                {
                }
                try
                {
                    o.objkeysCollection.Reload();
                }
                catch
                {
                }
                retVal = new ELORepositoryNodeXpo(o, this);

                // The replacement set is attached to every node returned, whatever the flags are.
                retVal.SetReplSet(BuildReplSet(o));

                if ((readFlags & ReadNodeFlags.ReturnAspects) == ReadNodeFlags.ReturnAspects)
                    ReadAspectData(retVal, o);

                // Document versions are fetched only when ReturnDocuments is requested and the
                // object's objtype is 254 or greater. Other objects get no versions even when the
                // flag is set.
                if ((readFlags & ReadNodeFlags.ReturnDocuments) == ReadNodeFlags.ReturnDocuments && o.objtype >= 254)
                {
                    retVal.SetDocumentVersions(GetDocumentVersions(o.objguid));
                }
                // Stores the flags on the node so that later code can see which optional parts
                // were loaded.
                retVal.ReadNodeFlags = readFlags;
            }
            else
            {
                throw new Exception("Object with the id " + guid + " does not exist");
            }
            return retVal;
        }

        /// <summary>
        /// Loads a reminder by its numeric key and returns null if none exists. With doLock the
        /// lock is written to the database before any fields are copied.
        /// </summary>
        public ELOIndexServerBS.Objects.ELOReminder ReadReminder(int reminderId, bool doLock)
        {
            ELOIndexServerBS.Objects.ELOReminder o = null;
            Session s = m_arcDbConnection.Session;

            wiedervorlage wv = (wiedervorlage)s.GetObjectByKey(typeof(wiedervorlage), reminderId);
            if (wv == null)
                return null;

            if (doLock)
            {
                // The lock records the active user's id in wvlock and is saved at once, so other
                // readers can see it straight away.
                wv.wvlock = m_activeUserId;
                wv.Save();
            }
            o = new ELOIndexServerBS.Objects.ELOReminder(new Reminder());

            o.ID = wv.wvident;
            o.ObjectId = wv.parentid;
            o.ObjectType = wv.parenttype;
            o.ReceiverId = wv.userowner;
            o.SenderId = wv.userfrom;
            o.Priority = wv.prio;
            o.ShortName = wv.short_;
            o.Description = wv.wvdesc;

            o.CreateDate = getEloDate(wv.createdate);
            o.PromptDate = getEloDate(wv.wvdate);
            // The due date is optional and is only set when the column has a value.
            if (wv.duedate.HasValue)
                o.DueDate = getEloDate(wv.duedate.Value);

            // The parent object is looked up in the same session to add its GUID. If that object
            // is missing, ObjectGuid stays unset.
            objekte obj = getObjById(wv.parentid.ToString(), s);
            if (obj != null)
            {
                o.ObjectGuid = obj.objguid;
            }

            // Receiver and sender names are resolved from their numeric ids. A user that cannot be
            // found leaves the matching name empty and does not cause an error.
            userdata receiver = getUserById(new IdNameGuid(wv.userowner.ToString()), null);
            userdata sender = getUserById(new IdNameGuid(wv.userfrom.ToString()), null);
            if (receiver != null)
                o.ReceiverName = receiver.username;
            if (sender != null)
                o.SenderName = sender.username;

            return o;
        }

        /// <summary>
        /// Builds a profile from two sets of profileopts rows: the user's own rows and the rows
        /// stored under user id int.MaxValue, which are returned as defaults. Group options are
        /// always empty, and groupId is -1.
        /// </summary>
        public override ELOIndexServerBS.Objects.ELOUserProfile ReadUserProfile(string userId)
        {
            userdata user = getUser(userId);
            // If no user record matches, ResolveProfileUserId supplies the id, so a profile can
            // still be read for an id that has no userdata row.
            var resolvedUserId = user?.userid ?? ResolveProfileUserId(userId);
            var session = m_arcDbConnection.Session;

            // Options are sorted by key without regard to case, and each value goes through
            // SanitizeProfileOptionValue before it is returned.
            var userOptions = new DevExpress.Xpo.XPCollection<profileopts>(session, DevExpress.Data.Filtering.CriteriaOperator.Parse("CompoundKey1.userid = ?", resolvedUserId), Array.Empty<DevExpress.Xpo.SortProperty>())
                .Cast<profileopts>()
                .OrderBy(x => x.CompoundKey1.optkey, StringComparer.OrdinalIgnoreCase)
                .Select(x => new EloixClient.IndexServer.KeyValue(
                    x.CompoundKey1.optkey,
                    SanitizeProfileOptionValue(x.CompoundKey1.optkey, x.optvalue)
                ))
                .ToArray();

            var defaultOptions = new DevExpress.Xpo.XPCollection<profileopts>(session, DevExpress.Data.Filtering.CriteriaOperator.Parse("CompoundKey1.userid = ?", int.MaxValue), Array.Empty<DevExpress.Xpo.SortProperty>())
                .Cast<profileopts>()
                .OrderBy(x => x.CompoundKey1.optkey, StringComparer.OrdinalIgnoreCase)
                .Select(x => new EloixClient.IndexServer.KeyValue(
                    x.CompoundKey1.optkey,
                    SanitizeProfileOptionValue(x.CompoundKey1.optkey, x.optvalue)
                ))
                .ToArray();

            return new ELOIndexServerBS.Objects.ELOUserProfile(new UserProfile()
            {
                userId = resolvedUserId.ToString(),
                options = userOptions,
                userOptions = userOptions,
                groupOptions = Array.Empty<EloixClient.IndexServer.KeyValue>(),
                defaultOptions = defaultOptions,
                groupId = -1
            });
        }

        /// <summary>
        /// Creates the value to store for a password. An empty or null password is stored as an
        /// empty string, and VerifyUserPassword then rejects every input for it.
        /// </summary>
        static string CreateStoredUserPasswordHash(string password)
        {
            if (string.IsNullOrEmpty(password))
                return string.Empty;

            // A value that already looks like a bcrypt hash is stored as it is. This keeps an
            // existing hash from being hashed a second time when it is written back.
            if (LooksLikeBcryptHash(password))
                return password;

            return BCrypt.Net.BCrypt.HashPassword(password);
        }

        /// <summary>
        /// Checks a password against the stored value. A value with a bcrypt prefix goes to
        /// BCrypt.Verify, and any other value is compared to an MD5 string of the input.
        /// </summary>
        static bool VerifyUserPassword(string storedPasswordHash, string providedPassword)
        {
            // A missing stored hash or a null input always fails, and no hashing is done.
            if (string.IsNullOrEmpty(storedPasswordHash) || providedPassword == null)
                return false;

            if (LooksLikeBcryptHash(storedPasswordHash))
            {
                try
                {
                    // A malformed bcrypt string makes Verify throw. The catch turns that into a
                    // failed login instead of an exception.
                    return BCrypt.Net.BCrypt.Verify(providedPassword, storedPasswordHash);
                }
                catch
                {
                    return false;
                }
            }

            var legacyMd5 = ELOTools.MD5String(providedPassword);
            // The MD5 comparison ignores case, so an upper-case or lower-case hex digest in
            // storage matches either way.
            return string.Compare(storedPasswordHash, legacyMd5, true) == 0;
        }

        /// <summary>
        /// Tells bcrypt hashes apart from older values by their ordinal prefix alone: $2a$, $2b$,
        /// $2x$ or $2y$. It does not check the rest of the string.
        /// </summary>
        static bool LooksLikeBcryptHash(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            return value.StartsWith("$2a$", StringComparison.Ordinal) ||
                   value.StartsWith("$2b$", StringComparison.Ordinal) ||
                   value.StartsWith("$2x$", StringComparison.Ordinal) ||
                   value.StartsWith("$2y$", StringComparison.Ordinal);
        }

        /// <summary>
        /// Stores the password as a bcrypt hash.
        /// Existing legacy MD5 hashes remain verifiable via VerifyUserPassword's fallback.
        /// </summary>
        public void SetUserPassword(string userName, string password)
        {
            userdata user = getUser(userName);
            if (user != null)
            {
                user.userpwd = CreateStoredUserPasswordHash(password);
                user.Save();
            }
            else
            {
                // An unknown user name throws, and nothing is written.
                throw new Exception("Cannot find user " + userName);
            }
        }

        /// <summary>
        /// Starts a workflow instance for an object from a template. It copies every template node
        /// into new active-node rows under a freshly drawn flow id, then activates the first node.
        /// It returns that flow id.
        /// </summary>
        public int StartWorkflow(string guid, string wfTemplate, string wfInstanceName)
        {
            workflowhead wfh = ResolveWorkflowHead(wfTemplate, ELOIndexServerBS.WorkflowType.StandardWorkflow);

            if (wfh == null)
                throw new Exception("Invalid workflow template " + wfTemplate);

            objekte obj = getObjById(guid);
            if (obj == null)
                throw new Exception("Object is invalid " + guid);

            // Template nodes are sorted by node id in ascending order, so the first copied node,
            // which is the one activated later, is the node with the lowest id.
            XPCollection<workflowtempl> templates = new XPCollection<workflowtempl>(wfh.Session, CriteriaOperator.Parse("CompoundKey1.wf_flowid = ?", wfh.wfflowid), new SortProperty("CompoundKey1.wf_nodeid", DevExpress.Xpo.DB.SortingDirection.Ascending));

            Type typeOfWorkflowHead = typeof(workflowhead);
            // The new head row is created through reflection with the template's session, so it is
            // saved in the same unit of work as the node rows.
            XPLiteObject wfhInstance = (XPLiteObject)Activator.CreateInstance(typeOfWorkflowHead, new object[] { wfh.Session });
            
            string sequenceName = "workflowactivedoc_wf_flowid";
            // One sequence value serves as the flow id of both the new head and all its active
            // nodes, which links them together.
            int wfFlowId = m_arcDbConnection.Connection.GetSequenceValue(sequenceName, null);

            wfhInstance.SetMemberValue("wfguid", ELOIndexServerBS.ELOTools.NewGuid());
            wfhInstance.SetMemberValue("wftstampsync", "");
            wfhInstance.SetMemberValue("wfstatus", 0);
            wfhInstance.SetMemberValue("wfparent", 0);
            wfhInstance.SetMemberValue("wftype", 1);
            wfhInstance.SetMemberValue("callnodeid", 0);
            wfhInstance.SetMemberValue("wftstamp", new ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp());
            wfhInstance.SetMemberValue("wfflowid", wfFlowId);
            wfhInstance.Save();

            workflowactivedoc firstActivatedNode = null;
            foreach (workflowtempl template in templates)
            {
                workflowactivedoc doc = new workflowactivedoc(wfh.Session);

                // Copies each public property of the template onto the active-node row with the
                // same name. A property that is missing or cannot be set on the target throws, and
                // that exception is ignored, so only the properties both types share are copied.
                foreach (PropertyInfo pi in template.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    try
                    {
                        object oValue = pi.GetValue(template, null);
                        PropertyInfo pi2 = doc.GetType().GetProperty(pi.Name, BindingFlags.Public | BindingFlags.Instance);
                        pi2.SetValue(doc, oValue, null);
                    }
                    catch (Exception)
                    {
                    }
                }
                // The key is replaced after the copy, because the copied key would still point to
                // the template's flow. The node id is kept, and the flow id is changed to the new
                // instance.
                doc.CompoundKey1 = new workflowactivedoc.CompoundKey1Struct();
                doc.CompoundKey1.wf_nodeid = template.CompoundKey1.wf_nodeid;
                doc.CompoundKey1.wf_flowid = wfFlowId;
                if (obj != null)
                    doc.wf_eloobjid = obj.objid;
                // The instance name overrides the template's flow name only when one is given.
                if (!string.IsNullOrEmpty(wfInstanceName))
                    doc.wf_flow_name = wfInstanceName;
                
                doc.Save();

                if (firstActivatedNode == null)
                    firstActivatedNode = doc;
            }

            // Only the first saved node is activated. The other nodes wait until the flow reaches
            // them.
            ActivateOrConfirmFlowNode(firstActivatedNode, true, null, null);

            return wfFlowId;
        }

        public void WriteMask(ELODocMask docMask)
        {
            WriteMaskInternal(docMask);
        }

        /// <summary>
        /// Creates or updates a document mask and then brings its lines and aspect associations
        /// into line with the input. Number and GUID are written back into docMask so that the
        /// caller learns the values that were assigned.
        /// </summary>
        public virtual void WriteMaskInternal(ELODocMask docMask, Session session = null)
        {
            if (session == null)
            {
                session = m_arcDbConnection;
            }
            IdNameGuid id = new IdNameGuid(docMask.Number.ToString(),docMask.GUID,docMask.Name);
            docmasks mask = null;
            // The mask is looked up by number, GUID and name together. Only when none of them
            // matches is a new row created with a sequence number and a GUID.
            mask = getMaskById(id, session);
            if (mask == null)
            {
                mask = new docmasks(session);
                if (docMask.Number <= 0)
                    docMask.Number = GetNextArchiveSequenceValue("docmasks", "maskno", null, 0, true);
                if (string.IsNullOrWhiteSpace(docMask.GUID))
                    docMask.GUID = ELOIndexServerBS.ELOTools.NewGuid();
                mask.maskno = docMask.Number;
                mask.maskguid = docMask.GUID;
            }
            mask.maskacl = docMask.ACL;
            mask.maskbarcode = docMask.Barcode;
            mask.maskstatus = docMask.Status;
            mask.sordtype = docMask.SordType;
            mask.lifetime = docMask.Lifetime;
            mask.dataorg = (int)docMask.DataOrg;
            mask.maskindex = docMask.Index;
            mask.maskname = docMask.Name;
            mask.maskflowid = docMask.FlowID;
            mask.maskflowid2 = docMask.FlowID2;
            if (!string.IsNullOrEmpty(docMask.PackageName))
                mask.packagename = getPackageById(docMask.PackageName);
            mask.maskflags = (int)docMask.Flags;
            mask.masktstamp = new ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp();
            mask.masktstampsync = new ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp();
            mask.maskdacl = docMask.DocumentACL;
            // A document path of "0", in any case, stores 0 directly. Any other value must name an
            // existing path, or an ArgumentException is thrown before the mask is saved.
            if (string.Compare(docMask.DocumentPath, "0", true) == 0)
            {
                mask.maskdpath = 0;
            }
            else
            {
                elodmpath path = getDocPathById(docMask.DocumentPath);
                if (path == null)
                    throw new ArgumentException("Invalid document path " + docMask.DocumentPath);
                mask.maskdpath = path.pathid;
            }
            // Tab names are stored as one string joined by "|". With no tabs, an empty string is
            // stored.
            if (docMask.Tabs != null && docMask.Tabs.Length > 0)
                mask.masktext = string.Join("|", docMask.Tabs);
            else
                mask.masktext = string.Empty;
            mask.Save();
            docMask.GUID = mask.maskguid;

            if (docMask.Lines != null)
            {
                // Line indexes are given again in sequence from 0, so whatever index the caller
                // passes is overwritten on each line.
                int maskLinePosition = 0;
                var existingLines = new DevExpress.Xpo.XPCollection<masklines>(session, DevExpress.Data.Filtering.CriteriaOperator.Parse("CompoundKey1.maskno = ?", mask.maskno), Array.Empty<DevExpress.Xpo.SortProperty>()).Cast<masklines>().ToList();
                var existingByLineIndex = existingLines.ToDictionary(x => x.CompoundKey1.mlineno);
                var retainedIndexes = new HashSet<int>();
                foreach (ELODocMaskLine docMaskLine in docMask.Lines)
                {
                    // Positions 51 through 59 are never used. For example, the first 51 lines get
                    // 0 to 50, and the 52nd line jumps to 60.
                    while (maskLinePosition >= 51 && maskLinePosition <= 59)
                        maskLinePosition = 60;
                    docMaskLine.Index = maskLinePosition++;
                    retainedIndexes.Add(docMaskLine.Index);
                    // A line whose index already exists is updated in place, and a new index
                    // creates a row. Either way the key is set again so that it points to the
                    // saved mask.
                    if (!existingByLineIndex.TryGetValue(docMaskLine.Index, out var maskLine))
                    {
                        maskLine = new masklines(session);
                        maskLine.CompoundKey1 = new masklines.CompoundKey1Struct { maskno = mask, mlineno = docMaskLine.Index };
                        existingByLineIndex[docMaskLine.Index] = maskLine;
                    }
                    else
                    {
                        maskLine.CompoundKey1 = new masklines.CompoundKey1Struct { maskno = mask, mlineno = docMaskLine.Index };
                    }
                    maskLine.linedefault = docMaskLine.DefaultValue;
                    maskLine.validateexpression = docMaskLine.ValidateExpression;
                    maskLine.linemin = docMaskLine.Min;
                    maskLine.linemax = docMaskLine.Max;
                    maskLine.linebez = docMaskLine.Caption;
                    maskLine.linescript = string.IsNullOrEmpty(docMaskLine.ServerScriptName) ? string.Empty : docMaskLine.ServerScriptName;
                    maskLine.linecomment = string.IsNullOrEmpty(docMaskLine.Comment) ? string.Empty : docMaskLine.Comment;
                    maskLine.linetab = docMaskLine.TabIndex;
                    maskLine.lineacl = docMaskLine.ACL;
                    // The stored line type is the enum value minus 3000, so for example 3001 is
                    // stored as 1.
                    maskLine.linetype = (int)(docMaskLine.Type) - 3000;
                    maskLine.linekey = docMaskLine.Name;
                    maskLine.Save();
                    WriteMaskLineTemplate(docMaskLine, session);
                }
                // Rows whose index was not produced by this call are deleted. This means
                // shortening the list removes the rows at the end.
                foreach (var staleLine in existingLines.Where(x => !retainedIndexes.Contains(x.CompoundKey1.mlineno)).ToArray())
                {
                    staleLine.Delete();
                }
            }
            try
            {
                // The mask and its lines are reloaded so that later reads through this mask see
                // the saved state. Reload errors are ignored.
                mask.Reload();
            }
            catch
            {
            }
            try
            {
                mask.lines.Reload();
            }
            catch
            {
            }
            // The cache is rebuilt after the save, so that masks read later through the cache
            // include this change.
            m_docMaskCache = new ELODocMaskCache(this);
            if (docMask.AspectAssocs != null)
            {
                var existingAssociations = new DevExpress.Xpo.XPCollection<aspectassoc>(session, CriteriaOperator.Parse("CompoundKey1.maskid = ?", mask.maskno), Array.Empty<SortProperty>());
                var retainedAssociationNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Associations are matched by name and stay in sync with the input. A null value
                // is treated as a default AspectAssoc.
                foreach (var assoc in docMask.AspectAssocs)
                {
                    var associationName = assoc.Key;
                    var docMaskAspectAssoc = assoc.Value ?? new EloixClient.IndexServer.AspectAssoc();
                    retainedAssociationNames.Add(associationName);
                    aspectassoc a = session.FindObject<aspectassoc>(DevExpress.Data.Filtering.CriteriaOperator.Parse("CompoundKey1.maskid = ? And CompoundKey1.name = ?", mask.maskno, associationName));
                    if (a == null)
                    {
                        a = new aspectassoc(session);
                        a.CompoundKey1 = new aspectassoc.CompoundKey1Struct { maskid = mask.maskno, name = associationName, aspectid = docMaskAspectAssoc.aspectId };
                    }
                    else if (a.CompoundKey1.aspectid != docMaskAspectAssoc.aspectId)
                    {
                        a.Delete();
                        a = new aspectassoc(session);
                        a.CompoundKey1 = new aspectassoc.CompoundKey1Struct { maskid = mask.maskno, name = associationName, aspectid = docMaskAspectAssoc.aspectId };
                    }
                    a.translationkey = docMaskAspectAssoc.translationKey;
                    a.cardinality = (int)docMaskAspectAssoc.cardinality;
                    a.acl = docMaskAspectAssoc.acl;
                    a.assocflags = 0;
                    a.extending = string.Empty;
                    a.packagename = string.Empty;
                    a.Save();
                    
                }
                // Associations whose names were not in the input are deleted. The comparer of
                // retainedAssociationNames ignores case.
                foreach (var staleAssociation in existingAssociations.Where(i => !retainedAssociationNames.Contains(i.CompoundKey1.name)).ToArray())
                {
                    staleAssociation.Delete();
                }
            }
            // Only masks whose data is organised by aspect trigger EnsureAdditionalTables after
            // all rows are written.
            if (docMask.DataOrg == ELOIndexServerBS.DocMaskDataOrg.DM_ORG_ASPECT)
            {
                EnsureAdditionalTables();
            }
        }

        /// <summary>
        /// Creates or updates an aspect and its lines, then makes sure its data table exists. With
        /// mergeLines false, all existing lines are deleted before the input lines are written.
        /// </summary>
        public void WriteAspect(ELOIndexServerBS.Objects.ELOAspect aspect, bool mergeLines = true)
        {
            if (aspect == null)
                throw new ArgumentNullException(nameof(aspect));
            if (string.IsNullOrWhiteSpace(aspect.Name))
                throw new ArgumentException("Aspect.Name must have a value", nameof(aspect));

            var session = m_arcDbConnection.Session;
            var id = new IdNameGuid(aspect.Id.ToString(), aspect.Guid, aspect.Name);
            var dbAspect = getAspectById(id, session);
            if (dbAspect == null)
            {
                dbAspect = new aspects(session);
                // A new aspect with no positive id takes the next sequence value for the aspects
                // type, and a missing GUID gets a new one.
                if (aspect.Id <= 0)
                    aspect.Id = XpoHelper.GetNextSequenceValue(session, typeof(aspects));
                if (string.IsNullOrWhiteSpace(aspect.Guid))
                    aspect.Guid = ELOIndexServerBS.ELOTools.NewGuid();
                dbAspect.id = aspect.Id;
                dbAspect.guid = aspect.Guid;
            }

            dbAspect.name = aspect.Name;
            dbAspect.lockid = aspect.LockId;
            dbAspect.translationkey = aspect.TranslationKey;
            dbAspect.tstamp = new ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp();
            dbAspect.tstampsync = dbAspect.tstamp;
            // Deletion is stored as status 1, and any other state as 0.
            dbAspect.status = aspect.Deleted ? 1 : 0;
            // The package name falls back to the GUID of the attached package object when
            // PackageName is blank.
            dbAspect.packagename = !string.IsNullOrWhiteSpace(aspect.PackageName) ? aspect.PackageName : aspect.Package?.Guid;
            dbAspect.Save();

            // The stored id and GUID are copied back so that the caller's aspect matches the
            // database.
            aspect.Id = dbAspect.id;
            aspect.Guid = dbAspect.guid;

            if (!mergeLines)
            {
                foreach (var line in new DevExpress.Xpo.XPCollection<aspectlines>(session, CriteriaOperator.Parse("CompoundKey1.aspectid = ?", dbAspect.id), Array.Empty<DevExpress.Xpo.SortProperty>()).ToArray())
                {
                    line.Delete();
                }
            }

            var existingLines = new DevExpress.Xpo.XPCollection<aspectlines>(session, CriteriaOperator.Parse("CompoundKey1.aspectid = ?", dbAspect.id), Array.Empty<DevExpress.Xpo.SortProperty>());
            var retainedLineKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Lines are written in key order, using the upper-case invariant form of each key. A
            // line's own Key overrides its dictionary key when the Key is set.
            foreach (var pair in ((IEnumerable)aspect.Lines).Cast<KeyValuePair<string, ELOAspectLine>>().OrderBy(i => i.Key.ToUpperInvariant()))
            {
                var aspectLine = pair.Value;
                var lineKey = string.IsNullOrWhiteSpace(aspectLine.Key) ? pair.Key : aspectLine.Key;
                retainedLineKeys.Add(lineKey);
                var lineType = (int)aspectLine.Type - 3000;
                var dbLine = existingLines.FirstOrDefault(i => string.Equals(i.CompoundKey1.linekey, lineKey, StringComparison.OrdinalIgnoreCase));
                // The line type is part of the compound key, so a changed type deletes the old row
                // and creates a new one. A line with the same key and type is updated in place.
                if (dbLine == null || dbLine.CompoundKey1.linetype != lineType)
                {
                    dbLine?.Delete();
                    dbLine = new aspectlines(session);
                    dbLine.CompoundKey1 = new aspectlines.CompoundKey1Struct
                    {
                        aspectid = dbAspect.id,
                        linetype = lineType,
                        linekey = lineKey
                    };
                }

                dbLine.lineflags = 0;
                dbLine.lineext = aspectLine.ExternalData;
                dbLine.linedefault = aspectLine.DefaultValue;
                dbLine.linenametrkey = aspectLine.NameTranslationKey;
                dbLine.linecomment = aspectLine.Comment;
                // Allowed mask ids are stored as a comma-separated list. An empty or null list is
                // stored as an empty string.
                dbLine.allowedrefmaskids = aspectLine.AllowedMaskIdsForKeywordingRelation != null && aspectLine.AllowedMaskIdsForKeywordingRelation.Count > 0
                    ? string.Join(",", aspectLine.AllowedMaskIdsForKeywordingRelation)
                    : string.Empty;
                dbLine.dynkeywordreference = aspectLine.DynamicKeywordingReference;
                dbLine.subtype = aspectLine.SubType;
                dbLine.linecommenttrkey = aspectLine.CommentTranslationKey;
                dbLine.maxtextlength = aspectLine.MaxTextLength;
                dbLine.Save();
            }
            // Only when mergeLines is false are lines whose keys are not in the input removed
            // here. In merge mode, lines that were not given are kept.
            foreach (var staleLine in existingLines.Where(i => !mergeLines && !retainedLineKeys.Contains(i.CompoundKey1.linekey)).ToArray())
            {
                staleLine.Delete();
            }

            // The data table is checked last, after all line rows are saved.
            EnsureAspectDataTable(aspect);
        }

        /// <summary>
        /// Packs the separate arguments into an ELODocPath and hands off to the overload that takes
        /// one.
        /// </summary>
        public void WriteDocumentPath(string pathNameOrId, string path = null, string userName = null, string password = null, string ftPath = null, string previewPath = null)
        {
            ELODocPath docPath = new ELODocPath() { Name = pathNameOrId, Path = path, UserName = userName, Password = password, FullTextPath = ftPath, PreviewPath = previewPath };
            WriteDocumentPath(docPath);
        }

        /// <summary>
        /// Returns whether a document path with the given name exists, comparing names without
        /// regard to case. It throws if the name is empty or there is no connection.
        /// </summary>
        public bool TestDocumentPath(ELODocPath docPath)
        {
            if (string.IsNullOrEmpty(docPath.Name))
                throw new ArgumentException("DocPath.Name is empty (" + docPath.ID + ")");
            if (m_arcDbConnection == null)
                throw new ArgumentException("m_arcDbConnection is empty");

            var id = new IdNameGuid(docPath.Name);
            elodmpath path = null;
            // A lookup is made only when the id parses as a name. Otherwise the method returns
            // false without querying.
            if (id.HasName)
                path = m_arcDbConnection.Session.FindObject<elodmpath>(CriteriaOperator.Parse("lower(pathname) = ?", id.Name.ToLower()));
            if (path != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
