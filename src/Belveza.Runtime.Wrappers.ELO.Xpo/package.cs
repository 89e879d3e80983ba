/*
 * Maps a row of the package table keyed by a 40-character pkguid that callers assign.
 * objekte.packagename and packagelevel.pkguid reference this class, so their columns store this
 * key string. package itself has no collection pointing back to them. Description and icon are
 * unlimited-length columns, while the other strings are capped as declared.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class package : XPLiteObject {
        
        private string fpkguid;
        
        private string fpkname;
        
        private string fpkdesc;
        
        private string ficon;
        
        private string fpktstamp;
        
        private int flockid;
        
        private string fcontenttype;
        
        private string fmaintainer;
        
        private string fnamespace_;
        
        public package(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        /// <summary>
        /// Not generated by XPO or by any code here. Rows in objekte and packagelevel that
        /// reference this package store this value in their reference columns.
        /// </summary>
        [KeyAttribute()]
        [SizeAttribute(40)]
        public string pkguid {
            get {
                return this.fpkguid;
            }
            set {
                SetPropertyValue<string>("pkguid", ref this.fpkguid, value);
            }
        }
        
        [SizeAttribute(255)]
        public string pkname {
            get {
                return this.fpkname;
            }
            set {
                SetPropertyValue<string>("pkname", ref this.fpkname, value);
            }
        }
        
        /// <summary>
        /// Size -1 declares an unlimited-length text column, and the icon column below uses the
        /// same setting.
        /// </summary>
        [SizeAttribute(-1)]
        public string pkdesc {
            get {
                return this.fpkdesc;
            }
            set {
                SetPropertyValue<string>("pkdesc", ref this.fpkdesc, value);
            }
        }
        
        [SizeAttribute(-1)]
        public string icon {
            get {
                return this.ficon;
            }
            set {
                SetPropertyValue<string>("icon", ref this.ficon, value);
            }
        }
        
        /// <summary>
        /// Sized 20 like objekte's timestamps. Unlike objekte.objtstamp, nothing here sets it on
        /// save.
        /// </summary>
        [SizeAttribute(20)]
        public string pktstamp {
            get {
                return this.fpktstamp;
            }
            set {
                SetPropertyValue<string>("pktstamp", ref this.fpktstamp, value);
            }
        }
        
        public int lockid {
            get {
                return this.flockid;
            }
            set {
                SetPropertyValue<int>("lockid", ref this.flockid, value);
            }
        }
        
        [SizeAttribute(255)]
        public string contenttype {
            get {
                return this.fcontenttype;
            }
            set {
                SetPropertyValue<string>("contenttype", ref this.fcontenttype, value);
            }
        }
        
        [SizeAttribute(255)]
        public string maintainer {
            get {
                return this.fmaintainer;
            }
            set {
                SetPropertyValue<string>("maintainer", ref this.fmaintainer, value);
            }
        }
        
        /// <summary>
        /// namespace is a C# keyword, so the property carries a trailing underscore and
        /// PersistentAttribute maps it back to a column named namespace. The name passed to
        /// SetPropertyValue is the property name namespace_, not the column name.
        /// </summary>
        [SizeAttribute(40)]
        [PersistentAttribute("namespace")]
        public string namespace_ {
            get {
                return this.fnamespace_;
            }
            set {
                SetPropertyValue<string>("namespace_", ref this.fnamespace_, value);
            }
        }
    }
}
