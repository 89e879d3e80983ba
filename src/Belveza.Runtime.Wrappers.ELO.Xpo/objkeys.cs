/*
 * Maps a row of objkeys: a numbered key value attached to an objekte through the parentid member
 * of its compound key, which places the row in that object's objkeysCollection. Text is held in
 * okeydata and a number can be held in okeydouble. ReadValue decides which of the two a caller
 * sees.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class objkeys : XPLiteObject {
        
        private string fokeyname;
        
        private string fokeydata;
        
        private double fokeydouble;
        
        /// <summary>
        /// The pair of parent object and key number identifies the row. The struct is a public
        /// field assigned as a whole, outside SetPropertyValue.
        /// </summary>
        [KeyAttribute()]
        [PersistentAttribute()]
        public CompoundKey1Struct CompoundKey1;
        
        public objkeys(Session session)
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
        
        /// <summary>
        /// Named index on the text value, so searches across all objects by key data can use it.
        /// </summary>
        [IndexedAttribute(Name="ixobjdata")]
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
        /// Separate index on the numeric form, for numeric comparisons that text ordering would get
        /// wrong.
        /// </summary>
        [IndexedAttribute(Name="ixobjdouble")]
        public double okeydouble {
            get {
                return this.fokeydouble;
            }
            set {
                SetPropertyValue<double>("okeydouble", ref this.fokeydouble, value);
            }
        }
        
        /// <summary>The value as a caller reads it: a number is stored padded with '&amp;', its value stands in okeydouble.</summary>
        public string ReadValue() {
            // Only the first character is checked. With okeydata "&x" and okeydouble 12.5, it
            // returns "12.5" under an English culture and "12,5" under German. A null okeydata
            // returns null, and "" returns "" because it does not start with '&'.
            return okeydata != null && okeydata.StartsWith('&') ? okeydouble.ToString(System.Globalization.CultureInfo.CurrentCulture) : okeydata;
        }
        
        public struct CompoundKey1Struct {
            
            /// <summary>
            /// NoForeignKey stops XPO from creating a foreign-key constraint for this member. The
            /// database therefore accepts a parentid with no matching objekte row.
            /// </summary>
            [AssociationAttribute("objkeysReferencesobjekte")]
            [NoForeignKeyAttribute()]
            [PersistentAttribute("parentid")]
            public objekte parentid { get; set; }
            
            [PersistentAttribute("okeyno")]
            public int okeyno { get; set; }
        }
    }
}
