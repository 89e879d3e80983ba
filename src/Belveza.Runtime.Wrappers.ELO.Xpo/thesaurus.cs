/*
 * Maps a thesaurus row as an XPO object keyed by the pair groupid and prio, with two 250-character
 * strings, data and compare, and a list id. Both key parts are plain ints that callers set before
 * saving.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class thesaurus(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private string fdata;
        [Size(250)]
        public string data
        {
            get { return fdata; }
            set { SetPropertyValue(nameof(data), ref fdata, value); }
        }
        private string fcompare;
        [Size(250)]
        public string compare
        {
            get { return fcompare; }
            set { SetPropertyValue(nameof(compare), ref fcompare, value); }
        }
        private int flistid;
        public int listid
        {
            get { return flistid; }
            set { SetPropertyValue(nameof(listid), ref flistid, value); }
        }
        /// <summary>
        /// Rows within one groupid are told apart only by prio, so two entries with equal prio in
        /// the same group collide on the key.
        /// </summary>
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        public struct CompoundKey1Struct
        {
            [Persistent("groupid")] public int groupid { get; set; }
            [Persistent("prio")] public int prio { get; set; }
        }
    }
}
