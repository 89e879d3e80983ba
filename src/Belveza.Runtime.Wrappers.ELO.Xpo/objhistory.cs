/*
 * Maps a row of the objhistory table. The row is keyed by a 40-character GUID that the caller
 * assigns, and it is tied to an object only through the objguid string, with no XPO reference or
 * association. Nothing in this class fills any value, so the key, the timestamps and the user
 * fields all come from whoever creates the row. A class-level composite index and a separate
 * single-column index both start with objguid, so lookups of one object's history can use an
 * index.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    /// <summary>
    /// Composite index over objguid followed by objhistts. It can serve queries that filter on one
    /// object and sort or range on its history timestamps.
    /// </summary>
    [IndicesAttribute("objguid;objhistts")]
    public class objhistory : XPLiteObject {
        
        private string fobjhistguid;
        
        private string fobjhistts;
        
        private string fobjhisttssync;
        
        private int fobjhiststatus;
        
        private string fobjguid;
        
        private int fobjuser;
        
        private string fusername;
        
        private int fobjhistsrc;
        
        private string fobjhistlocts;
        
        private string fobjhistwks;
        
        public objhistory(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [KeyAttribute()]
        [SizeAttribute(40)]
        public string objhistguid {
            get {
                return this.fobjhistguid;
            }
            set {
                SetPropertyValue<string>("objhistguid", ref this.fobjhistguid, value);
            }
        }
        
        /// <summary>
        /// Sized 25, wider than the 20-character objhisttssync column and the 20-character
        /// timestamps in objekte.
        /// </summary>
        [SizeAttribute(25)]
        public string objhistts {
            get {
                return this.fobjhistts;
            }
            set {
                SetPropertyValue<string>("objhistts", ref this.fobjhistts, value);
            }
        }
        
        [SizeAttribute(20)]
        public string objhisttssync {
            get {
                return this.fobjhisttssync;
            }
            set {
                SetPropertyValue<string>("objhisttssync", ref this.fobjhisttssync, value);
            }
        }
        
        public int objhiststatus {
            get {
                return this.fobjhiststatus;
            }
            set {
                SetPropertyValue<int>("objhiststatus", ref this.fobjhiststatus, value);
            }
        }
        
        /// <summary>
        /// Named single-column index on objguid. It exists next to the composite index that begins
        /// with the same column.
        /// </summary>
        [IndexedAttribute(Name="ixohistobjguid")]
        [SizeAttribute(40)]
        public string objguid {
            get {
                return this.fobjguid;
            }
            set {
                SetPropertyValue<string>("objguid", ref this.fobjguid, value);
            }
        }
        
        public int objuser {
            get {
                return this.fobjuser;
            }
            set {
                SetPropertyValue<int>("objuser", ref this.fobjuser, value);
            }
        }
        
        /// <summary>
        /// The user name is stored as text beside the numeric objuser. Nothing here keeps the two
        /// consistent.
        /// </summary>
        [SizeAttribute(64)]
        public string username {
            get {
                return this.fusername;
            }
            set {
                SetPropertyValue<string>("username", ref this.fusername, value);
            }
        }
        
        public int objhistsrc {
            get {
                return this.fobjhistsrc;
            }
            set {
                SetPropertyValue<int>("objhistsrc", ref this.fobjhistsrc, value);
            }
        }
        
        /// <summary>
        /// Another timestamp string sized 25, set only by callers.
        /// </summary>
        [SizeAttribute(25)]
        public string objhistlocts {
            get {
                return this.fobjhistlocts;
            }
            set {
                SetPropertyValue<string>("objhistlocts", ref this.fobjhistlocts, value);
            }
        }
        
        [SizeAttribute(250)]
        public string objhistwks {
            get {
                return this.fobjhistwks;
            }
            set {
                SetPropertyValue<string>("objhistwks", ref this.fobjhistwks, value);
            }
        }
    }
}
