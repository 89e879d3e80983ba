/*
 * Maps an encryption settings row: number key, name, version, password text, user and system
 * strings with their iv strings, and a system user id. The strings are stored as given; this class
 * does not encrypt or decrypt anything. On save it numbers itself when the key is not positive, so
 * new objects can be committed without choosing cryptno.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class elodmcrypt : XPLiteObject
    {
        int fcryptno;
        /// <summary>
        /// The key. OnSaving replaces a value of 0 or below.
        /// </summary>
        [Key]
        public int cryptno
        {
            get
            {
                return fcryptno;
            }
            set
            {
                SetPropertyValue<int>(nameof(cryptno), ref fcryptno, value);
            }
        }
        string fcryptname;
        [SizeAttribute(64)]
        public string cryptname
        {
            get
            {
                return fcryptname;
            }
            set
            {
                SetPropertyValue<string>(nameof(cryptname), ref fcryptname, value);
            }
        }
        string fcryptpwd;
        /// <summary>
        /// Lengths differ: 256 for the password and iv columns, 512 for the user and system
        /// columns. XPO uses these sizes only when it creates the schema.
        /// </summary>
        [SizeAttribute(256)]
        public string cryptpwd
        {
            get
            {
                return fcryptpwd;
            }
            set
            {
                SetPropertyValue<string>(nameof(cryptpwd), ref fcryptpwd, value);
            }
        }
        string fcryptversion;
        [SizeAttribute(64)]
        public string cryptversion
        {
            get
            {
                return fcryptversion;
            }
            set
            {
                SetPropertyValue<string>(nameof(cryptversion), ref fcryptversion, value);
            }
        }
        string fcryptuser;
        [SizeAttribute(512)]
        public string cryptuser
        {
            get
            {
                return fcryptuser;
            }
            set
            {
                SetPropertyValue<string>(nameof(cryptuser), ref fcryptuser, value);
            }
        }
        string fcryptsystem;
        [SizeAttribute(512)]
        public string cryptsystem
        {
            get
            {
                return fcryptsystem;
            }
            set
            {
                SetPropertyValue<string>(nameof(cryptsystem), ref fcryptsystem, value);
            }
        }
        string fivuser;
        [SizeAttribute(256)]
        public string ivuser
        {
            get
            {
                return fivuser;
            }
            set
            {
                SetPropertyValue<string>(nameof(ivuser), ref fivuser, value);
            }
        }
        string fivsystem;
        [SizeAttribute(256)]
        public string ivsystem
        {
            get
            {
                return fivsystem;
            }
            set
            {
                SetPropertyValue<string>(nameof(ivsystem), ref fivsystem, value);
            }
        }
        int fsystemuserid;
        public int systemuserid
        {
            get
            {
                return fsystemuserid;
            }
            set
            {
                SetPropertyValue<int>(nameof(systemuserid), ref fsystemuserid, value);
            }
        }
        /// <summary>
        /// The session passed in tracks this object. AfterConstruction adds nothing beyond the base
        /// logic.
        /// </summary>
        public elodmcrypt(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        /// <summary>
        /// The base logic runs first. Then, for example, a new object with cryptno 0 gets the next
        /// sequence value for elodmcrypt, while cryptno 5 keeps 5. This runs on every save, so a
        /// positive key is never changed here.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            if (cryptno <= 0) cryptno = XpoHelper.GetNextSequenceValue(Session, GetType());
        }

    }
}
