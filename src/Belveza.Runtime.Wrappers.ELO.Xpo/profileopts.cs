/*
 * Maps a row of profileopts, which stores one string value for each pair of user id and option
 * key. Because that pair is the compound key, a user has at most one value for a given key.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class profileopts : XPLiteObject {
        
        private string foptvalue;
        
        /// <summary>
        /// The struct's two members, userid and optkey, together identify the row. The field is
        /// assigned directly rather than through SetPropertyValue.
        /// </summary>
        [KeyAttribute()]
        [PersistentAttribute()]
        public CompoundKey1Struct CompoundKey1;
        
        public profileopts(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        /// <summary>
        /// The value is capped at 255 characters, the same size as the option key.
        /// </summary>
        [SizeAttribute(255)]
        public string optvalue {
            get {
                return this.foptvalue;
            }
            set {
                SetPropertyValue<string>("optvalue", ref this.foptvalue, value);
            }
        }
        
        public struct CompoundKey1Struct {
            
            [PersistentAttribute("userid")]
            public int userid { get; set; }

            [SizeAttribute(255)]
            [PersistentAttribute("optkey")]
            public string optkey { get; set; }
        }
    }
}
