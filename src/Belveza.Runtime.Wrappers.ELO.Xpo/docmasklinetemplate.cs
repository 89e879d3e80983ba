/*
 * Persists a mask line template: its label, key, limits, flags, access string, default value,
 * script, translation keys and timestamps. Each setter goes through SetPropertyValue so the
 * session tracks changes. XPO calls OnSaving for each object being committed; there the class
 * gives a non-positive mlineno the next value from XpoHelper.GetNextSequenceValue, and an empty
 * lineguid a value from ELOTools.NewGuid. A caller can therefore commit a new object without
 * setting either value, or set both beforehand to keep its own choices.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;


namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class docmasklinetemplate : XPLiteObject
    {
        private string flineguid;
        /// <summary>
        /// Persistent names the column after the property explicitly, so renaming the property does
        /// not rename the column.
        /// </summary>
        [SizeAttribute(50)]
        [Persistent(@"lineguid")]
        public string lineguid
        {
            get
            {
                return flineguid;
            }
            set
            {
                SetPropertyValue<string>(nameof(lineguid), ref flineguid, value);
            }
        }
        private int fmlineno;


        /// <summary>
        /// The only key. A value of 0 or below is treated as a placeholder that OnSaving replaces
        /// before the row is written.
        /// </summary>
        [Key]
        public int mlineno
        {
            get
            {
                return fmlineno;
            }
            set
            {
                SetPropertyValue<int>(nameof(mlineno), ref fmlineno, value);
            }
        }
        private int flinetype;
        public int linetype
        {
            get
            {
                return flinetype;
            }
            set
            {
                SetPropertyValue<int>(nameof(linetype), ref flinetype, value);
            }
        }
        private string flinebez;
        [SizeAttribute(40)]
        public string linebez
        {
            get
            {
                return flinebez;
            }
            set
            {
                SetPropertyValue<string>(nameof(linebez), ref flinebez, value);
            }
        }
        private string flinekey;
        [SizeAttribute(40)]
        public string linekey
        {
            get
            {
                return flinekey;
            }
            set
            {
                SetPropertyValue<string>(nameof(linekey), ref flinekey, value);
            }
        }
        private int flinelock;
        /// <summary>
        /// linelock, linemin, linemax, linelkey and lineflags are plain ints with no range check
        /// here. For example, a linemin above linemax is stored as set.
        /// </summary>
        public int linelock
        {
            get
            {
                return flinelock;
            }
            set
            {
                SetPropertyValue<int>(nameof(linelock), ref flinelock, value);
            }
        }
        private int flinemin;
        public int linemin
        {
            get
            {
                return flinemin;
            }
            set
            {
                SetPropertyValue<int>(nameof(linemin), ref flinemin, value);
            }
        }
        private int flinemax;
        public int linemax
        {
            get
            {
                return flinemax;
            }
            set
            {
                SetPropertyValue<int>(nameof(linemax), ref flinemax, value);
            }
        }
        private int flinelkey;
        public int linelkey
        {
            get
            {
                return flinelkey;
            }
            set
            {
                SetPropertyValue<int>(nameof(linelkey), ref flinelkey, value);
            }
        }
        private int flineflags;
        public int lineflags
        {
            get
            {
                return flineflags;
            }
            set
            {
                SetPropertyValue<int>(nameof(lineflags), ref flineflags, value);
            }
        }
        private string flinecomment;
        [SizeAttribute(400)]
        public string linecomment
        {
            get
            {
                return flinecomment;
            }
            set
            {
                SetPropertyValue<string>(nameof(linecomment), ref flinecomment, value);
            }
        }
        private string flineext;
        [SizeAttribute(200)]
        public string lineext
        {
            get
            {
                return flineext;
            }
            set
            {
                SetPropertyValue<string>(nameof(lineext), ref flineext, value);
            }
        }
        private string flineacl;
        [SizeAttribute(200)]
        public string lineacl
        {
            get
            {
                return flineacl;
            }
            set
            {
                SetPropertyValue<string>(nameof(lineacl), ref flineacl, value);
            }
        }
        private string flinedefault;
        [SizeAttribute(200)]
        public string linedefault
        {
            get
            {
                return flinedefault;
            }
            set
            {
                SetPropertyValue<string>(nameof(linedefault), ref flinedefault, value);
            }
        }
        /// <summary>
        /// Without a SizeAttribute, this column gets XPO's default string length when the schema is
        /// created.
        /// </summary>
        private string flinescript;
        public string linescript
        {
            get
            {
                return flinescript;
            }
            set
            {
                SetPropertyValue<string>(nameof(linescript), ref flinescript, value);
            }
        }
        private string flinebeztrkey;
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
        private string flinecommenttrkey;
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
        private string flinetstamp;
        [SizeAttribute(20)]
        public string linetstamp
        {
            get
            {
                return flinetstamp;
            }
            set
            {
                SetPropertyValue<string>(nameof(linetstamp), ref flinetstamp, value);
            }
        }
        private string flinetstampsync;
        [SizeAttribute(20)]
        public string linetstampsync
        {
            get
            {
                return flinetstampsync;
            }
            set
            {
                SetPropertyValue<string>(nameof(linetstampsync), ref flinetstampsync, value);
            }
        }
        private string fvalidateexpression;
        [SizeAttribute(255)]
        public string validateexpression
        {
            get
            {
                return fvalidateexpression;
            }
            set
            {
                SetPropertyValue<string>(nameof(validateexpression), ref fvalidateexpression, value);
            }
        }
        private string fallowedrefmaskids;
        [SizeAttribute(255)]
        public string allowedrefmaskids
        {
            get
            {
                return fallowedrefmaskids;
            }
            set
            {
                SetPropertyValue<string>(nameof(allowedrefmaskids), ref fallowedrefmaskids, value);
            }
        }
        private string flinedatasource;
        [SizeAttribute(80)]
        public string linedatasource
        {
            get
            {
                return flinedatasource;
            }
            set
            {
                SetPropertyValue<string>(nameof(linedatasource), ref flinedatasource, value);
            }
        }

        /// <summary>
        /// The session passed in tracks this object. AfterConstruction adds nothing beyond the base
        /// logic.
        /// </summary>
        public docmasklinetemplate(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// The base logic runs first, then the two fills. Both checks run on every save, but a
        /// saved object keeps its values as long as mlineno stays positive and lineguid has text.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            // For example, a new object with mlineno 0 receives the next sequence value for
            // docmasklinetemplate, while one set to 12 keeps 12. The key is set before the insert,
            // so the placeholder never reaches the database.
            if (mlineno <= 0)
                mlineno = XpoHelper.GetNextSequenceValue(Session, GetType());
            // Whitespace-only text counts as empty here, so a value of two spaces is replaced.
            // docmasks checks only for null or empty.
            if (string.IsNullOrWhiteSpace(lineguid))
                lineguid = Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOTools.NewGuid();
        }

    }
}
