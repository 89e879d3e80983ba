/*
 * Maps an swlgrp row as an XPO object keyed by the string swlgroupid. It holds user, timestamp,
 * unique guid, status and lock columns. Its keywords collection lists the swl entries whose
 * groupid references this group. Because both ends use the same association name, assigning an
 * swl's groupid and adding that swl to keywords describe the same link.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class swlgrp(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private string fswlgroupid;
        /// <summary>
        /// The key is a caller-supplied string of up to 40 characters, with no generation.
        /// </summary>
        [Key, Size(40)]
        public string swlgroupid
        {
            get { return fswlgroupid; }
            set { SetPropertyValue(nameof(swlgroupid), ref fswlgroupid, value); }
        }
        private int fswluser;
        public int swluser
        {
            get { return fswluser; }
            set { SetPropertyValue(nameof(swluser), ref fswluser, value); }
        }
        private string fswltstamp;
        [Size(20)]
        public string swltstamp
        {
            get { return fswltstamp; }
            set { SetPropertyValue(nameof(swltstamp), ref fswltstamp, value); }
        }
        private string fswltstampsync;
        [Size(20)]
        public string swltstampsync
        {
            get { return fswltstampsync; }
            set { SetPropertyValue(nameof(swltstampsync), ref fswltstampsync, value); }
        }
        private string fswlguid;
        /// <summary>
        /// The unique index rejects a second group carrying the same swlguid.
        /// </summary>
        [Indexed(Name = "ixswlgrpguid", Unique = true), Size(40)]
        public string swlguid
        {
            get { return fswlguid; }
            set { SetPropertyValue(nameof(swlguid), ref fswlguid, value); }
        }
        private int fswlstatus;
        /// <summary>
        /// The column default of 0 applies only to inserts that omit the column.
        /// </summary>
        [ColumnDbDefaultValue("((0))")]
        public int swlstatus
        {
            get { return fswlstatus; }
            set { SetPropertyValue(nameof(swlstatus), ref fswlstatus, value); }
        }
        private int fswllock;
        /// <summary>
        /// The database default here is -1, not 0. A new XPO object, however, writes its field
        /// value, which is 0 unless a caller sets it.
        /// </summary>
        [ColumnDbDefaultValue("((-1))")]
        public int swllock
        {
            get { return fswllock; }
            set { SetPropertyValue(nameof(swllock), ref fswllock, value); }
        }
        [Association("swlReferencesswlgrp")]
        public XPCollection<swl> keywords { get { return GetCollection<swl>(nameof(keywords)); } }
    }
}
