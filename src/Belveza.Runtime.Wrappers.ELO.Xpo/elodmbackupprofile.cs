/*
 * Maps a backup profile: key, unique name, path id, slot, a short string, a selection text of up
 * to 999 characters, a row limit and a retention value. Writes go through SetPropertyValue. The
 * class adds no save logic, so the caller must set profileid, and the name must not already exist
 * in the table.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class elodmbackupprofile : XPLiteObject
    {
        int fprofileid;
        [Key]
        public int profileid
        {
            get
            {
                return fprofileid;
            }
            set
            {
                SetPropertyValue<int>(nameof(profileid), ref fprofileid, value);
            }
        }
        string fprofilename;
        /// <summary>
        /// The unique index ixelodmbpname makes profilename a second key. Saving another profile
        /// with the same name fails at the database.
        /// </summary>
        [IndexedAttribute(Name = "ixelodmbpname", Unique = true)]
        [SizeAttribute(128)]
        public string profilename
        {
            get
            {
                return fprofilename;
            }
            set
            {
                SetPropertyValue<string>(nameof(profilename), ref fprofilename, value);
            }
        }
        int fpathid;
        public int pathid
        {
            get
            {
                return fpathid;
            }
            set
            {
                SetPropertyValue<int>(nameof(pathid), ref fpathid, value);
            }
        }
        int fbackupslot;
        /// <summary>
        /// Only backupslot has a database default, and it only affects rows inserted without this
        /// column.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int backupslot
        {
            get
            {
                return fbackupslot;
            }
            set
            {
                SetPropertyValue<int>(nameof(backupslot), ref fbackupslot, value);
            }
        }
        string fbuildesw;
        [SizeAttribute(5)]
        public string buildesw
        {
            get
            {
                return fbuildesw;
            }
            set
            {
                SetPropertyValue<string>(nameof(buildesw), ref fbuildesw, value);
            }
        }
        string fdocselstmt;
        /// <summary>
        /// docselstmt is stored as plain text; this class never runs or parses it.
        /// </summary>
        [SizeAttribute(999)]
        public string docselstmt
        {
            get
            {
                return fdocselstmt;
            }
            set
            {
                SetPropertyValue<string>(nameof(docselstmt), ref fdocselstmt, value);
            }
        }
        int frowlimit;
        /// <summary>
        /// rowlimit and retention are plain ints with no range check here, so 0 and negative values
        /// are stored as given.
        /// </summary>
        public int rowlimit
        {
            get
            {
                return frowlimit;
            }
            set
            {
                SetPropertyValue<int>(nameof(rowlimit), ref frowlimit, value);
            }
        }
        int fretention;
        public int retention
        {
            get
            {
                return fretention;
            }
            set
            {
                SetPropertyValue<int>(nameof(retention), ref fretention, value);
            }
        }

        /// <summary>
        /// The session passed in tracks this object. AfterConstruction adds nothing beyond the base
        /// logic.
        /// </summary>
        public elodmbackupprofile(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
