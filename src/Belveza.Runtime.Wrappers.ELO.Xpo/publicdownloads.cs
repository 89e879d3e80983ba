/*
 * Maps a row of publicdownloads, keyed by a caller-assigned guid. Beyond plain ids and text
 * fields, it holds an expiration string, a remaining counter, three integer switches, and two text
 * columns that pack several e-mail addresses or object ids. The class contains no logic.
 * Decrementing the counter, checking expiry and splitting the packed lists all happen in the code
 * that reads and writes these rows.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    
    public class publicdownloads : XPLiteObject {
        
        private string fguid;
        
        private string ftstamp;
        
        private string fexpiration;
        
        private int fremaining;
        
        private int fuserid;
        
        private int fdocid;
        
        private int fobjid;
        
        private string ffname;
        
        private string facode;
        
        private int fwriteenabled;
        
        private int fauthrequired;
        
        private int ffeedenabled;
        
        private string femails;
        
        private string fobjids;
        
        public publicdownloads(Session session)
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
        
        [SizeAttribute(20)]
        public string tstamp {
            get {
                return this.ftstamp;
            }
            set {
                SetPropertyValue<string>("tstamp", ref this.ftstamp, value);
            }
        }
        
        /// <summary>
        /// The expiration is kept as text of at most 16 characters. The ixpublicdownloadsexp index
        /// and any range filter on it therefore compare values as strings, not as dates.
        /// </summary>
        [IndexedAttribute(Name="ixpublicdownloadsexp")]
        [SizeAttribute(16)]
        public string expiration {
            get {
                return this.fexpiration;
            }
            set {
                SetPropertyValue<string>("expiration", ref this.fexpiration, value);
            }
        }
        
        /// <summary>
        /// A plain int with no bounds. Nothing here changes it or stops it from going below zero.
        /// </summary>
        public int remaining {
            get {
                return this.fremaining;
            }
            set {
                SetPropertyValue<int>("remaining", ref this.fremaining, value);
            }
        }
        
        /// <summary>
        /// The zero defaults on userid, docid and objid are database-side defaults. A new object
        /// written here inserts its own values, which start at 0.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int userid {
            get {
                return this.fuserid;
            }
            set {
                SetPropertyValue<int>("userid", ref this.fuserid, value);
            }
        }
        
        [ColumnDbDefaultValueAttribute("((0))")]
        public int docid {
            get {
                return this.fdocid;
            }
            set {
                SetPropertyValue<int>("docid", ref this.fdocid, value);
            }
        }
        
        /// <summary>
        /// A plain int column rather than a reference to objekte. No association or join follows
        /// from it.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int objid {
            get {
                return this.fobjid;
            }
            set {
                SetPropertyValue<int>("objid", ref this.fobjid, value);
            }
        }
        
        [SizeAttribute(255)]
        public string fname {
            get {
                return this.ffname;
            }
            set {
                SetPropertyValue<string>("fname", ref this.ffname, value);
            }
        }
        
        /// <summary>
        /// The code is capped at 10 characters.
        /// </summary>
        [SizeAttribute(10)]
        public string acode {
            get {
                return this.facode;
            }
            set {
                SetPropertyValue<string>("acode", ref this.facode, value);
            }
        }
        
        /// <summary>
        /// Stored as an int with no restriction to 0 or 1. The same applies to authrequired and
        /// feedenabled.
        /// </summary>
        public int writeenabled {
            get {
                return this.fwriteenabled;
            }
            set {
                SetPropertyValue<int>("writeenabled", ref this.fwriteenabled, value);
            }
        }
        
        public int authrequired {
            get {
                return this.fauthrequired;
            }
            set {
                SetPropertyValue<int>("authrequired", ref this.fauthrequired, value);
            }
        }
        
        public int feedenabled {
            get {
                return this.ffeedenabled;
            }
            set {
                SetPropertyValue<int>("feedenabled", ref this.ffeedenabled, value);
            }
        }
        
        /// <summary>
        /// All e-mail addresses share one column of up to 2000 characters. How they are separated
        /// is decided by the code that writes them.
        /// </summary>
        [SizeAttribute(2000)]
        public string emails {
            get {
                return this.femails;
            }
            set {
                SetPropertyValue<string>("emails", ref this.femails, value);
            }
        }
        
        /// <summary>
        /// A single text column of up to 4000 characters for several object ids. It sits alongside
        /// the single-valued objid column above.
        /// </summary>
        [SizeAttribute(4000)]
        public string objids {
            get {
                return this.fobjids;
            }
            set {
                SetPropertyValue<string>("objids", ref this.fobjids, value);
            }
        }
    }
}
