/*
 * Maps a relation row as an XPO persistent object whose identity is the pair of objekte references
 * in CompoundKey1. Alongside the key it holds ordering, status, timestamp, guid, deletion-date,
 * main-flag and archive-path columns. Every setter goes through SetPropertyValue, so XPO records
 * each change for the next save. Nothing here generates the key, so callers must fill both
 * references before saving.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class relation(Session session) : XPLiteObject(session)
    {
        /// <summary>
        /// This override adds nothing to the base. It is the hook for defaults on newly created
        /// objects, since XPO does not call it for rows loaded from the database.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private int fordinal;
        public int ordinal
        {
            get { return fordinal; }
            set { SetPropertyValue(nameof(ordinal), ref fordinal, value); }
        }
        private int frelstatus;
        public int relstatus
        {
            get { return frelstatus; }
            set { SetPropertyValue(nameof(relstatus), ref frelstatus, value); }
        }
        private string freltstamp;
        /// <summary>
        /// The index ixreltstamp speeds up lookups and sorting by this 20-character timestamp
        /// string.
        /// </summary>
        [Indexed(Name = "ixreltstamp"), Size(20)]
        public string reltstamp
        {
            get { return freltstamp; }
            set { SetPropertyValue(nameof(reltstamp), ref freltstamp, value); }
        }
        private string freltstampsync;
        [Size(20)]
        public string reltstampsync
        {
            get { return freltstampsync; }
            set { SetPropertyValue(nameof(reltstampsync), ref freltstampsync, value); }
        }
        private string frelguid;
        /// <summary>
        /// The unique index means the database rejects a second relation row carrying the same
        /// relguid.
        /// </summary>
        [Indexed(Name = "ixrelguid", Unique = true), Size(40)]
        public string relguid
        {
            get { return frelguid; }
            set { SetPropertyValue(nameof(relguid), ref frelguid, value); }
        }
        private int freldeletedate;
        /// <summary>
        /// The column default of 0 applies only when a row is inserted without this column. A new
        /// object created through XPO still writes its own field value, which is 0 unless set.
        /// </summary>
        [ColumnDbDefaultValue("((0))")]
        public int reldeletedate
        {
            get { return freldeletedate; }
            set { SetPropertyValue(nameof(reldeletedate), ref freldeletedate, value); }
        }
        private int frelmain;
        public int relmain
        {
            get { return frelmain; }
            set { SetPropertyValue(nameof(relmain), ref frelmain, value); }
        }
        private int farcpathid;
        public int arcpathid
        {
            get { return farcpathid; }
            set { SetPropertyValue(nameof(arcpathid), ref farcpathid, value); }
        }
        /// <summary>
        /// Rows are identified by this two-part struct, not by a single generated id. Changing
        /// either member changes which row the object stands for.
        /// </summary>
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        public struct CompoundKey1Struct
        {
            /// <summary>
            /// parentid carries no Association attribute, so it is a plain reference with no paired
            /// collection.
            /// </summary>
            [Persistent("parentid")] public objekte parentid { get; set; }
            /// <summary>
            /// The association name pairs this reference with any collection declared under the
            /// same name. NoForeignKey stops XPO from creating a foreign-key constraint for it.
            /// </summary>
            [Persistent("objectid"), Association("relationReferencesobjekte"), NoForeignKey] public objekte objectid { get; set; }
        }
    }
}
