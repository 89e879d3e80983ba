/*
 * Maps a set of database tables to XPO persistent classes, one class per table. Each class derives
 * from XPLiteObject, so its rows carry no extra object-id or optimistic-lock columns. Every
 * property keeps its value in a backing field and writes through SetPropertyValue, which raises
 * the change and marks the object modified in its Session. Attributes set column sizes, database
 * default expressions and named indexes. Keys take three forms: an integer filled on save when not
 * positive, an integer or string the caller supplies, or a struct whose members form a composite
 * key. The OnSaving overrides in elodmdocs, elodmpath and haftnotiz call the base hook first and
 * then fill keys and timestamps just before each write.
 */
using DevExpress.Xpo;
using System;
using System.Drawing;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    // Declares a persistent class.
    public class elodmdocs : XPLiteObject
    {
        /// <summary>
        /// Primary key. OnSaving replaces any value of zero or below with the value
        /// XpoHelper.GetNextSequenceValue returns for this type, so new rows may leave it unset. A
        /// positive value set by the caller is kept as is.
        /// </summary>
        int fdocid;
        [Key]
        public int docid
        {
            get { return fdocid; }
            set { SetPropertyValue<int>(nameof(docid), ref fdocid, value); }
        }
        /// <summary>
        /// Limited to 40 characters. OnSaving fills it from ELOTools.NewGuid only when it is null
        /// or empty, so a value set before the first save, or loaded from the database, is never
        /// replaced.
        /// </summary>
        string fdocguid;
        [Size(40)]
        public string docguid
        {
            get { return fdocguid; }
            set { SetPropertyValue<string>(nameof(docguid), ref fdocguid, value); }
        }

        /// <summary>
        /// Plain long column with no database default. A new object starts at 0 because the field
        /// is a long.
        /// </summary>
        long fdocsize;
        public long docsize
        {
            get { return fdocsize; }
            set { SetPropertyValue<long>(nameof(docsize), ref fdocsize, value); }
        }

        /// <summary>
        /// ColumnDbDefaultValue puts the SQL default expression ((0)) on the column, so rows
        /// inserted without this column also get 0.
        /// </summary>
        long fdocsizeorig;
        [ColumnDbDefaultValue("((0))")]
        public long docsizeorig
        {
            get { return fdocsizeorig; }
            set { SetPropertyValue<long>(nameof(docsizeorig), ref fdocsizeorig, value); }
        }

        /// <summary>
        /// The named index and the ((0)) default are applied when XPO creates or updates the
        /// schema, not when a single object is saved.
        /// </summary>
        long fpreviewsize;
        [Indexed(Name = "ixelodmdocspreviewsize")]
        [ColumnDbDefaultValue("((0))")]
        public long previewsize
        {
            get { return fpreviewsize; }
            set { SetPropertyValue<long>(nameof(previewsize), ref fpreviewsize, value); }
        }
        /// <summary>
        /// Indexed and limited to 40 characters. Nothing in this class computes or checks the
        /// value; whatever the caller assigns is stored.
        /// </summary>
        string fmd5;
        [Indexed(Name = "ixelodmdocsmd5")]
        [ Size(40)]
        public string md5
        {
            get { return fmd5; }
            set { SetPropertyValue<string>(nameof(md5), ref fmd5, value); }
        }
        /// <summary>
        /// Five path columns, pathid through pathid5, each with its own named index. Only pathid3,
        /// pathid4 and pathid5 carry the ((0)) database default; pathid and pathid2 do not.
        /// </summary>
        int fpathid;
        [Indexed(Name = "ixelodmdocspathid")]
        public int pathid
        {
            get { return fpathid; }
            set { SetPropertyValue<int>(nameof(pathid), ref fpathid, value); }
        }
        int fpathid2;
        [Indexed(Name = "ixelodmdocspathid2")]
        public int pathid2
        {
            get { return fpathid2; }
            set { SetPropertyValue<int>(nameof(pathid2), ref fpathid2, value); }
        }

        int fpathid3;
        [Indexed(Name = "ixelodmdocspathid3")]
        [ColumnDbDefaultValue("((0))")]
        public int pathid3
        {
            get { return fpathid3; }
            set { SetPropertyValue<int>(nameof(pathid3), ref fpathid3, value); }
        }

        int fpathid4;
        [Indexed(Name = "ixelodmdocspathid4")]
        [ColumnDbDefaultValue("((0))")]
        public int pathid4
        {
            get { return fpathid4; }
            set { SetPropertyValue<int>(nameof(pathid4), ref fpathid4, value); }
        }

        int fpathid5;
        [Indexed(Name = "ixelodmdocspathid5")]
        [ColumnDbDefaultValue("((0))")]
        public int pathid5
        {
            get { return fpathid5; }
            set { SetPropertyValue<int>(nameof(pathid5), ref fpathid5, value); }
        }
        /// <summary>
        /// OnSaving writes DateTime.Now as a 14-character digit string: year, month, day, hour,
        /// minute, second. Because the width is fixed, string order matches time order. The value
        /// is set only while the column is empty, so the first save's time survives later saves.
        /// </summary>
        string fcreatedate;
        [Indexed(Name = "ixelodmdocscreatedate")]
        [ Size(16)]
        public string createdate
        {
            get { return fcreatedate; }
            set { SetPropertyValue<string>(nameof(createdate), ref fcreatedate, value); }
        }
        /// <summary>
        /// Overwritten with the same local timestamp as lastupdate on every save, including saves
        /// that change nothing else.
        /// </summary>
        string flastaccess;
        [ Size(16)]
        public string lastaccess
        {
            get { return flastaccess; }
            set { SetPropertyValue<string>(nameof(lastaccess), ref flastaccess, value); }
        }
        /// <summary>
        /// Set by OnSaving on every save, so it always holds the time of the most recent write made
        /// through this class.
        /// </summary>
        string flastupdate;
        [ Size(16)]
        public string lastupdate
        {
            get { return flastupdate; }
            set { SetPropertyValue<string>(nameof(lastupdate), ref flastupdate, value); }
        }
        int fowner;
        public int owner
        {
            get { return fowner; }
            set { SetPropertyValue<int>(nameof(owner), ref fowner, value); }
        }
        /// <summary>
        /// OnSaving removes one leading dot and lowercases this value. extorig, previewext,
        /// previewextorig, ftext and thumbnailext are stored exactly as assigned.
        /// </summary>
        string fext;
        [ Size(256)]
        public string ext
        {
            get { return fext; }
            set { SetPropertyValue<string>(nameof(ext), ref fext, value); }
        }
        string fextorig;
        [ Size(256)]
        public string extorig
        {
            get { return fextorig; }
            set { SetPropertyValue<string>(nameof(extorig), ref fextorig, value); }
        }
        string fpreviewext;
        [ Size(256)]
        public string previewext
        {
            get { return fpreviewext; }
            set { SetPropertyValue<string>(nameof(previewext), ref fpreviewext, value); }
        }
        /// <summary>
        /// Database default 0, like docsizeorig, previewsize and backupslots.
        /// </summary>
        int fcryptno;
        [ColumnDbDefaultValue("((0))")]
        public int cryptno
        {
            get { return fcryptno; }
            set { SetPropertyValue<int>(nameof(cryptno), ref fcryptno, value); }
        }
        string ffclip;
        [ Size(128)]
        public string fclip
        {
            get { return ffclip; }
            set { SetPropertyValue<string>(nameof(fclip), ref ffclip, value); }
        }
        string factivatorid;
        [ Size(32)]
        public string activatorid
        {
            get { return factivatorid; }
            set { SetPropertyValue<string>(nameof(activatorid), ref factivatorid, value); }
        }
        /// <summary>
        /// OnSaving turns null into an empty string before the write, so rows saved through this
        /// class never hold null here.
        /// </summary>
        string frelfilepath;
        [ Size(255)]
        public string relfilepath
        {
            get { return frelfilepath; }
            set { SetPropertyValue<string>(nameof(relfilepath), ref frelfilepath, value); }
        }

        long fftsize;
        [ColumnDbDefaultValue("((0))")]
        public long ftsize
        {
            get { return fftsize; }
            set { SetPropertyValue<long>(nameof(ftsize), ref fftsize, value); }
        }
        /// <summary>
        /// Indexed 20-character stamp. Unlike the date columns above, OnSaving does not set it.
        /// </summary>
        string ffttstamp;
        [Indexed(Name = "ixelodmdocsfttstamp")]
        [ Size(20)]
        public string fttstamp
        {
            get { return ffttstamp; }
            set { SetPropertyValue<string>(nameof(fttstamp), ref ffttstamp, value); }
        }

        int fextrapathid;
        [Indexed(Name = "ixelodmdocsextrapathid")]
        [ColumnDbDefaultValue("((0))")]
        public int extrapathid
        {
            get { return fextrapathid; }
            set { SetPropertyValue<int>(nameof(extrapathid), ref fextrapathid, value); }
        }
        string fftext;
        [ Size(256)]
        public string ftext
        {
            get { return fftext; }
            set { SetPropertyValue<string>(nameof(ftext), ref fftext, value); }
        }

        string fpreviewextorig;
        [ Size(256)]
        public string previewextorig
        {
            get { return fpreviewextorig; }
            set { SetPropertyValue<string>(nameof(previewextorig), ref fpreviewextorig, value); }
        }

        int fbackupslots;
        [ColumnDbDefaultValue("((0))")]
        public int backupslots
        {
            get { return fbackupslots; }
            set { SetPropertyValue<int>(nameof(backupslots), ref fbackupslots, value); }
        }

        /// <summary>
        /// The long status and size columns from here to ftstatus have no Size or default attribute
        /// and start at 0 in new objects.
        /// </summary>
        long fpreviewstatus;
        public long previewstatus
        {
            get { return fpreviewstatus; }
            set { SetPropertyValue<long>(nameof(previewstatus), ref fpreviewstatus, value); }
        }

        long fthumbnailsize;
        public long thumbnailsize
        {
            get { return fthumbnailsize; }
            set { SetPropertyValue<long>(nameof(thumbnailsize), ref fthumbnailsize, value); }
        }

        long fthumbnailstatus;
        public long thumbnailstatus
        {
            get { return fthumbnailstatus; }
            set { SetPropertyValue<long>(nameof(thumbnailstatus), ref fthumbnailstatus, value); }
        }
        string fthumbnailext;
        [ Size(256)]
        public string thumbnailext
        {
            get { return fthumbnailext; }
            set { SetPropertyValue<string>(nameof(thumbnailext), ref fthumbnailext, value); }
        }

        long fftstatus;
        public long ftstatus
        {
            get { return fftstatus; }
            set { SetPropertyValue<long>(nameof(ftstatus), ref fftstatus, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads, tracks and saves it. XPO also uses this
        /// constructor when it loads rows.
        /// </summary>
        public elodmdocs(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Runs only for objects created in code, not for rows loaded from the database. It adds
        /// nothing beyond the base.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

        /// <summary>
        /// Runs once per save, after the base hook. Values assigned here through SetPropertyValue
        /// are part of the same write. The order matters: the key and guid are filled before the
        /// timestamps are taken.
        /// </summary>
        protected override void OnSaving()
        {
          
            base.OnSaving();
            // Computed once so that createdate, lastupdate and lastaccess of a new row get the
            // identical value, down to the second.
            string now = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // Negative ids count as unset, the same as 0.
            if (!(docid > 0))
            {
                docid = XpoHelper.GetNextSequenceValue(this.Session, this.GetType());
            }

            if (string.IsNullOrEmpty(docguid))
            {
                docguid = ELOTools.NewGuid();
            }

            // A null or empty extension is left untouched, so ToLower never runs on null.
            if (!string.IsNullOrEmpty(ext))
            {
                // Removes only the first character. For example, ".PDF" becomes "PDF" and then
                // "pdf", while "..x" becomes ".x".
                if (ext.StartsWith("."))
                {
                    ext = ext.Substring(1);
                }

                // ToLower uses the current culture, so the result can vary with the thread's
                // culture settings.
                ext = ext.ToLower();
            }
            // Empty-string checks mean a createdate of "" is also replaced, not only null.
            if (string.IsNullOrEmpty(createdate))
            {
                createdate = now;
            }
            lastupdate = now;
            lastaccess = now;
            // Only null is replaced; an empty or whitespace path is saved unchanged.
            if (relfilepath == null) relfilepath = "";
       
        }

    


    }

    // Declares a persistent class.
    public class elodmopt : XPLiteObject
    {
        /// <summary>
        /// The two members form the composite key. Each maps to the column named in its Persistent
        /// attribute.
        /// </summary>
        public struct CompoundKey1Struct
        {
            [ Persistent("instancename")]
            public string instancename { get; set; }
            [ Persistent("optno")]
            public int optno { get; set; }

        }
        /// <summary>
        /// The key is a public field, so callers fill it by direct assignment, unlike the other
        /// properties that go through SetPropertyValue. Nothing in this class assigns it.
        /// </summary>
        [ Key]
        [ Persistent]
        public CompoundKey1Struct CompoundKey1;

        /// <summary>
        /// Limited to 250 characters; remark below is limited to 80.
        /// </summary>
        string foptval;
        [ Size(250)]
        public string optval
        {
            get { return foptval; }
            set { SetPropertyValue<string>(nameof(optval), ref foptval, value); }
        }
        string fremark;
        [ Size(80)]
        public string remark
        {
            get { return fremark; }
            set { SetPropertyValue<string>(nameof(remark), ref fremark, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads and saves it.
        /// </summary>
        public elodmopt(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

        


    }

    // Declares a persistent class.
    public class elodmpath : XPLiteObject
    {
        /// <summary>
        /// Primary key. OnSaving fills it the same way elodmdocs fills docid: any value of zero or
        /// below is replaced with the XpoHelper.GetNextSequenceValue result for this type.
        /// </summary>
        int fpathid;
        [Key]
        public int pathid
        {
            get { return fpathid; }
            set { SetPropertyValue<int>(nameof(pathid), ref fpathid, value); }
        }
        /// <summary>
        /// Limited to 16 characters, while fullpath, previewpath and ftpath allow 255.
        /// </summary>
        string fpathname;
        [ Size(16)]
        public string pathname
        {
            get { return fpathname; }
            set { SetPropertyValue<string>(nameof(pathname), ref fpathname, value); }
        }

        int fscatterinfo;
        public int scatterinfo
        {
            get { return fscatterinfo; }
            set { SetPropertyValue<int>(nameof(scatterinfo), ref fscatterinfo, value); }
        }
        /// <summary>
        /// No hook in this class writes createdate or lastupdate, unlike elodmdocs; callers supply
        /// both.
        /// </summary>
        string fcreatedate;
        [ Size(16)]
        public string createdate
        {
            get { return fcreatedate; }
            set { SetPropertyValue<string>(nameof(createdate), ref fcreatedate, value); }
        }
        string flastupdate;
        [ Size(16)]
        public string lastupdate
        {
            get { return flastupdate; }
            set { SetPropertyValue<string>(nameof(lastupdate), ref flastupdate, value); }
        }
        int fpathflags;
        public int pathflags
        {
            get { return fpathflags; }
            set { SetPropertyValue<int>(nameof(pathflags), ref fpathflags, value); }
        }
        string ffullpath;
        [ Size(255)]
        public string fullpath
        {
            get { return ffullpath; }
            set { SetPropertyValue<string>(nameof(fullpath), ref ffullpath, value); }
        }
        string fpreviewpath;
        [ Size(255)]
        public string previewpath
        {
            get { return fpreviewpath; }
            set { SetPropertyValue<string>(nameof(previewpath), ref fpreviewpath, value); }
        }
        string fftpath;
        [ Size(255)]
        public string ftpath
        {
            get { return fftpath; }
            set { SetPropertyValue<string>(nameof(ftpath), ref fftpath, value); }
        }

        /// <summary>
        /// cloudtype and the string columns that follow are mapped like the others, with no
        /// validation and no defaults in this class.
        /// </summary>
        int fcloudtype;
        public int cloudtype
        {
            get { return fcloudtype; }
            set { SetPropertyValue<int>(nameof(cloudtype), ref fcloudtype, value); }
        }
        string fendpoint;
        [ Size(255)]
        public string endpoint
        {
            get { return fendpoint; }
            set { SetPropertyValue<string>(nameof(endpoint), ref fendpoint, value); }
        }
        string faccesskey;
        [ Size(255)]
        public string accesskey
        {
            get { return faccesskey; }
            set { SetPropertyValue<string>(nameof(accesskey), ref faccesskey, value); }
        }
        string fsecretkey;
        [ Size(255)]
        public string secretkey
        {
            get { return fsecretkey; }
            set { SetPropertyValue<string>(nameof(secretkey), ref fsecretkey, value); }
        }
        string fbucket;
        [ Size(255)]
        public string bucket
        {
            get { return fbucket; }
            set { SetPropertyValue<string>(nameof(bucket), ref fbucket, value); }
        }
        string fregion;
        [ Size(255)]
        public string region
        {
            get { return fregion; }
            set { SetPropertyValue<string>(nameof(region), ref fregion, value); }
        }
        /// <summary>
        /// At 512 characters, this is the widest sized string column in the class.
        /// </summary>
        string fencryptionkey;
        [ Size(512)]
        public string encryptionkey
        {
            get { return fencryptionkey; }
            set { SetPropertyValue<string>(nameof(encryptionkey), ref fencryptionkey, value); }
        }

        public elodmpath(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Only the key is filled here; no timestamps are written, in contrast to elodmdocs.
        /// </summary>
        protected override void OnSaving()
        {

            base.OnSaving();
            // Keeps a positive pathid set by the caller, so existing rows and pre-assigned ids are
            // not renumbered.
            if (!(pathid > 0)) pathid = XpoHelper.GetNextSequenceValue(this.Session, this.GetType());
        }

    }

    // Declares a persistent class.
    public class eloixopt : XPLiteObject
    {
        /// <summary>
        /// Composite key of two strings, each up to 255 characters. A row is found only when both
        /// ixid and optname match.
        /// </summary>
        public struct CompoundKey1Struct
        {
            [ Size(255)]
            [ Persistent("ixid")]
            public string ixid { get; set; }
            [ Size(255)]
            [ Persistent("optname")]
            public string optname { get; set; }

        }
        /// <summary>
        /// Assigned directly as a field. Nothing in this class fills it before saving.
        /// </summary>
        [ Key]
        [ Persistent]
        public CompoundKey1Struct CompoundKey1;

        string foptval;
        [ Size(255)]
        public string optval
        {
            get { return foptval; }
            set { SetPropertyValue<string>(nameof(optval), ref foptval, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads and saves it.
        /// </summary>
        public eloixopt(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        

       

    }

    // Declares a persistent class.
    public class fileinfo : XPLiteObject
    {
        /// <summary>
        /// Primary key with no OnSaving hook, so unlike elodmdocs nothing assigns docid here; the
        /// caller must set it before saving.
        /// </summary>
        int fdocid;
        [Key]
        public int docid
        {
            get { return fdocid; }
            set { SetPropertyValue<int>(nameof(docid), ref fdocid, value); }
        }
        /// <summary>
        /// The bool flags from isvideo to iserror have no database defaults. They start false in
        /// new objects and are only changed by callers.
        /// </summary>
        bool fisvideo;
        public bool isvideo
        {
            get { return fisvideo; }
            set { SetPropertyValue<bool>(nameof(isvideo), ref fisvideo, value); }
        }
        bool fisemail;
        public bool isemail
        {
            get { return fisemail; }
            set { SetPropertyValue<bool>(nameof(isemail), ref fisemail, value); }
        }
        bool fiszip;
        public bool iszip
        {
            get { return fiszip; }
            set { SetPropertyValue<bool>(nameof(iszip), ref fiszip, value); }
        }
        bool fispdf;
        public bool ispdf
        {
            get { return fispdf; }
            set { SetPropertyValue<bool>(nameof(ispdf), ref fispdf, value); }
        }
        bool fisimage;
        public bool isimage
        {
            get { return fisimage; }
            set { SetPropertyValue<bool>(nameof(isimage), ref fisimage, value); }
        }
        bool fisoffice;
        public bool isoffice
        {
            get { return fisoffice; }
            set { SetPropertyValue<bool>(nameof(isoffice), ref fisoffice, value); }
        }
        bool fhasattachments;
        public bool hasattachments
        {
            get { return fhasattachments; }
            set { SetPropertyValue<bool>(nameof(hasattachments), ref fhasattachments, value); }
        }
        bool fiserror;
        public bool iserror
        {
            get { return fiserror; }
            set { SetPropertyValue<bool>(nameof(iserror), ref fiserror, value); }
        }
        /// <summary>
        /// Size(-1) maps to an unlimited-length text column.
        /// </summary>
        string ffileinfodata;
        [ Size(-1)]
        public string fileinfodata
        {
            get { return ffileinfodata; }
            set { SetPropertyValue<string>(nameof(fileinfodata), ref ffileinfodata, value); }
        }
        string fisodate;
        [ Size(32)]
        public string isodate
        {
            get { return fisodate; }
            set { SetPropertyValue<string>(nameof(isodate), ref fisodate, value); }
        }

        public fileinfo(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Runs only for newly created objects. It starts both strings as empty instead of null, so
        /// a fileinfo saved without setting them stores "". Rows loaded from the database keep
        /// their stored values.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            fileinfodata = string.Empty;
            isodate  = string.Empty;
        }

        

        
    }

    // Declares a persistent class.
    public class haftnotiz : XPLiteObject
    {
        /// <summary>
        /// Reference to an objekte row. The Association name pairs it with any association end of
        /// the same name, and NoForeignKey stops XPO from creating a database foreign-key
        /// constraint for it.
        /// </summary>
        objekte fparentid;
        [Association("haftnotizReferencesobjekte")]
        [NoForeignKey]
        public objekte parentid
        {
            get { return fparentid; }
            set { SetPropertyValue<objekte>(nameof(parentid), ref fparentid, value); }
        }
        int fpageno;
        public int pageno
        {
            get { return fpageno; }
            set { SetPropertyValue<int>(nameof(pageno), ref fpageno, value); }
        }
        int fxpos;
        public int xpos
        {
            get { return fxpos; }
            set { SetPropertyValue<int>(nameof(xpos), ref fxpos, value); }
        }
        int fypos;
        public int ypos
        {
            get { return fypos; }
            set { SetPropertyValue<int>(nameof(ypos), ref fypos, value); }
        }
        int fuserid;
        public int userid
        {
            get { return fuserid; }
            set { SetPropertyValue<int>(nameof(userid), ref fuserid, value); }
        }
        int fnotetype;
        public int notetype
        {
            get { return fnotetype; }
            set { SetPropertyValue<int>(nameof(notetype), ref fnotetype, value); }
        }
        int fhlock;
        public int hlock
        {
            get { return fhlock; }
            set { SetPropertyValue<int>(nameof(hlock), ref fhlock, value); }
        }
        /// <summary>
        /// Primary key, even though it is declared mid-class; declaration order does not affect the
        /// key. OnSaving fills it when it is zero or below.
        /// </summary>
        int fnoteid;
        [Key]
        public int noteid
        {
            get { return fnoteid; }
            set { SetPropertyValue<int>(nameof(noteid), ref fnoteid, value); }
        }
        /// <summary>
        /// Stored as an int here, unlike the 16-character string dates in elodmdocs and elodmpath.
        /// No hook in this class sets it.
        /// </summary>
        int fcreatedate;
        public int createdate
        {
            get { return fcreatedate; }
            set { SetPropertyValue<int>(nameof(createdate), ref fcreatedate, value); }
        }
        string fpidesc;
        [ Size(-1)]
        public string pidesc
        {
            get { return fpidesc; }
            set { SetPropertyValue<string>(nameof(pidesc), ref fpidesc, value); }
        }
        /// <summary>
        /// The unique index makes the database reject a second row with the same noteguid. This
        /// class does not generate the value.
        /// </summary>
        string fnoteguid;
        [Indexed(Name = "ixnguid", Unique = true)]
        [ Size(40)]
        public string noteguid
        {
            get { return fnoteguid; }
            set { SetPropertyValue<string>(nameof(noteguid), ref fnoteguid, value); }
        }
        /// <summary>
        /// Indexed 20-character stamp. Neither it nor notetstampsync is set by this class.
        /// </summary>
        string fnotetstamp;
        [Indexed(Name = "ixhaftnotiztstamp")]
        [ Size(20)]
        public string notetstamp
        {
            get { return fnotetstamp; }
            set { SetPropertyValue<string>(nameof(notetstamp), ref fnotetstamp, value); }
        }
        int fnotestatus;
        public int notestatus
        {
            get { return fnotestatus; }
            set { SetPropertyValue<int>(nameof(notestatus), ref fnotestatus, value); }
        }
        int fwidth;
        public int width
        {
            get { return fwidth; }
            set { SetPropertyValue<int>(nameof(width), ref fwidth, value); }
        }

        int fheight;
        public int height
        {
            get { return fheight; }
            set { SetPropertyValue<int>(nameof(height), ref fheight, value); }
        }
        int fcolor;
        public int color
        {
            get { return fcolor; }
            set { SetPropertyValue<int>(nameof(color), ref fcolor, value); }
        }
        string fnoteacl;
        [ Size(4000)]
        public string noteacl
        {
            get { return fnoteacl; }
            set { SetPropertyValue<string>(nameof(noteacl), ref fnoteacl, value); }
        }
        /// <summary>
        /// Database default 0. A new object also starts at 0.
        /// </summary>
        int fdeletedate;
        [ColumnDbDefaultValue("((0))")]
        public int deletedate
        {
            get { return fdeletedate; }
            set { SetPropertyValue<int>(nameof(deletedate), ref fdeletedate, value); }
        }
        string fnotetstampsync;
        [ Size(20)]
        public string notetstampsync
        {
            get { return fnotetstampsync; }
            set { SetPropertyValue<string>(nameof(notetstampsync), ref fnotetstampsync, value); }
        }

        /// <summary>
        /// Binds the note to the Session that loads and saves it.
        /// </summary>
        public haftnotiz(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

        /// <summary>
        /// Runs on every save, after the base hook. It only assigns the key when none is set.
        /// </summary>
        protected override void OnSaving()
        {

            base.OnSaving();
            // A positive noteid set by the caller is kept, so saving an existing note never
            // changes its key.
            if (!(noteid > 0))
            {
                noteid = XpoHelper.GetNextSequenceValue(this.Session, this.GetType());
            }
        }

    }

    // Declares a persistent class.
    public class mapdomain : XPLiteObject
    {
        /// <summary>
        /// The string key, up to 255 characters, is the only identifying column. The caller must
        /// set it, since no hook fills it.
        /// </summary>
        string fmapdname;
        [Key]
        [ Size(255)]
        public string mapdname
        {
            get { return fmapdname; }
            set { SetPropertyValue<string>(nameof(mapdname), ref fmapdname, value); }
        }
        int fmapdflags;
        public int mapdflags
        {
            get { return fmapdflags; }
            set { SetPropertyValue<int>(nameof(mapdflags), ref fmapdflags, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads and saves it.
        /// </summary>
        public mapdomain(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

       
    }

    // Declares a persistent class.
    public class masklines : XPLiteObject
    {
        /// <summary>
        /// Composite key made of the owning docmasks reference and the line number. Two lines of
        /// the same mask therefore need different mlineno values.
        /// </summary>
        public struct CompoundKey1Struct
        {
            /// <summary>
            /// The reference sits inside the key struct, so the mask's key becomes part of this
            /// row's key. NoForeignKey skips the database constraint.
            /// </summary>
            [Association("masklinesReferencesdocmasks")]
            [NoForeignKey]
            [ Persistent("maskno")]
            public docmasks maskno { get; set; }
            [ Persistent("mlineno")]
            public int mlineno { get; set; }

        }
        /// <summary>
        /// Assigned directly as a field, not through SetPropertyValue. Nothing in this class fills
        /// it.
        /// </summary>
        [ Key]
        [ Persistent]
        public CompoundKey1Struct CompoundKey1;

        int flinetype;
        public int linetype
        {
            get { return flinetype; }
            set { SetPropertyValue<int>(nameof(linetype), ref flinetype, value); }
        }
        string flinebez;
        [ Size(40)]
        public string linebez
        {
            get { return flinebez; }
            set { SetPropertyValue<string>(nameof(linebez), ref flinebez, value); }
        }
        string flinekey;
        [ Size(40)]
        public string linekey
        {
            get { return flinekey; }
            set { SetPropertyValue<string>(nameof(linekey), ref flinekey, value); }
        }
        int flinemin;
        public int linemin
        {
            get { return flinemin; }
            set { SetPropertyValue<int>(nameof(linemin), ref flinemin, value); }
        }
        int flinemax;
        public int linemax
        {
            get { return flinemax; }
            set { SetPropertyValue<int>(nameof(linemax), ref flinemax, value); }
        }
        int flinelkey;
        public int linelkey
        {
            get { return flinelkey; }
            set { SetPropertyValue<int>(nameof(linelkey), ref flinelkey, value); }
        }
        int flineflags;
        public int lineflags
        {
            get { return flineflags; }
            set { SetPropertyValue<int>(nameof(lineflags), ref flineflags, value); }
        }
        string flinecomment;
        [ Size(400)]
        public string linecomment
        {
            get { return flinecomment; }
            set { SetPropertyValue<string>(nameof(linecomment), ref flinecomment, value); }
        }
        string flineext;
        [ Size(200)]
        public string lineext
        {
            get { return flineext; }
            set { SetPropertyValue<string>(nameof(lineext), ref flineext, value); }
        }

        string flineacl;
        [ Size(200)]
        public string lineacl
        {
            get { return flineacl; }
            set { SetPropertyValue<string>(nameof(lineacl), ref flineacl, value); }
        }
        string flinedefault;
        [ Size(200)]
        public string linedefault
        {
            get { return flinedefault; }
            set { SetPropertyValue<string>(nameof(linedefault), ref flinedefault, value); }
        }
        /// <summary>
        /// Database default 0; the other int columns of this class have no default attribute.
        /// </summary>
        int flinetab;
        [ColumnDbDefaultValue("((0))")]
        public int linetab
        {
            get { return flinetab; }
            set { SetPropertyValue<int>(nameof(linetab), ref flinetab, value); }
        }
        /// <summary>
        /// Has no Size attribute, so XPO's default string column size applies.
        /// </summary>
        string flinescript;
        public string linescript
        {
            get { return flinescript; }
            set { SetPropertyValue<string>(nameof(linescript), ref flinescript, value); }
        }
        string flinebeztrkey;
        [ Size(255)]
        public string linebeztrkey
        {
            get { return flinebeztrkey; }
            set { SetPropertyValue<string>(nameof(linebeztrkey), ref flinebeztrkey, value); }
        }
        string flinecommenttrkey;
        [ Size(255)]
        public string linecommenttrkey
        {
            get { return flinecommenttrkey; }
            set { SetPropertyValue<string>(nameof(linecommenttrkey), ref flinecommenttrkey, value); }
        }
        string fvalidateexpression;
        [ Size(255)]
        public string validateexpression
        {
            get { return fvalidateexpression; }
            set { SetPropertyValue<string>(nameof(validateexpression), ref fvalidateexpression, value); }
        }
        /// <summary>
        /// Limited to 255 characters. Nothing here parses or checks its contents.
        /// </summary>
        string fallowedrefmaskids;
        [ Size(255)]
        public string allowedrefmaskids
        {
            get { return fallowedrefmaskids; }
            set { SetPropertyValue<string>(nameof(allowedrefmaskids), ref fallowedrefmaskids, value); }
        }
        string flinedatasource;
        [ Size(80)]
        public string linedatasource
        {
            get { return flinedatasource; }
            set { SetPropertyValue<string>(nameof(linedatasource), ref flinedatasource, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads and saves it.
        /// </summary>
        public masklines(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

        


    }

    // Declares a persistent class.
    public class notification : XPLiteObject
    {
        /// <summary>
        /// Limited to 40 characters and not part of the key, so several rows may share one
        /// userguid.
        /// </summary>
        string fuserguid;
        [ Size(40)]
        public string userguid
        {
            get { return fuserguid; }
            set { SetPropertyValue<string>(nameof(userguid), ref fuserguid, value); }
        }
        /// <summary>
        /// Primary key limited to 40 characters. The caller supplies it, since this class has no
        /// OnSaving hook.
        /// </summary>
        string fwatchguid;
        [Key]
        [ Size(40)]
        public string watchguid
        {
            get { return fwatchguid; }
            set { SetPropertyValue<string>(nameof(watchguid), ref fwatchguid, value); }
        }
        /// <summary>
        /// Limited to 14 characters, the same width as the digit timestamp that elodmdocs.OnSaving
        /// produces. Nothing in this class fills it.
        /// </summary>
        string fcreatedateiso;
        [ Size(14)]
        public string createdateiso
        {
            get { return fcreatedateiso; }
            set { SetPropertyValue<string>(nameof(createdateiso), ref fcreatedateiso, value); }
        }
        int fprio;
        public int prio
        {
            get { return fprio; }
            set { SetPropertyValue<int>(nameof(prio), ref fprio, value); }
        }
        int fwhat;
        public int what
        {
            get { return fwhat; }
            set { SetPropertyValue<int>(nameof(what), ref fwhat, value); }
        }

        /// <summary>
        /// Binds the object to the Session that loads and saves it.
        /// </summary>
        public notification(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

       

       


    }

}
