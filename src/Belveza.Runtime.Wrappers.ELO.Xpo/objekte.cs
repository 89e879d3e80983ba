/*
 * Maps one row of the objekte table to a DevExpress XPO lite object. Each column has a property
 * backed by a private field, and every setter goes through SetPropertyValue so that XPO records
 * the change. Before every save, OnSaving fills the integer key, the GUID and the entry date if
 * they are still unset, and it always replaces the modification timestamp. objparent points to
 * another objekte and packagename to a package. Four collections expose rows of other classes
 * linked through named associations. As an XPLiteObject it has no optimistic-locking or
 * deferred-deletion columns.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    using DevExpress.Xpo;
    using DevExpress.Data.Filtering;
    
    
    [ISDA.Data.Xpo.XpoSequenceAttribute(StartIndex=2)]
    public class objekte : XPLiteObject {
        
        private int fobjtype;
        
        private int fobjid;
        
        private int fobjflags;
        
        private string fobjshort;
        
        private string fobjsreg;
        
        private int fobjidate;
        
        private int fobjxdate;
        
        private int fobjkey;
        
        private int fobjkind;
        
        private int fobjpath;
        
        private int fobjinfo;
        
        private int fobjmask;
        
        private int fobjdoc;
        
        private int fobjattach;
        
        private int fobjakey1;
        
        private int fobjakey2;
        
        private int fobjlkey1;
        
        private int fobjlkey2;
        
        private int fobjuser;
        
        private int fobjlock;
        
        /// <summary>
        /// Self-reference to another row of the same table. XPO stores it as a column holding the
        /// referenced row's objid key, and null leaves that column empty.
        /// </summary>
        private objekte fobjparent;
        
        private int fobjstatus;
        
        private int fobjhistcount;
        
        private string fobjdesc;
        
        private int fobjchildcount;
        
        private int fobjdeldate;
        
        private int fobjsyncdateloc;
        
        private int fobjsyncdaterem;
        
        private int fobjvtrep;
        
        private string fobjacl;
        
        private string freplset;
        
        private string fobjguid;
        
        private string fobjtstamp;
        
        private string fobjtstampsync;
        
        private int fdeletedate;
        
        private int fdoclock;
        
        private string fobjtstampacl;
        
        private string fobjtstampaclsync;
        
        private int fdeleteuser;
        
        private int fencryptionset;
        
        private string fspaceguid;
        
        /// <summary>
        /// Reference to a package. Its column stores the referenced package's pkguid string key,
        /// not the object itself.
        /// </summary>
        private package fpackagename;
        
        private int fregionid;
        
        private string fobjtstamplocal;
        
        private string fobjrefid;
        
        private string fobjexternalid;
        
        private string fobjconfidentiality;
        
        private int faclid;
        
        private int farcpathid;
        
        private int fnosqldbidx;
        
        /// <summary>
        /// XPO calls this constructor when it loads or creates an object. The session passed here
        /// is the one OnSaving later hands to the sequence helper, so keys come from the same data
        /// layer that writes the row.
        /// </summary>
        public objekte(Session session)
            : base(session) {
        }
        
        /// <summary>
        /// Sets no values of its own. A new object therefore starts with zero ints and null strings
        /// and references, and OnSaving treats exactly these as unset for objid, objguid and
        /// objidate.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        /// <summary>
        /// XPO calls this just before it writes the object, for updates as well as inserts. For
        /// that reason each fill-in below checks for an unset value first, so an existing row keeps
        /// its key, GUID and date. The base call runs first, and the values assigned here go
        /// through the property setters, so XPO counts them as changes.
        /// </summary>
        protected override void OnSaving() {
            base.OnSaving();
            // A fresh object's 0 and any negative value both count as unset and get the next
            // sequence value for this runtime type. A positive key set by the caller is kept.
            // objid is a key that XPO does not generate, so without this step every new row would
            // be inserted with key 0.
            if((this.objid <= 0)) {
                this.objid = XpoHelper.GetNextSequenceValue(this.Session, this.GetType());
            }
            // objguid sits under a unique index, so a row must carry a distinct value. A null or
            // empty GUID is replaced with one from ELOTools before the write. A non-empty GUID set
            // by the caller is kept unchanged.
            if(string.IsNullOrEmpty(this.objguid)) {
                this.objguid = Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOTools.NewGuid();
            }
            // Only exactly zero counts as unset here. Any other value, including a negative one,
            // is kept as it is, and the replacement is ELOTools' current date in its integer form.
            if((this.objidate == 0)) {
                this.objidate = Belveza.Runtime.Wrappers.ELOIndexServerBS.ELOTools.GetELODateNow();
            }
            // Runs on every save without checking the current value. Any objtstamp the caller
            // assigned is overwritten with a fresh UTC timestamp string, which is stored in a
            // column sized 20.
            this.objtstamp = new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELOTimestamp().ToUTCTimestamp();
        }
        
        [IndexedAttribute(Name="ixtype")]
        public int objtype {
            get {
                return this.fobjtype;
            }
            set {
                SetPropertyValue<int>("objtype", ref this.fobjtype, value);
            }
        }
        
        /// <summary>
        /// The key attribute does not auto-generate a value, so XPO never fills objid. The value
        /// comes either from the caller or from OnSaving when it is zero or below.
        /// </summary>
        [KeyAttribute()]
        public int objid {
            get {
                return this.fobjid;
            }
            set {
                SetPropertyValue<int>("objid", ref this.fobjid, value);
            }
        }
        
        public int objflags {
            get {
                return this.fobjflags;
            }
            set {
                SetPropertyValue<int>("objflags", ref this.fobjflags, value);
            }
        }
        
        /// <summary>
        /// Caps the column at 128 characters when XPO creates or updates the schema.
        /// </summary>
        [SizeAttribute(128)]
        public string objshort {
            get {
                return this.fobjshort;
            }
            set {
                SetPropertyValue<string>("objshort", ref this.fobjshort, value);
            }
        }
        
        [SizeAttribute(16)]
        public string objsreg {
            get {
                return this.fobjsreg;
            }
            set {
                SetPropertyValue<string>("objsreg", ref this.fobjsreg, value);
            }
        }
        
        public int objidate {
            get {
                return this.fobjidate;
            }
            set {
                SetPropertyValue<int>("objidate", ref this.fobjidate, value);
            }
        }
        
        /// <summary>
        /// Named index ixxdate on this date column, so filters on objxdate can use it.
        /// </summary>
        [IndexedAttribute(Name="ixxdate")]
        public int objxdate {
            get {
                return this.fobjxdate;
            }
            set {
                SetPropertyValue<int>("objxdate", ref this.fobjxdate, value);
            }
        }
        
        public int objkey {
            get {
                return this.fobjkey;
            }
            set {
                SetPropertyValue<int>("objkey", ref this.fobjkey, value);
            }
        }
        
        public int objkind {
            get {
                return this.fobjkind;
            }
            set {
                SetPropertyValue<int>("objkind", ref this.fobjkind, value);
            }
        }
        
        public int objpath {
            get {
                return this.fobjpath;
            }
            set {
                SetPropertyValue<int>("objpath", ref this.fobjpath, value);
            }
        }
        
        public int objinfo {
            get {
                return this.fobjinfo;
            }
            set {
                SetPropertyValue<int>("objinfo", ref this.fobjinfo, value);
            }
        }
        
        /// <summary>
        /// Named index ixobjmask on objmask.
        /// </summary>
        [IndexedAttribute(Name="ixobjmask")]
        public int objmask {
            get {
                return this.fobjmask;
            }
            set {
                SetPropertyValue<int>("objmask", ref this.fobjmask, value);
            }
        }
        
        /// <summary>
        /// Named index ixdocid, for lookups of objects by their objdoc value.
        /// </summary>
        [IndexedAttribute(Name="ixdocid")]
        public int objdoc {
            get {
                return this.fobjdoc;
            }
            set {
                SetPropertyValue<int>("objdoc", ref this.fobjdoc, value);
            }
        }
        
        public int objattach {
            get {
                return this.fobjattach;
            }
            set {
                SetPropertyValue<int>("objattach", ref this.fobjattach, value);
            }
        }
        
        public int objakey1 {
            get {
                return this.fobjakey1;
            }
            set {
                SetPropertyValue<int>("objakey1", ref this.fobjakey1, value);
            }
        }
        
        public int objakey2 {
            get {
                return this.fobjakey2;
            }
            set {
                SetPropertyValue<int>("objakey2", ref this.fobjakey2, value);
            }
        }
        
        public int objlkey1 {
            get {
                return this.fobjlkey1;
            }
            set {
                SetPropertyValue<int>("objlkey1", ref this.fobjlkey1, value);
            }
        }
        
        public int objlkey2 {
            get {
                return this.fobjlkey2;
            }
            set {
                SetPropertyValue<int>("objlkey2", ref this.fobjlkey2, value);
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
        
        public int objlock {
            get {
                return this.fobjlock;
            }
            set {
                SetPropertyValue<int>("objlock", ref this.fobjlock, value);
            }
        }
        
        public objekte objparent {
            get {
                return this.fobjparent;
            }
            set {
                SetPropertyValue<objekte>("objparent", ref this.fobjparent, value);
            }
        }
        
        /// <summary>
        /// The zero default lives in the database column and only applies to inserts that omit the
        /// column. XPO writes this property's value on insert, and a new object here holds 0 unless
        /// it is set.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int objstatus {
            get {
                return this.fobjstatus;
            }
            set {
                SetPropertyValue<int>("objstatus", ref this.fobjstatus, value);
            }
        }
        
        public int objhistcount {
            get {
                return this.fobjhistcount;
            }
            set {
                SetPropertyValue<int>("objhistcount", ref this.fobjhistcount, value);
            }
        }
        
        /// <summary>
        /// Size -1 declares an unlimited-length text column, unlike the capped strings elsewhere in
        /// this class.
        /// </summary>
        [SizeAttribute(-1)]
        public string objdesc {
            get {
                return this.fobjdesc;
            }
            set {
                SetPropertyValue<string>("objdesc", ref this.fobjdesc, value);
            }
        }
        
        public int objchildcount {
            get {
                return this.fobjchildcount;
            }
            set {
                SetPropertyValue<int>("objchildcount", ref this.fobjchildcount, value);
            }
        }
        
        public int objdeldate {
            get {
                return this.fobjdeldate;
            }
            set {
                SetPropertyValue<int>("objdeldate", ref this.fobjdeldate, value);
            }
        }
        
        public int objsyncdateloc {
            get {
                return this.fobjsyncdateloc;
            }
            set {
                SetPropertyValue<int>("objsyncdateloc", ref this.fobjsyncdateloc, value);
            }
        }
        
        public int objsyncdaterem {
            get {
                return this.fobjsyncdaterem;
            }
            set {
                SetPropertyValue<int>("objsyncdaterem", ref this.fobjsyncdaterem, value);
            }
        }
        
        public int objvtrep {
            get {
                return this.fobjvtrep;
            }
            set {
                SetPropertyValue<int>("objvtrep", ref this.fobjvtrep, value);
            }
        }
        
        /// <summary>
        /// ACL text is stored as one string of up to 4000 characters.
        /// </summary>
        [SizeAttribute(4000)]
        public string objacl {
            get {
                return this.fobjacl;
            }
            set {
                SetPropertyValue<string>("objacl", ref this.fobjacl, value);
            }
        }
        
        [SizeAttribute(22)]
        public string replset {
            get {
                return this.freplset;
            }
            set {
                SetPropertyValue<string>("replset", ref this.freplset, value);
            }
        }
        
        /// <summary>
        /// Unique index ixoguid. Saving a second row with a GUID that another row already holds is
        /// rejected by the database. OnSaving prevents a blank value by generating one.
        /// </summary>
        [IndexedAttribute(Name="ixoguid", Unique=true)]
        [SizeAttribute(40)]
        public string objguid {
            get {
                return this.fobjguid;
            }
            set {
                SetPropertyValue<string>("objguid", ref this.fobjguid, value);
            }
        }
        
        /// <summary>
        /// Index ixtstamp on the timestamp that OnSaving rewrites on every save. Queries for rows
        /// changed after a given stamp can use it.
        /// </summary>
        [IndexedAttribute(Name="ixtstamp")]
        [SizeAttribute(20)]
        public string objtstamp {
            get {
                return this.fobjtstamp;
            }
            set {
                SetPropertyValue<string>("objtstamp", ref this.fobjtstamp, value);
            }
        }
        
        [SizeAttribute(20)]
        public string objtstampsync {
            get {
                return this.fobjtstampsync;
            }
            set {
                SetPropertyValue<string>("objtstampsync", ref this.fobjtstampsync, value);
            }
        }
        
        [ColumnDbDefaultValueAttribute("((0))")]
        public int deletedate {
            get {
                return this.fdeletedate;
            }
            set {
                SetPropertyValue<int>("deletedate", ref this.fdeletedate, value);
            }
        }
        
        /// <summary>
        /// The -1 default belongs to the database column. An object created through this class
        /// holds the int default 0 until it is set, and XPO writes that value on insert.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((-1))")]
        public int doclock {
            get {
                return this.fdoclock;
            }
            set {
                SetPropertyValue<int>("doclock", ref this.fdoclock, value);
            }
        }
        
        /// <summary>
        /// Separate index ixtstampacl on the ACL timestamp. OnSaving does not touch it, unlike
        /// objtstamp.
        /// </summary>
        [IndexedAttribute(Name="ixtstampacl")]
        [SizeAttribute(20)]
        public string objtstampacl {
            get {
                return this.fobjtstampacl;
            }
            set {
                SetPropertyValue<string>("objtstampacl", ref this.fobjtstampacl, value);
            }
        }
        
        [SizeAttribute(20)]
        public string objtstampaclsync {
            get {
                return this.fobjtstampaclsync;
            }
            set {
                SetPropertyValue<string>("objtstampaclsync", ref this.fobjtstampaclsync, value);
            }
        }
        
        /// <summary>
        /// As with doclock, the -1 default is a database-side default. A new object made here
        /// carries 0 unless the caller assigns a value.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((-1))")]
        public int deleteuser {
            get {
                return this.fdeleteuser;
            }
            set {
                SetPropertyValue<int>("deleteuser", ref this.fdeleteuser, value);
            }
        }
        
        public int encryptionset {
            get {
                return this.fencryptionset;
            }
            set {
                SetPropertyValue<int>("encryptionset", ref this.fencryptionset, value);
            }
        }
        
        [SizeAttribute(40)]
        public string spaceguid {
            get {
                return this.fspaceguid;
            }
            set {
                SetPropertyValue<string>("spaceguid", ref this.fspaceguid, value);
            }
        }
        
        public package packagename {
            get {
                return this.fpackagename;
            }
            set {
                SetPropertyValue<package>("packagename", ref this.fpackagename, value);
            }
        }
        
        public int regionid {
            get {
                return this.fregionid;
            }
            set {
                SetPropertyValue<int>("regionid", ref this.fregionid, value);
            }
        }
        
        /// <summary>
        /// Sized like objtstamp, but OnSaving never writes it. Its value comes only from callers.
        /// </summary>
        [SizeAttribute(20)]
        public string objtstamplocal {
            get {
                return this.fobjtstamplocal;
            }
            set {
                SetPropertyValue<string>("objtstamplocal", ref this.fobjtstamplocal, value);
            }
        }
        
        [SizeAttribute(128)]
        public string objrefid {
            get {
                return this.fobjrefid;
            }
            set {
                SetPropertyValue<string>("objrefid", ref this.fobjrefid, value);
            }
        }
        
        [SizeAttribute(256)]
        public string objexternalid {
            get {
                return this.fobjexternalid;
            }
            set {
                SetPropertyValue<string>("objexternalid", ref this.fobjexternalid, value);
            }
        }
        
        [SizeAttribute(64)]
        public string objconfidentiality {
            get {
                return this.fobjconfidentiality;
            }
            set {
                SetPropertyValue<string>("objconfidentiality", ref this.fobjconfidentiality, value);
            }
        }
        
        public int aclid {
            get {
                return this.faclid;
            }
            set {
                SetPropertyValue<int>("aclid", ref this.faclid, value);
            }
        }
        
        public int arcpathid {
            get {
                return this.farcpathid;
            }
            set {
                SetPropertyValue<int>("arcpathid", ref this.farcpathid, value);
            }
        }
        
        public int nosqldbidx {
            get {
                return this.fnosqldbidx;
            }
            set {
                SetPropertyValue<int>("nosqldbidx", ref this.fnosqldbidx, value);
            }
        }
        
        /// <summary>
        /// The association name pairs this collection with the reference of the same name on
        /// relation. XPO fills the collection with the relation rows that point at this object,
        /// loading them when it is first read.
        /// </summary>
        [AssociationAttribute("relationReferencesobjekte")]
        public XPCollection<relation> references {
            get {
                return GetCollection<relation>("references");
            }
        }
        
        /// <summary>
        /// Pairs with the parentid member of objkeys.CompoundKey1. The collection therefore holds
        /// the key rows whose compound key names this object as parent.
        /// </summary>
        [AssociationAttribute("objkeysReferencesobjekte")]
        public XPCollection<objkeys> objkeysCollection {
            get {
                return GetCollection<objkeys>("objkeysCollection");
            }
        }
        
        /// <summary>
        /// Notes linked through the haftnotizReferencesobjekte association, loaded through
        /// GetCollection like the other collections.
        /// </summary>
        [AssociationAttribute("haftnotizReferencesobjekte")]
        public XPCollection<haftnotiz> notes {
            get {
                return GetCollection<haftnotiz>("notes");
            }
        }
        
        /// <summary>
        /// Rows of dochistory linked through the dochistoryReferencesobjekte association.
        /// </summary>
        [AssociationAttribute("dochistoryReferencesobjekte")]
        public XPCollection<dochistory> docVersions {
            get {
                return GetCollection<dochistory>("docVersions");
            }
        }
    }
}
