// Access-manager (eloam) tables that the wrapper uses and Model.Designer.cs names, written like the generated classes there.
namespace Belveza.Runtime.Wrappers.ELO.Xpo.eloam {
    using DevExpress.Xpo;

    /// <summary>
    /// A row of the user table; XPLiteObject adds no optimistic-lock or deferred-deletion columns,
    /// so each property below is exactly one column of the same name, held in its f-prefixed field.
    /// </summary>
    public class userdata : XPLiteObject {

        /// <summary>
        /// Starts at 0 on a new object, and OnSaving only replaces a negative value, so a caller
        /// who wants a generated id must set userid below 0 before saving.
        /// </summary>
        private int fuserid;

        private string fusername;

        private string fuserpwd;

        private string fuserguid;

        private short futype;

        private string fprop1;

        private string fprop2;

        private string fprop3;

        private string fprop4;

        private string fprop5;

        private string fprop6;

        private string fprop7;

        private string fprop8;

        private int fflags;

        private int fflags2;

        /// <summary>
        /// Stamp kept as text of at most 30 characters, not as a date column, so its format is
        /// whatever the writing code puts in.
        /// </summary>
        private string ftstamp;

        private int fparent;

        private string fannotation;

        private string fpostbox;

        private int fuserstatus;

        private int fsuperiorid;

        /// <summary>
        /// XPO needs this Session constructor both to load rows and to create new objects bound to
        /// the session that will save them.
        /// </summary>
        public userdata(Session session) :
                base(session) {
        }

        // new users (id below 0) get the next free id and a GUID, like the generated classes do for their keys
        protected override void OnSaving() {
            // The key and GUID are assigned inside OnSaving, before XPO writes the row, so the
            // insert already carries both.
            base.OnSaving();
            // Only a negative id asks for a sequence value; 0 and positive ids are written as they
            // stand. For example, userid = -1 becomes the next value, and saving the same object
            // again keeps that id because it is no longer negative.
            if (userid < 0) userid = XpoHelper.GetNextSequenceValue(Session, "userdata", "userid", null, 0, true);
            // A null or empty GUID gets a new one; a GUID already set, by the caller or from a
            // loaded row, is kept across saves.
            if (string.IsNullOrEmpty(userguid)) userguid = Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOTools.NewGuid();
        }

        /// <summary>
        /// Key() without AutoGenerate means XPO does not create this value itself, which is why
        /// OnSaving fills it in.
        /// </summary>
        [Key()]
        public int userid {
            get {
                return fuserid;
            }
            set {
                // SetPropertyValue stores the value and raises the change notification, so XPO
                // marks the object modified and writes the column on the next commit; the setters
                // of the other XPO classes below work the same way.
                SetPropertyValue(nameof(userid), ref fuserid, value);
            }
        }

        /// <summary>
        /// Size(255) gives the column length XPO uses when it creates or checks the column; the
        /// class itself does not shorten longer values.
        /// </summary>
        [Size(255)]
        public string username {
            get {
                return fusername;
            }
            set {
                SetPropertyValue(nameof(username), ref fusername, value);
            }
        }

        [Size(255)]
        public string userpwd {
            get {
                return fuserpwd;
            }
            set {
                SetPropertyValue(nameof(userpwd), ref fuserpwd, value);
            }
        }

        [Size(40)]
        public string userguid {
            get {
                return fuserguid;
            }
            set {
                SetPropertyValue(nameof(userguid), ref fuserguid, value);
            }
        }

        public short utype {
            get {
                return futype;
            }
            set {
                SetPropertyValue(nameof(utype), ref futype, value);
            }
        }

        /// <summary>
        /// prop1 to prop8 are eight separate 255-character text columns of the same shape.
        /// </summary>
        [Size(255)]
        public string prop1 {
            get {
                return fprop1;
            }
            set {
                SetPropertyValue(nameof(prop1), ref fprop1, value);
            }
        }

        [Size(255)]
        public string prop2 {
            get {
                return fprop2;
            }
            set {
                SetPropertyValue(nameof(prop2), ref fprop2, value);
            }
        }

        [Size(255)]
        public string prop3 {
            get {
                return fprop3;
            }
            set {
                SetPropertyValue(nameof(prop3), ref fprop3, value);
            }
        }

        [Size(255)]
        public string prop4 {
            get {
                return fprop4;
            }
            set {
                SetPropertyValue(nameof(prop4), ref fprop4, value);
            }
        }

        [Size(255)]
        public string prop5 {
            get {
                return fprop5;
            }
            set {
                SetPropertyValue(nameof(prop5), ref fprop5, value);
            }
        }

