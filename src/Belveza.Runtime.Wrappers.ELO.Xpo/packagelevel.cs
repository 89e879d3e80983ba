/*
 * Maps a row of packagelevel: a named, numbered level belonging to a package. It is keyed by its
 * own caller-assigned guid and points at its package through a plain XPO reference whose column
 * stores that package's pkguid.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class packagelevel : XPLiteObject {
        
        private string fguid;
        
        private package fpkguid;
        
        private int fpkglevel;
        
        private string fname;
        
        public packagelevel(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [KeyAttribute()]
        [SizeAttribute(40)]
        public string guid {
            get {
                return this.fguid;
            }
            set {
                SetPropertyValue<string>("guid", ref this.fguid, value);
            }
        }
        
        /// <summary>
        /// Holds a package object despite the name pkguid. There is no association attribute, so
        /// package has no collection of its levels, and finding them takes a query on this
        /// property.
        /// </summary>
        public package pkguid {
            get {
                return this.fpkguid;
            }
            set {
                SetPropertyValue<package>("pkguid", ref this.fpkguid, value);
            }
        }
        
        /// <summary>
        /// Nothing here limits the range of the level number or makes it unique within one package.
        /// </summary>
        public int pkglevel {
            get {
                return this.fpkglevel;
            }
            set {
                SetPropertyValue<int>("pkglevel", ref this.fpkglevel, value);
            }
        }
        
        [SizeAttribute(255)]
        public string name {
            get {
                return this.fname;
            }
            set {
                SetPropertyValue<string>("name", ref this.fname, value);
            }
        }
    }
}
