/*
 * Maps a row of objlinks: a link between two objects given by their GUID strings, identified by
 * its own linkguid, with two timestamps and an integer flag field. Both ends are plain strings
 * rather than XPO references. Loading a link therefore loads no objekte, and nothing here ties the
 * ends to existing rows.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    /// <summary>
    /// Sets the table name explicitly; it matches the class name.
    /// </summary>
    [PersistentAttribute("objlinks")]
    public class objlinks : XPLiteObject {

        private string fobjguidparent;

        private string fobjguidtarget;

        private string flinkguid;

        private string flinktstamp;

        private string flinktstampsync;

        private int flinkflags;
        
        public objlinks(Session session)
            : base(session) {
        }
        
        /// <summary>
        /// Sized for a 40-character GUID like objekte.objguid. No index is declared on it or on
        /// objguidtarget.
        /// </summary>
        [SizeAttribute(40)]
        public string objguidparent {
            get {
                return this.fobjguidparent;
            }
            set {
                SetPropertyValue("objguidparent", ref this.fobjguidparent, value);
            }
        }
        
        [SizeAttribute(40)]
        public string objguidtarget {
            get {
                return this.fobjguidtarget;
            }
            set {
                SetPropertyValue("objguidtarget", ref this.fobjguidtarget, value);
            }
        }
        
        /// <summary>
        /// The key is caller-assigned. XPO does not generate it, and this class has no OnSaving
        /// that could.
        /// </summary>
        [KeyAttribute()]
        [SizeAttribute(40)]
        public string linkguid {
            get {
                return this.flinkguid;
            }
            set {
                SetPropertyValue("linkguid", ref this.flinkguid, value);
            }
        }
        
        [SizeAttribute(20)]
        public string linktstamp {
            get {
                return this.flinktstamp;
            }
            set {
                SetPropertyValue("linktstamp", ref this.flinktstamp, value);
            }
        }
        
        [SizeAttribute(20)]
        public string linktstampsync {
            get {
                return this.flinktstampsync;
            }
            set {
                SetPropertyValue("linktstampsync", ref this.flinktstampsync, value);
            }
        }
        
        /// <summary>
        /// The zero default applies only to database inserts that omit the column. New objects
        /// written here insert their own value, which is 0 unless set.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int linkflags {
            get {
                return this.flinkflags;
            }
            set {
                SetPropertyValue("linkflags", ref this.flinkflags, value);
            }
        }
    }
}
