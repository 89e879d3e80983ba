/*
 * Maps a colour entry: number key, name, id, two timestamp strings, a guid and a status. Each
 * setter goes through SetPropertyValue so the session tracks changes. Nothing in the class fills
 * colorno or colorguid, so callers must set the key before committing, and must use a new guid for
 * the unique index to accept the row.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class elocolor : XPLiteObject
    {
        int fcolorno;
        /// <summary>
        /// The key is whatever the caller sets. Two new objects both left at 0 collide when
        /// committed.
        /// </summary>
        [Key]
        public int colorno
        {
            get
            {
                return fcolorno;
            }
            set
            {
                SetPropertyValue<int>(nameof(colorno), ref fcolorno, value);
            }
        }
        string fcolorname;
        [SizeAttribute(255)]
        public string colorname
        {
            get
            {
                return fcolorname;
            }
            set
            {
                SetPropertyValue<string>(nameof(colorname), ref fcolorname, value);
            }
        }
        int fcolorid;
        public int colorid
        {
            get
            {
                return fcolorid;
            }
            set
            {
                SetPropertyValue<int>(nameof(colorid), ref fcolorid, value);
            }
        }
        string fcolortstamp;
        [SizeAttribute(20)]
        public string colortstamp
        {
            get
            {
                return fcolortstamp;
            }
            set
            {
                SetPropertyValue<string>(nameof(colortstamp), ref fcolortstamp, value);
            }
        }
        string fcolortstampsync;
        [SizeAttribute(20)]
        public string colortstampsync
        {
            get
            {
                return fcolortstampsync;
            }
            set
            {
                SetPropertyValue<string>(nameof(colortstampsync), ref fcolortstampsync, value);
            }
        }
        /// <summary>
        /// Unique index named ixcolorguid. Committing a guid that already exists in the table fails
        /// at the database.
        /// </summary>
        [IndexedAttribute(Name = "ixcolorguid", Unique = true)]
        [SizeAttribute(40)]
        public string colorguid
        {
            get
            {
                return fcolorguid;
            }
            set
            {
                SetPropertyValue<string>(nameof(colorguid), ref fcolorguid, value);
            }
        }
        string fcolorguid;
        /// <summary>
        /// The ((0)) default only matters for rows inserted without this column. Objects created
        /// through this class already hold 0.
        /// </summary>
        [ColumnDbDefaultValueAttribute("((0))")]
        public int colorstatus
        {
            get
            {
                return fcolorstatus;
            }
            set
            {
                SetPropertyValue<int>(nameof(colorstatus), ref fcolorstatus, value);
            }
        }
        int fcolorstatus;
        /// <summary>
        /// The session passed in tracks this object. AfterConstruction adds nothing beyond the base
        /// logic.
        /// </summary>
        public elocolor(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
