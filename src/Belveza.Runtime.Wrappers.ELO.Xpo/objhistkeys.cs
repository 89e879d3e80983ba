/*
 * Maps a row of objhistkeys, which holds a key name, key data and a description. The row is
 * identified by a composite key made of a history GUID and a key number. Both key parts live in a
 * struct field rather than in tracked properties.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class objhistkeys : XPLiteObject {
        
        private string fokeyname;
        
        private string fokeydata;
        
        private string fobjdesc;
        
        /// <summary>
        /// XPO maps the struct's two members to the objhistguid and okeyno columns, and together
        /// they identify the row. The struct is a public field, so it is assigned directly and
        /// bypasses SetPropertyValue.
        /// </summary>
        [KeyAttribute()]
        [PersistentAttribute()]
        public CompositeField1Struct CompositeField1;
        
        public objhistkeys(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [SizeAttribute(40)]
        public string okeyname {
            get {
                return this.fokeyname;
            }
            set {
                SetPropertyValue<string>("okeyname", ref this.fokeyname, value);
            }
        }
        
        [SizeAttribute(255)]
        public string okeydata {
            get {
                return this.fokeydata;
            }
            set {
                SetPropertyValue<string>("okeydata", ref this.fokeydata, value);
            }
        }
        
        /// <summary>
        /// Capped at 2000 characters, whereas objekte.objdesc is unlimited.
        /// </summary>
        [SizeAttribute(2000)]
        public string objdesc {
            get {
                return this.fobjdesc;
            }
            set {
                SetPropertyValue<string>("objdesc", ref this.fobjdesc, value);
            }
        }
        
        public struct CompositeField1Struct {
            
            /// <summary>
            /// A plain 40-character string with no reference or association. Nothing here links it
            /// to an objhistory row or checks that such a row exists.
            /// </summary>
            [SizeAttribute(40)]
            [PersistentAttribute("objhistguid")]
            public string objhistguid { get; set; }
            
            [PersistentAttribute("okeyno")]
            public int okeyno { get; set; }
        }
    }
}