        [Size(255)]
        public string prop6 {
            get {
                return fprop6;
            }
            set {
                SetPropertyValue(nameof(prop6), ref fprop6, value);
            }
        }

        [Size(255)]
        public string prop7 {
            get {
                return fprop7;
            }
            set {
                SetPropertyValue(nameof(prop7), ref fprop7, value);
            }
        }

        [Size(255)]
        public string prop8 {
            get {
                return fprop8;
            }
            set {
                SetPropertyValue(nameof(prop8), ref fprop8, value);
            }
        }

        public int flags {
            get {
                return fflags;
            }
            set {
                SetPropertyValue(nameof(flags), ref fflags, value);
            }
        }

        public int flags2 {
            get {
                return fflags2;
            }
            set {
                SetPropertyValue(nameof(flags2), ref fflags2, value);
            }
        }

        [Size(30)]
        public string tstamp {
            get {
                return ftstamp;
            }
            set {
                SetPropertyValue(nameof(tstamp), ref ftstamp, value);
            }
        }

        public int parent {
            get {
                return fparent;
            }
            set {
                SetPropertyValue(nameof(parent), ref fparent, value);
            }
        }

        [Size(255)]
        public string annotation {
            get {
                return fannotation;
            }
            set {
                SetPropertyValue(nameof(annotation), ref fannotation, value);
            }
        }

        [Size(255)]
        public string postbox {
            get {
                return fpostbox;
            }
            set {
                SetPropertyValue(nameof(postbox), ref fpostbox, value);
            }
        }

        public int userstatus {
            get {
                return fuserstatus;
            }
            set {
                SetPropertyValue(nameof(userstatus), ref fuserstatus, value);
            }
        }

        public int superiorid {
            get {
                return fsuperiorid;
            }
            set {
                SetPropertyValue(nameof(superiorid), ref fsuperiorid, value);
            }
        }
    }

    /// <summary>
    /// A row linking a user id to a parent id; the pair is the whole key, so one row exists per
    /// pair, and the same userid may appear in several rows with different parents.
    /// </summary>
    public class userrel : XPLiteObject {

        /// <summary>
        /// Key plus Persistent on a struct field makes a compound key: XPO stores each struct
        /// member in the column its own Persistent attribute names.
        /// </summary>
        [Key()]
        [Persistent()]
        public CompoundKey1Struct CompoundKey1;

        public userrel(Session session) :
                base(session) {
        }

        /// <summary>
        /// CompoundKey1 is a field holding this struct, so userrel.CompoundKey1.userid can be
        /// assigned in place; a copy taken into a local variable changes nothing until it is
        /// assigned back.
        /// </summary>
        public struct CompoundKey1Struct {

            [Persistent("userid")]
            public int userid {get; set;}

            [Persistent("parentid")]
            public int parentid {get; set;}
        }
    }

    /// <summary>
    /// Maps only its 64-character key, so through this class a row can be found, created or deleted
    /// by session id but nothing else in it is read.
    /// </summary>
    public class sessionoption : XPLiteObject {

        private string fsessionid;

        public sessionoption(Session session) :
                base(session) {
        }

        [Key()]
        [Size(64)]
        public string sessionid {
            get {
                return fsessionid;
            }
            set {
                SetPropertyValue(nameof(sessionid), ref fsessionid, value);
            }
        }
    }

    /// <summary>
    /// Like sessionoption: only the 64-character key is mapped.
    /// </summary>
    public class ticketinfo : XPLiteObject {

        private string fticket;

        public ticketinfo(Session session) :
                base(session) {
        }

        [Key()]
        [Size(64)]
        public string ticket {
            get {
                return fticket;
            }
            set {
                SetPropertyValue(nameof(ticket), ref fticket, value);
            }
        }
    }

    /// <summary>
    /// Only the domain name, up to 255 characters, is mapped, and it is the key, so two rows cannot
    /// share a name.
    /// </summary>
    public class zldapdomains : XPLiteObject {

        private string fdomainname;

        public zldapdomains(Session session) :
                base(session) {
        }

        [Key()]
        [Size(255)]
        public string domainname {
            get {
                return fdomainname;
            }
            set {
                SetPropertyValue(nameof(domainname), ref fdomainname, value);
            }
        }
    }

    /// <summary>
    /// An int key like userdata's, but with no OnSaving, so keyid is saved exactly as the caller
    /// set it.
    /// </summary>
    public class pke : XPLiteObject {

        private int fkeyid;

        public pke(Session session) :
                base(session) {
        }

        [Key()]
        public int keyid {
            get {
                return fkeyid;
            }
            set {
                SetPropertyValue(nameof(keyid), ref fkeyid, value);
            }
        }
    }
}
