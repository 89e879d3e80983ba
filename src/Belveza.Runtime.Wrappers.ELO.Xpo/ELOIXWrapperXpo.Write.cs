/*
 * Writes ELO repository entities (document paths, map data, map domains, mask line templates,
 * notes, repository nodes with their index keys, reminders and sord types) into archive tables
 * through DevExpress XPO sessions. Each write method looks up an existing row by a key (name, ID,
 * GUID or criteria), creates a new persistent object when none is found, copies fields from the
 * business object and then calls Save. Most methods use the shared m_arcDbConnection session,
 * while WriteMap can create and dispose its own unit of work. WriteNodeInternal does the most
 * work: it resolves the mask, finds or creates the objekte row, writes index keys to objkeys or to
 * a per-mask keywording table, and then handles attachments, the parent reference, the main
 * relation and parent child counts. Several methods write generated IDs or GUIDs back onto the
 * object they were given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using ISDA.Data.Xpo;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// Implementation of the base methods for the ELO IndexServer business layer
    /// using DevExpress XPO.
    /// </summary>
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase
    {
        /// <summary>
        /// Writes DocPath
        /// </summary>
        /// <param name="docPath">DocPath Object Name</param>
        public void WriteDocumentPath(ELODocPath docPath)
        {
            // The name is the lookup key for an existing path, so an empty name is rejected before
            // any database access; the message includes the path ID to identify the offending
            // object.
            if (String.IsNullOrEmpty(docPath.Name)) throw new ArgumentException("DocPath.Name is empty (" + docPath.ID.ToString() + ")");

            // Do we have a context?
            if (m_arcDbConnection == null) throw new ArgumentException("m_arcDbConnection is empty");

            // Get DocPath
            IdNameGuid lIng = new IdNameGuid(docPath.Name);
            // The lookup below compares lower(pathname) with the lowered name, so 'Base' and
            // 'base' match the same row; if IdNameGuid reports no name, no lookup runs and a new
            // row is created.
            elodmpath lDp = null;
            // Captured once so that a new row gets identical createdate and lastupdate strings in
            // the 14-digit yyyyMMddHHmmss form.
            DateTime lDt = DateTime.Now;

            // Look for DocPath
            if (lIng.HasName) lDp = m_arcDbConnection.Session.FindObject<elodmpath>(CriteriaOperator.Parse("lower(pathname) = ?", lIng.Name.ToLower()));

            // Do we have a DocPath?
            if (lDp == null)
            {
                // Create DocPath
                lDp = new elodmpath(m_arcDbConnection.Session);
                // The sequence is only consumed for new rows, so an existing path keeps its pathid
                // and createdate.
                lDp.pathid = GetNextArchiveSequenceValue("elodmpath", "pathid");
                lDp.createdate = lDt.ToString("yyyyMMddHHmmss");
            }

            // Set Data
            if (!String.IsNullOrEmpty(docPath.Path)) lDp.fullpath = docPath.Path;
            // Optional fields overwrite stored values only when the input has a value, so an
            // update with blank fields keeps what is in the table; the full-text and preview
            // columns take the expanded paths from the Get methods, not the raw properties.
            if (!String.IsNullOrEmpty(docPath.FullTextPath)) lDp.ftpath = docPath.GetFullFullTextPath();
            if (!String.IsNullOrEmpty(docPath.PreviewPath)) lDp.previewpath = docPath.GetFullPreviewPath();
            if (lIng.HasName) lDp.pathname = lIng.Name;
            if (!String.IsNullOrEmpty(docPath.UserName))
            {
                // Credentials are stored as 'user:password', or as the user name alone when no
                // password is set; with no user name the stored secretkey is left unchanged.
                if (!String.IsNullOrEmpty(docPath.Password)) lDp.secretkey = docPath.UserName + ":" + docPath.Password;
                else lDp.secretkey = docPath.UserName;
            }
            // Unlike the optional fields above, scatterinfo and lastupdate are overwritten on
            // every write.
            lDp.scatterinfo = docPath.ScatterInfo;
            lDp.lastupdate = lDt.ToString("yyyyMMddHHmmss");

            // Save it
            lDp.Save();
        }
        // EloDoc.WriteMap()
        /// <summary>
        /// Writes ELOMAP object
        /// </summary>
        /// <param name="md">ELOMAP or ELOMAPHEAD container</param>
        public void WriteMap(ELOMapData md)
        {
            // Passing null makes the overload create its own unit of work and dispose it when
            // done.
            WriteMap(md, null);
        }

        /// <summary>
        /// Writes one head row and one row per key value into the domain-specific map tables inside
        /// a transaction; a session passed in by the caller is used as is and not disposed.
        /// </summary>
        public void WriteMap(ELOMapData md, Session session = null)
        {
            // Set only when this method created the session, so that the finally block disposes
            // only sessions it owns.
            Boolean lOwnSession = false;

            // All three checks run before any session is created, so invalid input touches no
            // database state.
            if (String.IsNullOrEmpty(md.DomainName)) throw new ArgumentNullException("DomainName member must have a value");
            if (String.IsNullOrEmpty(md.ID)) throw new ArgumentException("ID member of map must be provided");
            int lObjId;
            // The ID is kept as a string for mapid and as the parsed integer for mapobjid; for
            // example "4711" gives mapid "4711" and mapobjid 4711.
            if (!Int32.TryParse(md.ID, out lObjId)) throw new ArgumentException("ID member must be numeric");

            try
            {
                // Stays null unless a new head row is created, so md.GUID is only replaced for new
                // maps.
                String lGuid = null;
                if (session == null)
                {
                    // A fresh unit of work from the connection, owned by this call.
                    session = m_arcDbConnection.NewUnitOfWork();
                    lOwnSession = true;
                }
                // The head and all key rows are written within this single transaction and
                // committed together at the end.
                session.BeginTransaction();

                // Table names
                String lMapHeadTableName = "maphead_" + md.DomainName;
                // Table names are built from the domain; for domain "test" the head goes to
                // maphead_test and the entries to map_test.
                String lMapTableName = "map_" + md.DomainName;
                String lMapHTableName = "maph_" + md.DomainName;

                // MapHead
                XPClassInfo lMapHeadTable = m_arcDbConnection.Connection.DataTableClasses.ContainsKey(lMapHeadTableName) ? m_arcDbConnection.Connection.DataTableClasses[lMapHeadTableName] : null;
                // Both classes are resolved by name from the connection's registry of dynamic data
                // tables, giving null when the name is not registered.
                XPClassInfo lMapTable = m_arcDbConnection.Connection.DataTableClasses.ContainsKey(lMapTableName) ? m_arcDbConnection.Connection.DataTableClasses[lMapTableName] : null;
                // The head row is identified by mapid alone.
                XpoDataTableObject lMapHead = (XpoDataTableObject)session.FindObject(lMapHeadTable, CriteriaOperator.Parse("mapid = ?", md.ID));

                // Mapheadinsert/update
                if (lMapHead == null)
                {
                    // A new head gets a generated GUID (also kept in lGuid for the write-back),
                    // the numeric object ID and a lock value of -1; an existing head keeps these.
                    lMapHead = (XpoDataTableObject)lMapHeadTable.CreateNewObject(session);
                    lMapHead.SetMemberValue("mapid", md.ID);
                    lMapHead.SetMemberValue("mapguid", lGuid = ELOTools.NewGuid());
                    lMapHead.SetMemberValue("mapobjid", lObjId);
                    lMapHead.SetMemberValue("maplockid", -1);
                }
                // The head timestamp is refreshed on every write, for new and existing maps alike.
                lMapHead.SetMemberValue("maptstamp", new ELOTimestamp().ToUTCTimestamp());
                lMapHead.Save();

                // Map
                foreach (ELOKeyValue lKeyValue in md.KeyValues)
                {
                    // Each entry is identified by mapid plus key, so an existing entry is
                    // overwritten; rows for keys absent from md.KeyValues are left as they are.
                    XpoDataTableObject lMap = (XpoDataTableObject)session.FindObject(lMapTable, CriteriaOperator.Parse("mapid = ? And mapkey = ?", md.ID, lKeyValue.Key));

                    // A null content type is stored as an empty string.
                    String mapcontenttype = lKeyValue.ContentType ?? "";
                    // Mapinsert/update
                    if (lMap == null)
                    {
                        // mapitemguid is set only when the entry is created, so updates keep the
                        // stored item GUID.
                        lMap = (XpoDataTableObject)lMapTable.CreateNewObject(session);
                        lMap.SetMemberValue("mapitemguid", ELOTools.NewGuid());
                    }
                    lMap.SetMemberValue("mapid", md.ID);
                    lMap.SetMemberValue("mapkey", lKeyValue.Key);
                    lMap.SetMemberValue("mapcontenttype", mapcontenttype);

                        // Exactly one of mapvalue and mapblob carries data; the other is cleared
                        // to "" or null so that switching a key between text and blob leaves no
                        // stale value behind.
                        if (lKeyValue.IsBlobValue)
                        {
                            lMap.SetMemberValue("mapvalue", "");
                            lMap.SetMemberValue("mapblob", lKeyValue.ByteValue);
                        }
                        else
                        {
                            lMap.SetMemberValue("mapvalue", lKeyValue.Value);
                            lMap.SetMemberValue("mapblob", null);
                        }
                    lMap.Save();
                }

                // The GUID is written back only after the commit has returned.
                session.CommitTransaction();

                // Set GUID
                if (lGuid != null) md.GUID = lGuid;
            }
            finally 
            {
                // A caller-supplied session stays open for the caller to keep using.
                if(lOwnSession)
                    session.Dispose();
            }

        }
        // EloDoc.WriteMapDomain()
        /// <summary>
        /// Writes ELOMAPDOMAIN
        /// </summary>
        public Boolean WriteMapDomain(String domainName, Int32 domainFlags = 7)
        {
            // Finds the domain by name and creates it if absent; the row is saved in every case,
            // but the return value is true only when the flags differ from the stored ones, e.g.
            // an existing domain with flags 7 written with 7 returns false.
            CriteriaOperator lCriteria = CriteriaOperator.Parse("mapdname = ?", domainName);
            Session lSession = m_arcDbConnection.Session;
            Boolean lModified = false;
            mapdomain md = lSession.FindObject<mapdomain>(lCriteria);

            if (md == null)
            {
                md = new mapdomain(lSession);
            }

            // The name is reassigned even for a found row, where it already matches the criteria.
            md.mapdname = domainName;

            if (md.mapdflags != domainFlags)
            {
                md.mapdflags = domainFlags;
                lModified = true;
            }

            // Saved even when nothing changed.
            md.Save();
            return lModified;
        }
        /// <summary>
        /// Writes an actual ELO masklinetemplate definition
        /// </summary>
        /// <param name="dml">Document mask line object</param>
        public void WriteMaskLineTemplate(ELODocMaskLine dml, Session session = null)
        {
            // Uses the shared session unless the caller passes one; the template row is keyed by
            // linekey, which is the mask line name.
            if (session == null) session = m_arcDbConnection.Session;
            // Get record
            CriteriaOperator lCriteria = CriteriaOperator.Parse("linekey = ?", dml.Name);
            docmasklinetemplate lMlt = session.FindObject<docmasklinetemplate>(lCriteria);

            // Do we have a mlt?
            if (lMlt == null)
            {
                // Create mask line
                lMlt = new docmasklinetemplate(session);
                // A line number is drawn from the archive sequence only for new templates.
                lMlt.mlineno = GetNextArchiveSequenceValue("docmasklinetemplate", "mlineno");
            }

            lMlt.linebez = dml.Caption;
            lMlt.linekey = dml.Name;
            lMlt.linemin = dml.Min;
            lMlt.linemax = dml.Max;
            // The stored line type is the enum value minus 3000; for example a Type of 3002 is
            // stored as 2.
            lMlt.linetype = (int)dml.Type - 3000;
            // Lock, lock key and flags are reset on every write, whatever the stored row held.
            lMlt.linelock = -1;
            lMlt.linelkey = 0;
            lMlt.lineflags = 0;
            // Null or empty optional texts are stored as empty strings rather than null.
            lMlt.lineext = String.IsNullOrEmpty(dml.ExternalData) ? String.Empty : dml.ExternalData;
            lMlt.linescript = String.IsNullOrEmpty(dml.ServerScriptName) ? String.Empty : dml.ServerScriptName;
            lMlt.linedefault = String.IsNullOrEmpty(dml.DefaultValue) ? String.Empty : dml.DefaultValue;
            lMlt.linecomment = String.IsNullOrEmpty(dml.Comment) ? String.Empty : dml.Comment;
            lMlt.lineacl = dml.ACL;
            lMlt.validateexpression = String.IsNullOrEmpty(dml.ValidateExpression) ? String.Empty : dml.ValidateExpression;
            // The template timestamp is refreshed in UTC on each write.
            lMlt.linetstamp = new ELOTimestamp().ToUTCTimestamp();
            lMlt.linecommenttrkey = String.IsNullOrEmpty(dml.CommentTranslationKey) ? String.Empty : dml.CommentTranslationKey;
            lMlt.linebeztrkey = String.IsNullOrEmpty(dml.CaptionTranslationKey) ? String.Empty : dml.CaptionTranslationKey;

            lMlt.Save();
        }
        // EloDoc.WriteNote()
        /// <summary>
        /// Writes ELO Note
        /// </summary>
        /// <param name="note">Note object</param>
        public void WriteNote(ELONote note)
        {
            haftnotiz lNote = null;
            Session lSess = m_arcDbConnection;
            // Get Date
            Int32? lDate = ELOTools.GetELODate(note.Date);
            // A missing or zero date is replaced by the current ELO date, which is then used as
            // createdate.
            if (!lDate.HasValue || lDate.Value == 0) lDate = ELOTools.GetELODateNow();

            // Is it an insert scenario
            if (note.IsNewNote())
            {
                // Create new note
                lNote = new haftnotiz(lSess);
                // New notes belong to the active user; updates take the user from the note object
                // instead.
                lNote.userid = m_activeUserId;

                // GUID
                if (note.GUID == Guid.Empty) note.GUID = Guid.NewGuid();
                // A note arriving with Guid.Empty got a fresh GUID on the line above, which stays
                // on the input object; the column holds the encoded string form.
                lNote.noteguid = ELOTools.EncodeGuid(note.GUID);
            }
            else
            {
                // Update existing note
                lNote = getNoteById(ELOTools.EncodeGuid(note.GUID));
                // The existing note is located by its encoded GUID.
                lNote.userid = note.UserID;
            }

            // Set common data
            Note lEloNote = (Note)note;

            // The whole note, cast to the IndexServer Note type, is serialized into pidesc in
            // addition to the separate columns set below.
            lNote.pidesc = SerializeStoredNote(lEloNote);
            lNote.color = note.Color;
            lNote.createdate = lDate.Value;
            lNote.pageno = note.PageIndex;
            lNote.width = note.Width;
            lNote.height = note.Height;
            lNote.xpos = note.XPos;
            lNote.ypos = note.YPos;
            lNote.noteacl = note.ACL;
            lNote.notetype = note.Type;
            lNote.hlock = note.Lock;
            lNote.notestatus = note.Status;
            lNote.notetstamp = new ELOTimestamp().ToUTCTimestamp();
            // The sync timestamp is set to the same value as the change timestamp.
            lNote.notetstampsync = lNote.notetstamp;
            // A positive ParentID is resolved to its objekte record; zero or negative detaches the
            // note. After Save, the generated noteid is copied back to note.ID.
            if (note.ParentID > 0) lNote.parentid = getObjById(note.ParentID.ToString());
            else lNote.parentid = null;

            // Save note
            lNote.Save();

            // Refresh ID
            note.ID = lNote.noteid;
        }
        // EloDoc.WriteNode()
        /// <summary>
        /// Writes repository node and it's index data
        /// </summary>
        /// <param name="repNode">Repository node containing index data</param>
        public void WriteNode(ELORepositoryNode repNode)
        {
            // Without a flag, no lookup by short name is attempted.
            WriteNode(repNode, false);
        }
        /// <summary>
        /// The result of WriteNodeInternal is not passed on to callers of this overload.
        /// </summary>
        public void WriteNode(ELORepositoryNode repNode, Boolean testShortName)
        {
            // Write main node
            WriteNodeInternal(repNode, null, testShortName);
        }
        /// <summary>
        /// Order matters here: mask resolution, lookup or creation of the node, Save, history,
        /// index keys, attachments, parent reference, main relation and child counts, with the node
        /// saved before its keys so that lObj.objid is available to them.
        /// </summary>
        protected virtual ELOWriteNodeResult WriteNodeInternal(ELORepositoryNode repNode, Session session = null, Boolean testShortName = false)
        {
            // Defaults to the shared connection's session.
            if (session == null) session = m_arcDbConnection;

            // Numeric index values are formatted with de-DE, so they use a comma as decimal
            // separator regardless of the key's own culture.
            CultureInfo lCI = new CultureInfo("de-DE");

            objekte lObj = null;
            objekte lParOld = null;

            // Date
            Int32? lDate = ELOTools.GetELODate(repNode.ExternalDate);

            // Some preliminaries
            IdNameGuid lMask = new IdNameGuid(repNode.MaskID.ToString(), repNode.MaskGUID, repNode.MaskName);
            // The node reference combines ID and GUID and drives the lookup of an existing object.
            IdNameGuid lObjRef = new IdNameGuid(repNode.ID.ToString(), repNode.GUID);
            ELODocMask lDocMask = null;
            Boolean lNew = false;
            // Collects names of keys with no matching mask line, for strict mode.
            List<String> missingKeyNames = new List<String>();

            // Used for DateTime index values, producing 14-digit strings.
            String lDateTimeFormat = "yyyyMMddHHmmss";
            if (lMask.IsEmpty == false)
            {
                // Get DocMask
                lDocMask = m_docMaskCache[lMask.ToString()];
                if (lDocMask != null)
                {
                    // Refresh mask ID
                    repNode.MaskID = lDocMask.Number;
                }
            }

            // No masking found yet? Set default
            if (lDocMask == null && repNode.IsDocument)
            {
                // Get doc mask
                lDocMask = m_docMaskCache[m_defaultDocMaskId];
                // Documents fall back to the default document mask and folders to the default
                // folder mask; a node that is neither and has no mask reaches the exception below.
                repNode.MaskID = lDocMask.Number;
            }
            else if (lDocMask == null && repNode.IsFolder)
            {
                // Get doc mask
                lDocMask = m_docMaskCache[m_defaultFolderMaskId];
                repNode.MaskID = lDocMask.Number;
            }
            // Still no mask found?
            if (lDocMask == null) throw new ArgumentException("Invalid mask id assigned on repository node");

            // Look for existing object to update by ID, otherwise by GUID
            if (lObjRef.IsEmpty == false)
            {
                // An ID of 0 means an unsaved node, so no lookup is made and a new object will be
                // created.
                Boolean lSkipGuidLookup = false;
                // An ID of 0 denotes a node that is not stored yet
                if (lObjRef.HasID && lObjRef.ID == 0)
                {
                    lSkipGuidLookup = true;
                }

                // When an ID is present the lookup is by ID, otherwise by the reference's string
                // form.
                if (!lSkipGuidLookup) lObj = lObjRef.HasID ? getObjById(((Int32)lObjRef.ID).ToString()) : getObjById(lObjRef.ToString());
            }

            // Look for existing object to update by short name
            if (testShortName && lObj == null)
            {
                // Load from db
                lObj = getObjByShortName(repNode.ShortName, repNode.ParentID.ToString(), session);
            }

            // Do we have an node to create?
            if (lObj == null)
            {
                // Create node
                lObj = new objekte(session);
                // lNew drives the defaults for new rows below and skips the history entry.
                lNew = true;
            }

            // Keep an existing GUID, assign the referenced one only if none is set
            if (lObjRef.HasGUID)
            {
                // An existing GUID is never replaced; the referenced GUID is only used to fill an
                // empty one.
                if (String.IsNullOrEmpty(lObj.objguid)) lObj.objguid = lObjRef.GUID;
            }

            // The previous parent is captured before it is overwritten so that the main relation
            // and the child counts can compare old and new parent.
            lParOld = lObj.objparent;

            // Set object tables values
            lObj.objshort = repNode.ShortName;
            lObj.objmask = repNode.MaskID;
            // Status and user are reset on every write; the acting user is always the active user.
            lObj.objstatus = 0;
            lObj.objuser = m_activeUserId;
            lObj.objdesc = repNode.Memo;
            lObj.objacl = repNode.ACL;
            lObj.objtype = repNode.Type;
            lObj.objkind = repNode.ColorID;
            // A missing external date is stored as 0.
            lObj.objxdate = lDate==null ? 0:lDate.Value;
            // These fields come from the node cast to Sord; the replication set is encoded by
            // EncodeReplSetDw before storage.
            lObj.replset = EncodeReplSetDw(((Sord)repNode)?.replSet);
            lObj.objrefid = ((Sord)repNode)?.referenceId;//ReferenceID
            lObj.objexternalid = ((Sord)repNode)?.externalId;
            lObj.objconfidentiality = ((Sord)repNode)?.confidentiality;
            String lDelDateIso = ((Sord)repNode)?.delDateIso;
            // A blank delete date is stored as 0; otherwise the ISO string is converted to a
            // DateTime and then to an ELO date, with 0 if that yields null.
            lObj.objdeldate = String.IsNullOrWhiteSpace(lDelDateIso) ? 0 : (ELOTools.GetELODate(ELOTools.ConvertISODate(lDelDateIso)) ?? 0);

            // Parent reference
            IdNameGuid lParRef = new IdNameGuid(repNode.ParentID.ToString(), repNode.ParentGUID);
            if (lParRef.IsEmpty == false)
            {
                // The parent is resolved from the reference's string form; an empty reference
                // detaches the node.
                lObj.objparent = getObjById(lParRef.ToString());
            }
            else lObj.objparent = null;

            // Additional table data only for new objects
            if (lNew == true)
            {
                // Lock and delete-user markers are initialised to -1 only on creation, so updates
                // keep their current values.
                lObj.deleteuser = -1;
                lObj.doclock = -1;
                lObj.objlock = -1;
                // Initialize ACL from parent, or from the root node if there is no parent
                if (String.IsNullOrEmpty(lObj.objacl))
                {
                    // ACL inheritance runs only when the node brings no ACL: the parent's ACL is
                    // copied, or the ACL of object 1 when there is no parent.
                    Boolean inheritACLFromParent = true;

                    // This is how the indexserver does it..
                    if (inheritACLFromParent)
                    {
                        if (lObj.objparent != null) lObj.objacl = lObj.objparent.objacl;
                        else
                        {
                            // Take acl from root node
                            objekte lRoot = getObjById("1");
                            if (lRoot != null) lObj.objacl = lRoot.objacl;
                        }
                    }
                }
                // A type of 0 is derived: no parent gives 1, parent 253 gives 253, parent 9999
                // gives 1, any other parent type gives that type plus 1 (parent 3 gives 4).
                if (lObj.objtype == 0)
                {
                    if (lObj.objparent == null) lObj.objtype = 1;
                    else
                    {
                        if (lObj.objparent.objtype == 253) lObj.objtype = 253;
                        else if (lObj.objparent.objtype == 9999) lObj.objtype = 1;
                        else lObj.objtype = lObj.objparent.objtype + 1;
                    }
                }
            }
            // Metadata is applied before Save so it is stored with the same write.
            ApplyPersistentObjectMetadata(lObj, session);
            lObj.Save();

            // Write history
            if (lNew == false)
            {
                // History entries are written only for updates, after the object is saved.
                WriteObjHistoryEntry(lObj);
            }

            // Generated ID and GUID are copied back so the caller sees the stored values.
            repNode.GUID = lObj.objguid;
            repNode.ID = lObj.objid;

            // Write object keys
            if (repNode.Keys != null)
            {
                // lLines records each okeyno written; lClearedSystemLines makes sure each mask
                // line's stored rows are deleted only once per call, even if several keys map to
                // it.
                List<Int32> lLines = new List<Int32>();
                HashSet<Int32> lClearedSystemLines = new HashSet<Int32>();
                Boolean lIsCompoundMask = lDocMask.DataOrg == DocMaskDataOrg.Compound;

                // Check if there is an extended table for the mask
                String lKeyWordingTable = "keywording_" + lDocMask.Number.ToString(CultureInfo.InvariantCulture);
                // The extended table is named by mask number with invariant digits, e.g. mask 12
                // gives keywording_12; when it is registered, non-system lines are written to its
                // columns instead of objkeys.
                XPClassInfo lKeyWordingTableObject = null;
                XPLiteObject lKeyWordingData = null;
                if (m_arcDbConnection.Connection.DataTableClasses.ContainsKey(lKeyWordingTable))
                {
                    // Get reference to table
                    lKeyWordingTableObject = m_arcDbConnection.Connection.DataTableClasses[lKeyWordingTable];
                }

                foreach (ELOObjectKey _oKey in repNode.Keys)
                {
                    // Lookup object key in MaskLine data
                    ELODocMaskLine _maskLine = null;
                    // Even when the value is not to be persisted, the line's existing objkeys rows
                    // are still deleted below (when there is no keywording table), so such a key
                    // clears its stored values.
                    Boolean _shouldPersistValue = ShouldPersistObjKeyValue(_oKey);

                    // A null result means the mask has no line for this key; the key is then
                    // recorded as missing if it would have been persisted.
                    _maskLine = ResolveMaskLineForObjKey(lDocMask, _oKey);

                    if (_maskLine != null)
                    {
                        Object _value2handle = _oKey.Data;
                        Int32 _baseOkeyNo = _maskLine.Index;
                        // The first value of a line is stored at okeyno equal to the line index,
                        // further values at index*16777216 plus (n-1); for index 3 with three
                        // values that gives 3, 50331648 and 50331649, which is exactly the range
                        // the deletion below removes.
                        Int32 _compKnownum = 16777216 * _baseOkeyNo; // First key of multi line

                        // Remove the existing object keys of this line once before writing
                        if (lKeyWordingTableObject == null &&
                            lClearedSystemLines.Add(_maskLine.Index))
                        {
                            // Fetch object key specified by composite key
                            XPCollection<objkeys> oKeyCollection = new XPCollection<objkeys>(
                                lObj.Session,
                                CriteriaOperator.Parse("CompoundKey1.parentid = ? and (CompoundKey1.okeyno = ? or (CompoundKey1.okeyno >= ? and CompoundKey1.okeyno < ?))",
                                    lObj,
                                    _baseOkeyNo,
                                    _compKnownum,
                                    _compKnownum + 16777216));

                            // Remove all object key rows for this table
                            foreach (objkeys lOkeys in oKeyCollection.ToArray())
                            {
                                // Delete the current line
                                lOkeys.Delete();
                            }
                        }

                        // The deletion above has already run for this line, so skipping leaves the
                        // line empty.
                        if (!_shouldPersistValue)
                        {
                            continue;
                        }

                        // Is there an additional object table
                        if (lKeyWordingTableObject != null && !_maskLine.SystemLine)
                        {
                            // Get line name
                            String lLineName = _maskLine.Name.ToLower();

                            // Get object
                            if (lKeyWordingData == null)
                            {
                                // One keywording row per object is found by parentid or created,
                                // then reused for every line in this call and saved once after the
                                // loop.
                                lKeyWordingData = new XPCollection(session, lKeyWordingTableObject, CriteriaOperator.Parse("parentid = ?", lObj.objid)).Cast<XPLiteObject>().FirstOrDefault();
                                if (lKeyWordingData == null)
                                {
                                    // Create one
                                    lKeyWordingData = (XPLiteObject)lKeyWordingTableObject.CreateNewObject(session);
                                    lKeyWordingData.SetMemberValue("parentid", lObj.objid);
                                }
                            }
                            // Write column
                            lKeyWordingData.SetMemberValue(lLineName, NormalizeMaskLineValueForStorage(_maskLine, _value2handle, _oKey.CultureInfo));
                        }
                        else
                        {
                            // Write to objkeys table
                            Array _values2handle = null;

                            // A single value is wrapped in a one-element array so that the same
                            // loop handles single and multi-value keys.
                            if (_value2handle is Array)
                            {
                                _values2handle = (Array)_value2handle;
                            }
                            else {
                                _values2handle = Array.CreateInstance(typeof(object), 1);
                                _values2handle.SetValue(_value2handle, 0);
                            }

                            for (Int32 lIdx = 0; lIdx < _values2handle.Length; lIdx++)
                            {

                                Int32 _okeyNo = _maskLine.Index;

                                Object _arrayValue = _values2handle.GetValue(lIdx);
                                Double _okeyDouble = 0.0;
                                String _okeyData = _arrayValue as String;

                                // DateTime values become yyyyMMddHHmmss strings; okeydouble stays
                                // 0 for them.
                                if (_arrayValue is DateTime)
                                {
                                    _okeyData = ((DateTime)_arrayValue).ToString(lDateTimeFormat);
                                }
                                else if (_maskLine.IsNumberType)
                                {
                                    if (_arrayValue is String)
                                    {
                                        _okeyDouble = Double.Parse(_okeyData, _oKey.CultureInfo);
                                    }
                                    else {
                                        _okeyDouble = Convert.ToDouble(_arrayValue);
                                    }

                                    // The number is formatted with the line's number format in
                                    // de-DE and left-padded with '&' to 40 characters; if the
                                    // format yields "12,50", 35 ampersands precede it.
                                    Int32 _len = 40;
                                    Char _fc = '&';
                                    String _longF = _maskLine.GetNumberFormat();
                                    _okeyData = _okeyDouble.ToString(_longF, lCI);
                                    _okeyData = _okeyData.PadLeft(_len, _fc);
                                }
                                else if (_maskLine.IsISODate)
                                {
                                    // ISO date lines are converted by ToStoredDate using the key's
                                    // culture.
                                    _okeyData = ToStoredDate(_okeyData, _oKey.CultureInfo);
                                }

                                if (lIdx != 0)
                                {
                                    // Index 0 keeps the line index; later values map into the
                                    // multi-line range, e.g. lIdx 2 gives _compKnownum + 1.
                                    _okeyNo = _compKnownum + (lIdx - 1);
                                }

                                String _okeyName = _maskLine.Name;

                                // Fetch object key specified by composite key
                                CriteriaOperator lCriteria = CriteriaOperator.Parse("CompoundKey1.parentid = ? and CompoundKey1.okeyno = ?", lObj.objid, _okeyNo);
                                // An existing row with the same parent and okeyno is reused,
                                // otherwise a new one is created.
                                objkeys lKey = lObj.Session.FindObject<objkeys>(lCriteria);

                                // Do we have an object key to handle?
                                if (lKey == null)
                                {
                                    // Create new object key
                                    lKey = new objkeys(lObj.Session);
                                    // The composite key (parent object, okeyno) is set only when
                                    // the row is created.
                                    lKey.CompoundKey1 = new objkeys.CompoundKey1Struct();
                                    lKey.CompoundKey1.parentid = lObj;
                                    lKey.CompoundKey1.okeyno = _okeyNo;
                                }

                                // Write new data to key
                                lKey.okeyname = _okeyName;
                                // okeydouble is non-zero only for number lines; okeydata holds the
                                // string form used for every type.
                                lKey.okeydouble = _okeyDouble;
                                lKey.okeydata = _okeyData;

                                lKey.Save();

                                // Each okeyno is recorded at most once.
                                if (!lLines.Contains(lKey.CompoundKey1.okeyno)) lLines.Add(lKey.CompoundKey1.okeyno);
                            }
                        }
                    }
                    else
                    {
                        // Keys that would not be persisted are not reported as missing.
                        if (_shouldPersistValue) missingKeyNames.Add(_oKey.Name);
                    }
                }

                // Make sure, to save data in extended table for mask
                if (lKeyWordingData != null)
                {
                    // The extended row is saved once here, after all its columns were set in the
                    // loop.
                    lKeyWordingData.Save();
                }

                // Should we throw an exception if object keys could not be resolved?
                if (m_keyStrictMode && missingKeyNames.Count > 0)
                {
                    // Strict mode throws only after all keys were processed, listing each missing
                    // name once regardless of case, e.g. "Amount" and "amount" appear as "Amount".
                    throw new ArgumentException("Unknown objKeys for mask '" + lDocMask?.Name + "': " + String.Join(", ", missingKeyNames.Distinct(StringComparer.OrdinalIgnoreCase)));
                }
            }
            // Write object attachments
            WriteAspectData(repNode, lObj, lDocMask, session);

            // Create reference between child and parent
            if (lObj.objparent != null)
            {
                // The reference between node and parent is created by GUID, after the node and its
                // keys were written.
                String lChildGUID = lObj.objguid;
                String lParentGUID = lObj.objparent.objguid;

                CreateReference(lChildGUID, lParentGUID);
            }

            // Update/Insert Main relation
            SynchronizeMainRelationState(lObj, lParOld);

            // Child counts are refreshed for both the previous and the current parent, which may
            // be the same object or null.
            RefreshParentChildCounts(lParOld, lObj.objparent);
            // Returns the stored record and the mask actually used, which may be a default mask.
            return new ELOWriteNodeResult()
            {
                ObjectRecord = lObj,
                DocMask = lDocMask
            };
        }
        /// <summary>
        /// Writes course for ELO Reminder Object
        /// </summary>
        /// <param name="reminder">Reminder object</param>
        public void WriteReminder(ELOReminder reminder)
        {
            // Fails before any lookup when no reminder is given.
            if (reminder == null) throw new ArgumentNullException("reminder");

            wiedervorlage lRecord;

            // get reminder Record from id or create new
            if (reminder.ID > 0)
            {
                // A positive ID loads the existing record; a non-positive ID, or an ID with no
                // record, leads to a new record whose generated wvident is written back to
                // reminder.ID after Save.
                lRecord = m_arcDbConnection.Session.GetObjectByKey<wiedervorlage>(reminder.ID);
            }
            else
            {
                lRecord = null;
            }

            // Create new instance if not already exists
            if (lRecord == null) lRecord = new wiedervorlage(m_arcDbConnection.Session);

            // Set common data
            lRecord.createdate = getCurrentEloDate();

            // HOOK: user from
            lRecord.userfrom = reminder.SenderId;

            // HOOK: user owner
            lRecord.userowner = reminder.ReceiverId;

            // Prompt date
            lRecord.wvdate = getCurrentEloDate();
            // The parent type comes from the reminder when positive, otherwise from the referenced
            // object, or 0 if that object is not found.
            lRecord.parentid = reminder.ObjectId;

            if (reminder.ObjectType > 0) lRecord.parenttype = reminder.ObjectType;
            else
            {
                objekte lObj = getObjById(reminder.ObjectId.ToString());
                lRecord.parenttype = lObj == null ? 0 : lObj.objtype;
            }

            // Take object short if provided
            lRecord.short_ = !String.IsNullOrWhiteSpace(reminder.ShortName) ? reminder.ShortName :
                (getObjById(reminder.ObjectId.ToString())?.objshort ?? String.Empty);
            // Lock, status and completion text are reset on every write, including updates of an
            // existing reminder.
            lRecord.wvlock = -1;
            lRecord.wvstatus = 0;
            lRecord.completiontext = String.Empty;

            // Description beinhaltet die Notiz
            lRecord.wvdesc = reminder.Description ?? String.Empty;
            // The prompt date defaults to today and is replaced on the next line when PromptDate
            // is set, again falling back to today if conversion yields null.
            lRecord.prio = reminder.Priority;

            // Take prompt and due date if provided
            if (reminder.PromptDate > DateTime.MinValue) lRecord.wvdate = ELOTools.GetELODate(reminder.PromptDate) ?? getCurrentEloDate();

            // A due date is stored only when provided; otherwise the column is cleared to null.
            if (reminder.DueDate > DateTime.MinValue) lRecord.duedate = ELOTools.GetELODate(reminder.DueDate);
            else lRecord.duedate = null;

            // Save Record
            lRecord.Save();

            // Retrieve ID
            reminder.ID = lRecord.wvident;
        }
        // EloDoc.WriteSordType()
        /// <summary>
        /// Writes a SORDTYPEOBJ
        /// </summary>
        /// <param name="sordType">ELOSordType object</param>
        public void WriteSordType(ELOSordType sordType)
        {
            // Sord types are keyed by numeric ID; when IdNameGuid reports no ID the method throws
            // before touching the database.
            sordtype lSordItem = null;
            IdNameGuid lIng = new IdNameGuid(sordType.ID.ToString(), sordType.GUID);
            if (lIng.HasID)
                lSordItem = m_arcDbConnection.Session.GetObjectByKey<sordtype>(lIng.ID);
            else
                throw new System.ArgumentException("Invalid sord type. ID is missing");

            // When no row exists for the ID, a new one is created and receives the given ID below.
            if (lSordItem == null) lSordItem = new sordtype(m_arcDbConnection.Session);

            lSordItem.packagename = sordType.PackageName;
            lSordItem.id = sordType.ID;
            lSordItem.guid = sordType.GUID;
            lSordItem.name = sordType.Name;
            lSordItem.displayname = sordType.DisplayName;
            lSordItem.nametranslationkey = sordType.NameTranslationKey;
            lSordItem.type = (Int32)sordType.Type;
            // Extensions are stored as one comma-joined string, e.g. {"pdf","docx"} becomes
            // "pdf,docx"; null or empty arrays give an empty string.
            if (sordType.Extensions == null || sordType.Extensions.Length == 0)
            {
                lSordItem.extensions = string.Empty;
            }
            else
            {
                lSordItem.extensions = string.Join(",", sordType.Extensions);
            }
            // A generated GUID is used when the input supplied none.
            if (string.IsNullOrEmpty(lSordItem.guid))
            {
                lSordItem.guid = ELOTools.NewGuid();
            }

            lSordItem.Save();
        }
    }
}
