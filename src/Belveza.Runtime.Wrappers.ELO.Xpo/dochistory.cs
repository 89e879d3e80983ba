/*
 * Maps one document history row to an XPO object whose identity is a parent objekte plus a
 * document number. Every setter goes through SetPropertyValue, so the owning session sees the
 * change and the object is marked modified. Attributes set column sizes, named indexes and
 * database defaults, which XPO uses when it creates the schema. As an XPLiteObject it has no extra
 * OID column and no optimistic-lock column. Nothing here fills the key, so callers must set
 * CompoundKey1 before the first commit.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class dochistory : XPLiteObject
    {
        int fuserid;
        public int userid
        {
            get
            {
                return fuserid;
            }
            set
            {
                SetPropertyValue<int>(nameof(userid), ref fuserid, value);
            }
        }
        /// <summary>
        /// Non-unique index named ixhisttime. The int is stored exactly as given; no date
        /// conversion happens here.
        /// </summary>
        [IndexedAttribute(Name = "ixhisttime")]
        public int createdate
        {
            get
            {
                return fcreatedate;
            }
            set
            {
                SetPropertyValue<int>(nameof(createdate), ref fcreatedate, value);
            }
        }
        int fcreatedate;
        string fhistcomment;
        /// <summary>
        /// SizeAttribute only sets the column length when XPO creates the schema. This class does
        /// not shorten or check strings.
        /// </summary>
        [SizeAttribute(64)]
        public string histcomment
        {
            get
            {
                return fhistcomment;
            }
            set
            {
                SetPropertyValue<string>(nameof(histcomment), ref fhistcomment, value);
            }
        }
        string fhistversion;
        [SizeAttribute(16)]
        public string histversion
        {
            get
            {
                return fhistversion;
            }
            set
            {
                SetPropertyValue<string>(nameof(histversion), ref fhistversion, value);
            }
        }
        [IndexedAttribute(Name = "ixhmd5")]
        [SizeAttribute(36)]
        public string docmd5
        {
            get
            {
                return fdocmd5;
            }
            set
            {
                SetPropertyValue<string>(nameof(docmd5), ref fdocmd5, value);
            }
        }
        string fdocmd5;
        /// <summary>
        /// Unique index on docguid. Committing two rows with the same value fails at the database,
        /// and this class never generates a value for it.
        /// </summary>
        [IndexedAttribute(Name = "ixdguid", Unique = true)]
        [SizeAttribute(40)]
        public string docguid
        {
            get
            {
                return fdocguid;
            }
            set
            {
                SetPropertyValue<string>(nameof(docguid), ref fdocguid, value);
            }
        }
        string fdocguid;
        [SizeAttribute(40)]
        public string doctstamp
        {
            get
            {
                return fdoctstamp;
            }
            set
            {
                SetPropertyValue<string>(nameof(doctstamp), ref fdoctstamp, value);
            }
        }
        string fdoctstamp;
        /// <summary>
        /// The ((0)) default belongs to the database column. A new object already holds 0 in C#, so
        /// this default only affects rows inserted without this column.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int docflags
        {
            get
            {
                return fdocflags;
            }
            set
            {
                SetPropertyValue<int>(nameof(docflags), ref fdocflags, value);
            }
        }
        int fdocflags;
        [ColumnDbDefaultValueAttribute("((0))")]
        public int docstatus
        {
            get
            {
                return fdocstatus;
            }
            set
            {
                SetPropertyValue<int>(nameof(docstatus), ref fdocstatus, value);
            }
        }
        int fdocstatus;
        [ColumnDbDefaultValueAttribute("((0))")]
        public int docsignature
        {
            get
            {
                return fdocsignature;
            }
            set
            {
                SetPropertyValue<int>(nameof(docsignature), ref fdocsignature, value);
            }
        }
        int fdocsignature;
        [ColumnDbDefaultValueAttribute("((0))")]
        public int deletedate
        {
            get
            {
                return fdeletedate;
            }
            set
            {
                SetPropertyValue<int>(nameof(deletedate), ref fdeletedate, value);
            }
        }
        int fdeletedate;
        public int nbofvalidsignatures
        {
            get
            {
                return fnbofvalidsignatures;
            }
            set
            {
                SetPropertyValue<int>(nameof(nbofvalidsignatures), ref fnbofvalidsignatures, value);
            }
        }
        int fnbofvalidsignatures;
        public int doctype
        {
            get
            {
                return fdoctype;
            }
            set
            {
                SetPropertyValue<int>(nameof(doctype), ref fdoctype, value);
            }
        }
        int fdoctype;
        [SizeAttribute(20)]
        public string doctstampsync
        {
            get
            {
                return fdoctstampsync;
            }
            set
            {
                SetPropertyValue<string>(nameof(doctstampsync), ref fdoctstampsync, value);
            }
        }
        string fdoctstampsync;

        /// <summary>
        /// Compound key whose struct members map to the objectid and documentid columns. Both must
        /// be set before the first save, because this class assigns no key.
        /// </summary>
        [Key]
        [Persistent]
        public CompoundKey1Struct CompoundKey1;
        /// <summary>
        /// The session passed in tracks this object. AfterConstruction only runs the base logic,
        /// and XPO calls it for newly created objects, not for loaded ones.
        /// </summary>
        public dochistory(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        public struct CompoundKey1Struct
        {

            /// <summary>
            /// objectid holds the key of the referenced objekte. NoForeignKey stops XPO from
            /// creating a database constraint for this column when it builds the schema.
            /// </summary>
            [Association("dochistoryReferencesobjekte")]
            [NoForeignKey]
            [Persistent("objectid")]
            public objekte objectid { get; set; }
            [Persistent("documentid")]
            public int documentid { get; set; }
        }
    }
}
