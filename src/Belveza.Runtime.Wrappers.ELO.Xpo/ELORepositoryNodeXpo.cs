/*
 * Wraps one archive row loaded through XPO as a repository node. The constructor copies the row's
 * columns into the inner sord and builds Keys from the row's key rows. For a mask whose data is
 * organized in a database table, it then overlays non-empty values from that mask's keywording
 * table. Most property setters write both the inner sord and the row so the two stay in step, but
 * nothing here saves the row, which stays with its session. Document versions and the replication
 * set are attached later by their setters. File name and preview bytes are read on demand through
 * further rows of the same session.
 */
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    public class ELORepositoryNodeXpo : ELORepositoryNode
    {
        /// <summary>
        /// The wrapped row. The constructor dereferences it at once, and the write-through setters
        /// change it inside its session.
        /// </summary>
        private objekte m_obj = null;

        /// <summary>
        /// obj must be non-null. wrapper may be null: then no mask is looked up, no keywording
        /// table is read and MaskName stays null.
        /// </summary>
        public ELORepositoryNodeXpo(objekte obj, ELOIXWrapperXpo wrapper)
        {
            m_obj = obj;

            m_ixWrapper = wrapper;

            ELODocMask mask = null;
            // A mask number of zero or below means the row has no mask. The cache is keyed by the
            // number's decimal text, so mask 12 is looked up as "12".
            if (wrapper != null && obj.objmask > 0)
            {
                mask = wrapper.MaskCache[obj.objmask.ToString()];
            }

            // the values of a multi-value line stand in several rows of one name: one key holds them all
            foreach (var key in obj.objkeysCollection.OrderBy(k => k.CompoundKey1.okeyno).GroupBy(k => k.okeyname))
            {
                // The key rows are ordered by okeyno before grouping, so each group keeps that
                // order. For example, rows with okeyno 3 and 7 both named CITY give one key with
                // Index 3 and its two values in that order.
                Keys.Add(new ELOObjectKey
                {
                    Index = key.First().CompoundKey1.okeyno,
                    Name = key.Key,
                    Data = key.Select(k => k.ReadValue()).ToArray()
                });
            }

            // Only masks whose data organization is Database have line values in a separate table.
            // With any other mask, the keys from the key rows stand unchanged.
            if (mask != null && mask.DataOrg == DocMaskDataOrg.Database && wrapper != null)
            {
                // The name is built with the invariant culture, so mask 12 always gives
                // keywording_12. If the connection has no class for that table, the overlay is
                // skipped.
                string baseTableName = "keywording_" + mask.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                XPClassInfo classInfo;
                if (wrapper.ArcDbConnection.Connection.DataTableClasses.TryGetValue(baseTableName, out classInfo))
                {
                    // When several rows share this parentid, only the first in collection order is
                    // used.
                    XPLiteObject custom = new XPCollection(obj.Session, classInfo, CriteriaOperator.Parse("parentid = ?", obj.objid))
                        .Cast<XPLiteObject>()
                        .FirstOrDefault();
                    if (custom != null)
                    {
                        // Null entries, system lines and unnamed lines have no column to read and
                        // are passed over.
                        foreach (ELODocMaskLine line in mask.Lines.Where(line => line != null && !line.SystemLine && !string.IsNullOrWhiteSpace(line.Name)))
                        {
                            // The column name is the lower-cased line name, so line INVOICE_NO
                            // reads member invoice_no. A line with no such column is skipped
                            // instead of failing.
                            string memberName = line.Name.ToLowerInvariant();
                            if (classInfo.FindMember(memberName) == null)
                            {
                                continue;
                            }

                            object rawValue = custom.GetMemberValue(memberName);
                            string value = Convert.ToString(rawValue, System.Globalization.CultureInfo.InvariantCulture);
                            // A null column converts to an empty string. So null or blank table
                            // values leave any existing key untouched instead of clearing it.
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                continue;
                            }

                            // Names are matched ignoring case, and the first matching key wins.
                            ELOObjectKey existing = null;
                            foreach (ELOObjectKey k in Keys)
                            {
                                if (string.Equals(k.Name, line.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    existing = k;
                                    break;
                                }
                            }

                            if (existing != null)
                            {
                                // The table value replaces every value gathered from the key rows,
                                // so a multi-value key becomes single-valued here.
                                existing.Data = new string[] { value };
                            }
                            else
                            {
                                // A line with no key row gets a new key indexed by the mask line's
                                // own index.
                                Keys.Add(new ELOObjectKey
                                {
                                    Index = line.Index,
                                    Name = line.Name,
                                    Data = new string[] { value }
                                });
                            }
                        }
                    }
                }
            }

            m_innerSord.id = obj.objid;
            m_innerSord.guid = obj.objguid;
            m_innerSord.name = obj.objshort;
            m_innerSord.kind = obj.objkind;
            m_innerSord.mask = obj.objmask;
            // A row with no parent reference gets parent id 0.
            m_innerSord.parentId = obj.objparent?.objid ?? 0;
            m_innerSord.desc = obj.objdesc;
            m_innerSord.acl = obj.objacl;
            m_innerSord.type = obj.objtype;
            m_innerSord.ownerId = obj.objuser;
            m_innerSord.lockId = obj.objlock;
            m_innerSord.spaceGuid = obj.spaceguid;
            m_innerSord.doc = obj.objdoc;
            m_innerSord.TStamp = obj.objtstamp;
            m_innerSord.referenceId = obj.objrefid;
            m_innerSord.externalId = obj.objexternalid;
            m_innerSord.confidentiality = obj.objconfidentiality;
            m_innerSord.histCount = obj.objhistcount;
            m_innerSord.childCount = obj.objchildcount;
            // Any non-zero status, not only 1, counts as deleted.
            m_innerSord.deleted = obj.objstatus != 0;
            // Dates of zero or below stand for no date and give empty strings. The deletion date
            // goes through the ISO helper, while the external date is formatted as yyyyMMddHHmmss;
            // the insert date is always left empty.
            m_innerSord.delDateIso = obj.objdeldate > 0 ? ELOTools.GetISODate(ELOTools.ConvertELODate(obj.objdeldate)) : string.Empty;
            m_innerSord.XDateIso = obj.objxdate > 0 ? ELOTools.ConvertELODate(obj.objxdate).ToString("yyyyMMddHHmmss") : string.Empty;
            m_innerSord.IDateIso = string.Empty;

            // Details are created only when the sord has none, so an existing details object is
            // kept.
            if (m_innerSord.details == null)
            {
                m_innerSord.details = new SordDetails();
            }

            if (mask != null)
            {
                m_maskName = mask.Name;
            }
        }

        /// <summary>
        /// Like the other write-through properties, the setter changes both the sord and the row
        /// but does not save the row.
        /// </summary>
        public override string ACL { get { return m_innerSord.acl; } set { m_innerSord.acl = value; m_obj.objacl = value; } }
        public override int ChildCount { get { return m_innerSord.childCount; } set { m_innerSord.childCount = value; m_obj.objchildcount = value; } }
        public override int ColorID { get { return m_innerSord.kind; } set { m_innerSord.kind = value; m_obj.objkind = value; } }
        /// <summary>
        /// Read from the row on every call, not from the sord. The setter goes to the base only and
        /// leaves the row unchanged, and InsertDate below works the same way.
        /// </summary>
        public override DateTime ExternalDate { get { return ELOTools.ConvertELODate(m_obj.objxdate); } set => base.ExternalDate = value; }
        public override DateTime InsertDate { get { return ELOTools.ConvertELODate(m_obj.objidate); } set => base.InsertDate = value; }
        public override string GUID { get { return m_innerSord.guid; } set { m_innerSord.guid = value; m_obj.objguid = value; } }
        public override int HistCount { get { return m_innerSord.histCount; } set { m_innerSord.histCount = value; m_obj.objhistcount = value; } }
        public override int ID { get { return m_innerSord.id; } set { m_innerSord.id = value; m_obj.objid = value; } }
        /// <summary>
        /// The getter collapses the status to 0 or 1, while the setter stores the raw value in the
        /// row, so setting 2 reads back as 1.
        /// </summary>
        public override int Status { get { return m_innerSord.deleted ? 1 : 0; } set { m_innerSord.deleted = value != 0; m_obj.objstatus = value; } }
        public override string ShortName { get { return m_innerSord.name; } set { m_innerSord.name = value; m_obj.objshort = value; } }
        /// <summary>
        /// Always reads false; a value set here goes only to the base.
        /// </summary>
        public override bool IsLinked { get => false; set => base.IsLinked = value; }
        public override int LockID { get { return m_innerSord.lockId; } set { m_innerSord.lockId = value; m_obj.objlock = value; } }
        public override int MaskID { get { return m_innerSord.mask; } set { m_innerSord.mask = value; m_obj.objmask = value; } }
        public override string Memo { get { return m_innerSord.desc; } set { m_innerSord.desc = value; m_obj.objdesc = value; } }
        public override string Timestamp { get { return m_innerSord.TStamp; } set { m_innerSord.TStamp = value; m_obj.objtstamp = value; } }
        public override int Type { get { return m_innerSord.type; } set { m_innerSord.type = value; m_obj.objtype = value; } }
        public override int OwnerId { get { return m_innerSord.ownerId; } set { m_innerSord.ownerId = value; m_obj.objuser = value; } }
        /// <summary>
        /// The setter updates the sord and the base but not the row's parent reference.
        /// </summary>
        public override int ParentID { get { return m_innerSord.parentId; } set { m_innerSord.parentId = value; base.ParentID = value; } }
        public virtual int ObjFlags {
            get {
                // Returns 0 when no row is wrapped.
                return m_obj?.objflags ?? 0;
            }
        }

        private string m_maskName = null;

        /// <summary>
        /// Holds the mask name taken at construction. Setting it changes neither the sord nor the
        /// row.
        /// </summary>
        public override string MaskName { get { return m_maskName; } set => m_maskName = value; }

        public override string SpaceGUID { get { return m_innerSord.spaceGuid; } set { m_innerSord.spaceGuid = value; m_obj.spaceguid = value; } }

        public override int DocumentID { get { return m_innerSord.doc; } set { m_innerSord.doc = value; m_obj.objdoc = value; } }

        /// <summary>
        /// These three read the row directly, so they reflect row changes made elsewhere in the
        /// session.
        /// </summary>
        public string ReferenceId { get { return m_obj.objrefid; } }
        public string ExternalId { get { return m_obj.objexternalid; } }
        public string Confidentiality { get { return m_obj.objconfidentiality; } }

        public void SetReplSet(ReplSet replSet)
        {
            m_innerSord.replSet = replSet;
        }

        /// <summary>
        /// Replaces the stored version list and picks the version that becomes the sord's
        /// docVersion.
        /// </summary>
        public void SetDocumentVersions(IEnumerable<ELODocVersion> versions)
        {
            // The list is cleared first, so a null argument leaves an empty list and no doc
            // version.
            m_docVersions.Clear();
            if (versions == null)
            {
                m_innerSord.docVersion = null;
                return;
            }

            ELODocVersion active = null;
            // Null entries are skipped. For example, versions A (not work), B (work) and C (work)
            // all go into the list, and B becomes active. With no work version at all, A stays
            // active.
            foreach (ELODocVersion version in versions.Where(v => v != null))
            {
                m_docVersions.Add(version);
                // the first version, until the work version is met; all versions stay in the list
                if (active == null || version.IsWorkVersion && !active.IsWorkVersion)
                {
                    active = version;
                }
            }

            // An empty or all-null sequence leaves no doc version and keeps the previous doc id.
            if (active == null)
            {
                m_innerSord.docVersion = null;
                return;
            }

            m_innerSord.docVersion = new DocVersion
            {
                id = active.DocumentID,
                guid = active.GUID,
                md5 = active.DocumentMD5,
                ext = active.Extension,
                size = active.Size,
                ownerId = active.OwnerId,
                ownerName = active.OwnerName,
                workVersion = active.IsWorkVersion,
                deleted = active.IsDeleted,
                milestone = active.Milestone,
                comment = active.Comment,
                tStamp = active.Timestamp,
                tStampSync = active.TimestampSync,
                version = active.Version,
                url = active.URL,
                physPath = active.PhysicalPath,
                createDateIso = ELOTools.GetISODate(active.CreateDate),
                updateDateIso = ELOIXWrapper.GetISODate(active.UpdateDate)
            };

            // Only the sord's doc id follows the active version; the row's objdoc is not changed.
            m_innerSord.doc = active.DocumentID;
        }

        
        public override bool IsDeleted
        {
            get
            {
                // Reads the row's status directly, while Status reads the sord. The two agree as
                // long as changes go through these setters.
                return m_obj.objstatus != 0;
            }
            set
            {
                if (value)
                    m_obj.objstatus = 1;
                else
                    m_obj.objstatus = 0;
                m_innerSord.deleted = value;
            }
        }

        public int DocumentId
        {
            get
            {
                return m_obj.objdoc;
            }
        }

        /// <summary>
        /// The extension comes from the document row keyed by objdoc. It falls back to .bin when
        /// that row is missing or has no extension, and a leading dot is added if absent. For
        /// example, ShortName Report with extension pdf gives Report.pdf, while Report.PDF is
        /// returned unchanged because the suffix check ignores case.
        /// </summary>
        public string GetFileName()
        {
            string result = ShortName;
            int docId = m_obj.objdoc;
            var document = m_obj.Session.GetObjectByKey<elodmdocs>(docId);
            string extension = ".bin";
            if (document != null)
            {
                if (!string.IsNullOrEmpty(document.ext))
                {
                    extension = document.ext;
                }

                if (!extension.StartsWith("."))
                {
                    extension = "." + extension;
                }
            }

            if (!result.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                result += extension;
            return result;
        }

        /// <summary>
        /// Returns null at the first missing piece: no document row, no preview size, no path row,
        /// no preview directory, no extension, or no file on disk.
        /// </summary>
        public byte[] GetPreviewImage()
        {
            int docId = m_obj.objdoc;
            var document = m_obj.Session.GetObjectByKey<elodmdocs>(docId);
            if (!(document != null && document.previewsize > 0 && document.pathid > 0))
                return null;

            var path = m_obj.Session.GetObjectByKey<elodmpath>(document.pathid);
            if (path == null || string.IsNullOrWhiteSpace(path.previewpath))
                return null;

            // The preview extension is preferred, with the document's own extension as the
            // fallback.
            string extension = !string.IsNullOrWhiteSpace(document.previewext) ? document.previewext : document.ext;
            if (string.IsNullOrWhiteSpace(extension))
                return null;
            if (!extension.StartsWith("."))
                extension = "." + extension;

            var builder = new global::Belveza.DMS.EloNativeClient.ELO.EloDocumentPathBuilder();
            var scatterInfo = (global::Belveza.DMS.EloNativeClient.ELO.EloDocumentPathBuilder.ScatterInfo)path.scatterinfo;
            // The relative path is built from the document id, the path row's scatter info and the
            // document's MD5. The extension is appended after the combine, so it ends the file
            // name rather than forming a directory.
            string subPath = builder.BuildPath(document.docid, scatterInfo, document.md5);
            string fullPath = System.IO.Path.Combine(path.previewpath, subPath) + extension;
            if (!System.IO.File.Exists(fullPath))
                return null;

            // The whole file is read into memory in one call.
            return System.IO.File.ReadAllBytes(fullPath);
        }

        public override string ToString() {
            return ShortName;
        }
    }
}
