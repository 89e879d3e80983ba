/*
 * Maps six archive tables to XPO lite objects, one class per table, with property names matching
 * the column names. Each property stores into its backing field through SetPropertyValue, so XPO
 * sees changes and can mark the object modified. Size attributes give the column lengths XPO works
 * with. aspectassoc and aspectlines key on a persistent struct whose members map to several key
 * columns, while the other classes key on one column. Only aspects assigns its own key, taking the
 * next sequence value on save when none was set; the other keys are set by the caller.
 */
using DevExpress.Xpo;
using System;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    // ELO-Schema ohne Abhängigkeiten (a – c)

    // acl
    public class acl : XPLiteObject
    {
        /// <summary>
        /// Each class has this session constructor, which XPO uses both for new objects and for
        /// rows it loads.
        /// </summary>
        public acl(Session session) : base(session)
        {
        }

        /// <summary>
        /// XPO calls this only for objects created in code, not for loaded rows. Here it adds
        /// nothing to the base, and every class below does the same.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private Int32 FACLId;
        /// <summary>
        /// The key is not generated, so the caller sets aclid before the first save.
        /// </summary>
        [Key]
        public Int32 aclid
        {
            get { return FACLId; }
            // SetPropertyValue assigns the field and raises a change notification only when the
            // value differs. Setting the same value again does not mark the row modified.
            set { SetPropertyValue<Int32>(nameof(aclid), ref FACLId, value); }
        }

        private String FACLString;
        /// <summary>
        /// Size gives the column length XPO uses when it maps or creates the column; the read group
        /// ids below are wider still.
        /// </summary>
        [Size(4000)]
        public String aclstring
        {
            get { return FACLString; }
            set { SetPropertyValue<String>(nameof(aclstring), ref FACLString, value); }
        }

        private String FUserGroupIdRead;
        [Size(6000)]
        public String usergroupidread
        {
            get { return FUserGroupIdRead; }
            set { SetPropertyValue<String>(nameof(usergroupidread), ref FUserGroupIdRead, value); }
        }

        private String FACLTStamp;
        /// <summary>
        /// Timestamps here are held as text, not as dates.
        /// </summary>
        [Size(40)]
        public String acltstamp
        {
            get { return FACLTStamp; }
            set { SetPropertyValue<String>(nameof(acltstamp), ref FACLTStamp, value); }
        }
    }

    // acrpath
    public class acrpath : XPLiteObject
    {
        public acrpath(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private Int32 FArcPathId;
        /// <summary>
        /// Like aclid, the key is set by the caller.
        /// </summary>
        [Key]
        public Int32 arcpathid
        {
            get { return FArcPathId; }
            set { SetPropertyValue<Int32>(nameof(arcpathid), ref FArcPathId, value); }
        }

        private String FArcPathString;
        [Size(4000)]
        public String arcpathstring
        {
            get { return FArcPathString; }
            set { SetPropertyValue<String>(nameof(arcpathstring), ref FArcPathString, value); }
        }
    }

    // aspectassoc – CompoundKey maskid+name+aspectid
    public class aspectassoc : XPLiteObject
    {
        /// <summary>
        /// The persistent struct field makes a compound key. XPO maps each struct member to its own
        /// column, so a row is identified by maskid, name and aspectid together, and the whole
        /// struct is set before the first save.
        /// </summary>
        [Key]
        [Persistent]
        public CompoundKey1Struct CompoundKey1;

        public aspectassoc(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// The Persistent names fix the exact column names of the key parts.
        /// </summary>
        public struct CompoundKey1Struct
        {
            [Persistent("maskid")]
            public Int32 maskid { get; set; }

            [Size(128)]
            [Persistent("name")]
            public String name { get; set; }

            [Persistent("aspectid")]
            public Int32 aspectid { get; set; }
        }

        /// <summary>
        /// A plain int column, so an unset value reads as 0.
        /// </summary>
        private Int32 FAssocFlags;
        public Int32 assocflags
        {
            get { return FAssocFlags; }
            set { SetPropertyValue<Int32>(nameof(assocflags), ref FAssocFlags, value); }
        }

        private String FExtending;
        [Size(128)]
        public String extending
        {
            get { return FExtending; }
            set { SetPropertyValue<String>(nameof(extending), ref FExtending, value); }
        }

        private String FPackageName;
        [Size(255)]
        public String packagename
        {
            get { return FPackageName; }
            set { SetPropertyValue<String>(nameof(packagename), ref FPackageName, value); }
        }

        private String FTranslationKey;
        [Size(128)]
        public String translationkey
        {
            get { return FTranslationKey; }
            set { SetPropertyValue<String>(nameof(translationkey), ref FTranslationKey, value); }
        }

        private Int32 FCardinality;
        public Int32 cardinality
        {
            get { return FCardinality; }
            set { SetPropertyValue<Int32>(nameof(cardinality), ref FCardinality, value); }
        }

        private String FADictACL;
        /// <summary>
        /// A string column named acl on this table; it does not refer to the acl class above.
        /// </summary>
        [Size(4000)]
        public String acl
        {
            get { return FADictACL; }
            set { SetPropertyValue<String>(nameof(acl), ref FADictACL, value); }
        }
    }

    // aspectlines – CompoundKey aspectid+linetype+linekey
    public class aspectlines : XPLiteObject
    {
        /// <summary>
        /// Keyed the same way, by aspectid, linetype and linekey together; linekey is limited to 40
        /// characters.
        /// </summary>
        [Key]
        [Persistent]
        public CompoundKey1Struct CompoundKey1;

        public aspectlines(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public struct CompoundKey1Struct
        {
            [Persistent("aspectid")]
            public Int32 aspectid { get; set; }

            [Persistent("linetype")]
            public Int32 linetype { get; set; }

            [Size(40)]
            [Persistent("linekey")]
            public String linekey { get; set; }
        }

        private Int32 FMaxTextLength;
        public Int32 maxtextlength
        {
            get { return FMaxTextLength; }
            set { SetPropertyValue<Int32>(nameof(maxtextlength), ref FMaxTextLength, value); }
        }

        private Int32 FLineFlags;
        public Int32 lineflags
        {
            get { return FLineFlags; }
            set { SetPropertyValue<Int32>(nameof(lineflags), ref FLineFlags, value); }
        }

        private String FLineExt;
        [Size(200)]
        public String lineext
        {
            get { return FLineExt; }
            set { SetPropertyValue<String>(nameof(lineext), ref FLineExt, value); }
        }

        private String FLineDefault;
        [Size(200)]
        public String linedefault
        {
            get { return FLineDefault; }
            set { SetPropertyValue<String>(nameof(linedefault), ref FLineDefault, value); }
        }

        private String FLineNameTrKey;
        [Size(255)]
        public String linenametrkey
        {
            get { return FLineNameTrKey; }
            set { SetPropertyValue<String>(nameof(linenametrkey), ref FLineNameTrKey, value); }
        }

        private String FLineComment;
        [Size(400)]
        public String linecomment
        {
            get { return FLineComment; }
            set { SetPropertyValue<String>(nameof(linecomment), ref FLineComment, value); }
        }

        private String FAllowedRefMaskIds;
        /// <summary>
        /// Held as one string column of 255 characters; nothing in this class splits it.
        /// </summary>
        [Size(255)]
        public String allowedrefmaskids
        {
            get { return FAllowedRefMaskIds; }
            set { SetPropertyValue<String>(nameof(allowedrefmaskids), ref FAllowedRefMaskIds, value); }
        }

        private String FDynKeywordReference;
        [Size(255)]
        public String dynkeywordreference
        {
            get { return FDynKeywordReference; }
            set { SetPropertyValue<String>(nameof(dynkeywordreference), ref FDynKeywordReference, value); }
        }

        private String FSubType;
        [Size(255)]
        public String subtype
        {
            get { return FSubType; }
            set { SetPropertyValue<String>(nameof(subtype), ref FSubType, value); }
        }

        private String FLineCommentTrKey;
        [Size(400)]
        public String linecommenttrkey
        {
            get { return FLineCommentTrKey; }
            set { SetPropertyValue<String>(nameof(linecommenttrkey), ref FLineCommentTrKey, value); }
        }

        private String FSwlGroupId;
        [Size(128)]
        public String swlgroupid
        {
            get { return FSwlGroupId; }
            set { SetPropertyValue<String>(nameof(swlgroupid), ref FSwlGroupId, value); }
        }
    }

    // aspects (Einfacher Key id)
    public class aspects : XPLiteObject
    {
        public aspects(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// OnSaving runs before every save, new or update. The base runs first, then any id of zero
        /// or below is replaced by the next value XpoHelper gives for this session and type. For
        /// example, a new aspects left at id 0 gets a sequence value at its first save, while an id
        /// of 5 set by the caller is kept on every save.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            if (!(id > 0))
                id = XpoHelper.GetNextSequenceValue(Session, GetType());
        }

        private String FTStamp;
        /// <summary>
        /// Both timestamp columns of this table are limited to 20 characters.
        /// </summary>
        [Size(20)]
        public String tstamp
        {
            get { return FTStamp; }
            set { SetPropertyValue<String>(nameof(tstamp), ref FTStamp, value); }
        }

        private Int32 FStatus;
        public Int32 status
        {
            get { return FStatus; }
            set { SetPropertyValue<Int32>(nameof(status), ref FStatus, value); }
        }

        private String FTStampSync;
        [Size(20)]
        public String tstampsync
        {
            get { return FTStampSync; }
            set { SetPropertyValue<String>(nameof(tstampsync), ref FTStampSync, value); }
        }

        private String FPackageName;
        [Size(255)]
        public String packagename
        {
            get { return FPackageName; }
            set { SetPropertyValue<String>(nameof(packagename), ref FPackageName, value); }
        }

        private Int32 FId;
        /// <summary>
        /// Not generated by XPO; OnSaving fills it when it is not positive.
        /// </summary>
        [Key]
        public Int32 id
        {
            get { return FId; }
            set { SetPropertyValue<Int32>(nameof(id), ref FId, value); }
        }

        private String FName;
        [Size(255)]
        public String name
        {
            get { return FName; }
            set { SetPropertyValue<String>(nameof(name), ref FName, value); }
        }

        private Int32 FLockId;
        public Int32 lockid
        {
            get { return FLockId; }
            set { SetPropertyValue<Int32>(nameof(lockid), ref FLockId, value); }
        }

        private String FTranslationKey;
        [Size(255)]
        public String translationkey
        {
            get { return FTranslationKey; }
            set { SetPropertyValue<String>(nameof(translationkey), ref FTranslationKey, value); }
        }

        private String FGUID;
        [Size(40)]
        public String guid
        {
            get { return FGUID; }
            set { SetPropertyValue<String>(nameof(guid), ref FGUID, value); }
        }
    }

    // configurations (Einfaches Int64 Key cfgid)
    public class configurations : XPLiteObject
    {
        public configurations(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private Int64 FCfgId;
        /// <summary>
        /// An Int64 key that is not generated, so the caller sets cfgid before saving.
        /// </summary>
        [Key]
        public Int64 cfgid
        {
            get { return FCfgId; }
            set { SetPropertyValue<Int64>(nameof(cfgid), ref FCfgId, value); }
        }

        private String FCfgPackage;
        [Size(255)]
        public String cfgpackage
        {
            get { return FCfgPackage; }
            set { SetPropertyValue<String>(nameof(cfgpackage), ref FCfgPackage, value); }
        }

        private String FCfgComponent;
        [Size(255)]
        public String cfgcomponent
        {
            get { return FCfgComponent; }
            set { SetPropertyValue<String>(nameof(cfgcomponent), ref FCfgComponent, value); }
        }

        private String FCfgKey;
        /// <summary>
        /// The key text may be up to 1000 characters, wider than the package and component columns.
        /// </summary>
        [Size(1000)]
        public String cfgkey
        {
            get { return FCfgKey; }
            set { SetPropertyValue<String>(nameof(cfgkey), ref FCfgKey, value); }
        }

        /// <summary>
        /// Nullable, so a NULL column loads as null rather than 0; cfgstatus works the same way.
        /// </summary>
        private Int32? FCfgLevel;
        public Int32? cfglevel
        {
            get { return FCfgLevel; }
            set { SetPropertyValue<Int32?>(nameof(cfglevel), ref FCfgLevel, value); }
        }

        private String FCfgGroup;
        [Size(255)]
        public String cfggroup
        {
            get { return FCfgGroup; }
            set { SetPropertyValue<String>(nameof(cfggroup), ref FCfgGroup, value); }
        }

        private String FCfgInstance;
        [Size(255)]
        public String cfginstance
        {
            get { return FCfgInstance; }
            set { SetPropertyValue<String>(nameof(cfginstance), ref FCfgInstance, value); }
        }

        private String FCfgValue;
        /// <summary>
        /// Text values are limited to 2000 characters, while cfgvalueblob below holds binary
        /// content with no size set.
        /// </summary>
        [Size(2000)]
        public String cfgvalue
        {
            get { return FCfgValue; }
            set { SetPropertyValue<String>(nameof(cfgvalue), ref FCfgValue, value); }
        }

        private Byte[] FCfgValueBlob;
        /// <summary>
        /// MemberDesignTimeVisibility(true) keeps the blob visible to design-time tools.
        /// </summary>
        [MemberDesignTimeVisibility(true)]
        public Byte[] cfgvalueblob
        {
            get { return FCfgValueBlob; }
            set { SetPropertyValue<Byte[]>(nameof(cfgvalueblob), ref FCfgValueBlob, value); }
        }

        private String FCfgACL;
        [Size(4000)]
        public String cfgacl
        {
            get { return FCfgACL; }
            set { SetPropertyValue<String>(nameof(cfgacl), ref FCfgACL, value); }
        }

        private Int32? FCfgStatus;
        public Int32? cfgstatus
        {
            get { return FCfgStatus; }
            set { SetPropertyValue<Int32?>(nameof(cfgstatus), ref FCfgStatus, value); }
        }
    }
}
