/*
 * Maps a mask definition: names, index and barcode strings, numeric settings, two flow ids, access
 * strings, layout text, timestamps and translation keys. It also holds a reference to a package
 * and the masklines that belong to the mask. Setters go through SetPropertyValue, and attributes
 * define column sizes, a unique index and database defaults used when XPO builds the schema.
 * OnSaving fills maskno and maskguid when they are missing, so a new mask can be committed without
 * choosing either. The lines collection loads through its association, in the same session as the
 * mask.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class docmasks : XPLiteObject
    {
        int fmaskno;
        /// <summary>
        /// The only key, and callers may set it. OnSaving replaces only negative values.
        /// </summary>
        [Key]
        public int maskno
        {
            get
            {
                return fmaskno;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskno), ref fmaskno, value);
            }
        }
        string fmaskname;
        [SizeAttribute(40)]
        public string maskname
        {
            get
            {
                return fmaskname;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskname), ref fmaskname, value);
            }
        }
        string fmaskindex;
        [SizeAttribute(255)]
        public string maskindex
        {
            get
            {
                return fmaskindex;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskindex), ref fmaskindex, value);
            }
        }
        string fmaskbarcode;
        [SizeAttribute(255)]
        public string maskbarcode
        {
            get
            {
                return fmaskbarcode;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskbarcode), ref fmaskbarcode, value);
            }
        }
        int fmaskkey;
        public int maskkey
        {
            get
            {
                return fmaskkey;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskkey), ref fmaskkey, value);
            }
        }
        int fmaskdpath;
        public int maskdpath
        {
            get
            {
                return fmaskdpath;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskdpath), ref fmaskdpath, value);
            }
        }
        int fmaskdkind;
        public int maskdkind
        {
            get
            {
                return fmaskdkind;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskdkind), ref fmaskdkind, value);
            }
        }
        int fmaskdkey;
        public int maskdkey
        {
            get
            {
                return fmaskdkey;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskdkey), ref fmaskdkey, value);
            }
        }
        int fmasklock;
        public int masklock
        {
            get
            {
                return fmasklock;
            }
            set
            {
                SetPropertyValue<int>(nameof(masklock), ref fmasklock, value);
            }
        }
        int fmaskflags;
        public int maskflags
        {
            get
            {
                return fmaskflags;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskflags), ref fmaskflags, value);
            }
        }
        int fmaskflowid;
        public int maskflowid
        {
            get
            {
                return fmaskflowid;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskflowid), ref fmaskflowid, value);
            }
        }
        /// <summary>
        /// The database default is ((-1)), but a new object holds 0 in C#. XPO writes this property
        /// on insert, so masks created through this class store 0 unless maskflowid2 is set.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((-1))")]
        public int maskflowid2
        {
            get
            {
                return fmaskflowid2;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskflowid2), ref fmaskflowid2, value);
            }
        }
        int fmaskflowid2;
        /// <summary>
        /// maskdacl and maskacl are separate columns with different lengths. Setting one does not
        /// touch the other.
        /// </summary>
        [SizeAttribute(242)]
        public string maskdacl
        {
            get
            {
                return fmaskdacl;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskdacl), ref fmaskdacl, value);
            }
        }
        string fmaskdacl;
        [SizeAttribute(16)]
        public string lifetime
        {
            get
            {
                return flifetime;
            }
            set
            {
                SetPropertyValue<string>(nameof(lifetime), ref flifetime, value);
            }
        }
        string flifetime;
        [SizeAttribute(255)]
        public string masktext
        {
            get
            {
                return fmasktext;
            }
            set
            {
                SetPropertyValue<string>(nameof(masktext), ref fmasktext, value);
            }
        }
        string fmasktext;
        [SizeAttribute(20)]
        public string masktstamp
        {
            get
            {
                return fmasktstamp;
            }
            set
            {
                SetPropertyValue<string>(nameof(masktstamp), ref fmasktstamp, value);
            }
        }
        string fmasktstamp;
        /// <summary>
        /// Three separate 2048-character columns. This class does not split text across them or
        /// join it back together.
        /// </summary>
        [SizeAttribute(2048)]
        public string maskposinfo
        {
            get
            {
                return fmaskposinfo;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskposinfo), ref fmaskposinfo, value);
            }
        }
        string fmaskposinfo;
        [SizeAttribute(2048)]
        public string maskposinfo2
        {
            get
            {
                return fmaskposinfo2;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskposinfo2), ref fmaskposinfo2, value);
            }
        }
        string fmaskposinfo2;
        [SizeAttribute(2048)]
        public string maskposinfo3
        {
            get
            {
                return fmaskposinfo3;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskposinfo3), ref fmaskposinfo3, value);
            }
        }
        string fmaskposinfo3;
        /// <summary>
        /// Unique index named ixmaskguid. OnSaving fills an empty value, so duplicates arise only
        /// when a caller sets the same string on two masks.
        /// </summary>
        [IndexedAttribute(Name = "ixmaskguid", Unique = true)]
        [SizeAttribute(40)]
        public string maskguid
        {
            get
            {
                return fmaskguid;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskguid), ref fmaskguid, value);
            }
        }
        string fmaskguid;
        [ColumnDbDefaultValueAttribute("((0))")]
        public int maskstatus
        {
            get
            {
                return fmaskstatus;
            }
            set
            {
                SetPropertyValue<int>(nameof(maskstatus), ref fmaskstatus, value);
            }
        }
        int fmaskstatus;
        [SizeAttribute(200)]
        public string maskacl
        {
            get
            {
                return fmaskacl;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskacl), ref fmaskacl, value);
            }
        }
        string fmaskacl;
        [SizeAttribute(20)]
        public string masktstampsync
        {
            get
            {
                return fmasktstampsync;
            }
            set
            {
                SetPropertyValue<string>(nameof(masktstampsync), ref fmasktstampsync, value);
            }
        }
        string fmasktstampsync;
        [SizeAttribute(255)]
        public string masknametrkey
        {
            get
            {
                return fmasknametrkey;
            }
            set
            {
                SetPropertyValue<string>(nameof(masknametrkey), ref fmasknametrkey, value);
            }
        }
        string fmasknametrkey;
        [SizeAttribute(255)]
        public string masktexttrkey
        {
            get
            {
                return fmasktexttrkey;
            }
            set
            {
                SetPropertyValue<string>(nameof(masktexttrkey), ref fmasktexttrkey, value);
            }
        }
        string fmasktexttrkey;
        /// <summary>
        /// These two translation-key columns share their names with columns in docmasklinetemplate,
        /// but they belong to this table. Nothing here keeps the two tables in step.
        /// </summary>
        [SizeAttribute(255)]
        public string linebeztrkey
        {
            get
            {
                return flinebeztrkey;
            }
            set
            {
                SetPropertyValue<string>(nameof(linebeztrkey), ref flinebeztrkey, value);
            }
        }
        string flinebeztrkey;
        [SizeAttribute(255)]
        public string linecommenttrkey
        {
            get
            {
                return flinecommenttrkey;
            }
            set
            {
                SetPropertyValue<string>(nameof(linecommenttrkey), ref flinecommenttrkey, value);
            }
        }
        string flinecommenttrkey;
        int fdataorg;
        public int dataorg
        {
            get
            {
                return fdataorg;
            }
            set
            {
                SetPropertyValue<int>(nameof(dataorg), ref fdataorg, value);
            }
        }
        int fsordtype;
        public int sordtype
        {
            get
            {
                return fsordtype;
            }
            set
            {
                SetPropertyValue<int>(nameof(sordtype), ref fsordtype, value);
            }
        }
        string fmaskidsforchildentries;
        [SizeAttribute(255)]
        public string maskidsforchildentries
        {
            get
            {
                return fmaskidsforchildentries;
            }
            set
            {
                SetPropertyValue<string>(nameof(maskidsforchildentries), ref fmaskidsforchildentries, value);
            }
        }
        int fencryptionset;
        public int encryptionset
        {
            get
            {
                return fencryptionset;
            }
            set
            {
                SetPropertyValue<int>(nameof(encryptionset), ref fencryptionset, value);
            }
        }
        package fpackagename;

        /// <summary>
        /// A plain reference with no association. XPO stores the referenced package's key in a
        /// column of this table, and assigning null clears it.
        /// </summary>
        public package packagename
        {
            get
            {
                return fpackagename;
            }
            set
            {
                SetPropertyValue<package>(nameof(packagename), ref fpackagename, value);
            }
        }

        /// <summary>
        /// The association name must match the reference back to docmasks declared on masklines.
        /// GetCollection returns one collection per object and fills it from the database on first
        /// use. Adding an item sets that item's back-reference.
        /// </summary>
        [Association("masklinesReferencesdocmasks")]
        public XPCollection<masklines> lines
        {
            get
            {
                return GetCollection<masklines>(nameof(lines));
            }
        }

        /// <summary>
        /// The session passed in tracks this object. AfterConstruction adds nothing beyond the base
        /// logic.
        /// </summary>
        public docmasks(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        /// <summary>
        /// Runs on every save of a new or changed mask. The base logic runs first, then the fills.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            // Only negative values are renumbered. A new object's default 0 is saved as key 0,
            // while -1 becomes the next value from XpoHelper.GetNextSequenceValue for docmasks.
            if (maskno < 0)
            {
                maskno = XpoHelper.GetNextSequenceValue(Session, GetType());
            }
            // A null or empty guid gets a new value from ELOTools.NewGuid. Unlike
            // docmasklinetemplate, a whitespace-only guid is kept.
            if (string.IsNullOrEmpty(maskguid))
            {
                maskguid = Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOTools.NewGuid();
            }
        }
    }
}
