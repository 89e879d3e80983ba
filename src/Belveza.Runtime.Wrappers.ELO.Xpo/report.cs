/*
 * Maps a report row as an XPO object keyed by the pair acttime and reportid, with action, user,
 * document, session and free extra columns. Before each save, OnSaving completes any key part that
 * is still zero or negative. It takes reportid from XpoHelper.GetNextSequenceValue, given the
 * table, column and sequence names. It takes acttime from the current UTC time in Unix seconds.
 * Callers can therefore leave the key empty and let the save fill it.
 */
using System;
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class report(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        protected override void OnSaving()
        {
            // The base hook runs first, and only then are the key parts filled.
            base.OnSaving();
            // CompoundKey1 is a struct, so the key is copied into a local, changed there and
            // written back as one value at the end.
            var lKey = CompoundKey1;
            // The test is "not greater than zero", so both 0 and negative ids count as unset. For
            // example, reportid = -1 is replaced, while reportid = 42 is kept.
            if (!(lKey.reportid > 0))
            {
                lKey.reportid = XpoHelper.GetNextSequenceValue(Session, "report", "reportid", "report_reportid", 0, true);
            }
            // The time is whole seconds since 1970 UTC, narrowed to int. A caller-set positive
            // acttime is left untouched.
            if (!(lKey.acttime > 0)) lKey.acttime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            CompoundKey1 = lKey;
        }

        private int factionno;
        public int actionno
        {
            get { return factionno; }
            set { SetPropertyValue(nameof(actionno), ref factionno, value); }
        }
        private int fuserid;
        public int userid
        {
            get { return fuserid; }
            set { SetPropertyValue(nameof(userid), ref fuserid, value); }
        }
        private int fdocid;
        public int docid
        {
            get { return fdocid; }
            set { SetPropertyValue(nameof(docid), ref fdocid, value); }
        }
        private int fextra1;
        public int extra1
        {
            get { return fextra1; }
            set { SetPropertyValue(nameof(extra1), ref fextra1, value); }
        }
        private int fextra2;
        public int extra2
        {
            get { return fextra2; }
            set { SetPropertyValue(nameof(extra2), ref fextra2, value); }
        }
        private int fsessionno;
        public int sessionno
        {
            get { return fsessionno; }
            set { SetPropertyValue(nameof(sessionno), ref fsessionno, value); }
        }
        private string faddtext;
        [Size(250)]
        public string addtext
        {
            get { return faddtext; }
            set { SetPropertyValue(nameof(addtext), ref faddtext, value); }
        }
        private string fextra3;
        /// <summary>
        /// Unlike the 250-character addtext, extra3 maps to a text column with no length limit.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string extra3
        {
            get { return fextra3; }
            set { SetPropertyValue(nameof(extra3), ref fextra3, value); }
        }
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        public struct CompoundKey1Struct
        {
            [Persistent("acttime")] public int acttime { get; set; }
            [Persistent("reportid")] public long reportid { get; set; }
        }
    }
}
