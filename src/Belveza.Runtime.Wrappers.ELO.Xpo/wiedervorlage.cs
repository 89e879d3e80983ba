/*
 * Maps a wiedervorlage row as an XPO object keyed by the int wvident, with parent, user, date,
 * priority, lock, status and text columns. The database does not generate the key. Instead
 * OnSaving, which XPO runs before writing, asks XpoHelper.GetNextSequenceValue for a value tied to
 * this object's type whenever wvident is zero or negative. It assigns through the property setter,
 * so the new key passes through SetPropertyValue like any other edit.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class wiedervorlage(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        protected override void OnSaving()
        {
            // The base hook runs before the key check.
            base.OnSaving();
            // Both 0 and negative values count as unset. For example, a new object with wvident 0
            // gets a fetched number, while one set to 17 keeps 17.
            if(!(wvident > 0))
            {
                // GetType() returns the runtime type, so a subclass passes its own type rather
                // than wiedervorlage.
                wvident = XpoHelper.GetNextSequenceValue(Session, GetType());
            }
        }

        private int fwvident;
        /// <summary>
        /// [Key] without auto-generation leaves the value to the caller or to OnSaving.
        /// </summary>
        [Key]
        public int wvident
        {
            get { return fwvident; }
            set { SetPropertyValue(nameof(wvident), ref fwvident, value); }
        }
        private int fparentid;
        public int parentid
        {
            get { return fparentid; }
            set { SetPropertyValue(nameof(parentid), ref fparentid, value); }
        }
        private int fuserowner;
        public int userowner
        {
            get { return fuserowner; }
            set { SetPropertyValue(nameof(userowner), ref fuserowner, value); }
        }
        private int fuserfrom;
        public int userfrom
        {
            get { return fuserfrom; }
            set { SetPropertyValue(nameof(userfrom), ref fuserfrom, value); }
        }
        private int fwvdate;
        public int wvdate
        {
            get { return fwvdate; }
            set { SetPropertyValue(nameof(wvdate), ref fwvdate, value); }
        }
        private int fcreatedate;
        public int createdate
        {
            get { return fcreatedate; }
            set { SetPropertyValue(nameof(createdate), ref fcreatedate, value); }
        }
        private int fprio;
        public int prio
        {
            get { return fprio; }
            set { SetPropertyValue(nameof(prio), ref fprio, value); }
        }
        private int fparenttype;
        public int parenttype
        {
            get { return fparenttype; }
            set { SetPropertyValue(nameof(parenttype), ref fparenttype, value); }
        }
        private string fshort_;
        /// <summary>
        /// short is a C# keyword, so the property is named short_, while Persistent keeps the
        /// column name "short".
        /// </summary>
        [Size(128), Persistent("short")]
        public string short_
        {
            get { return fshort_; }
            set { SetPropertyValue(nameof(short_), ref fshort_, value); }
        }
        private int? fduedate;
        /// <summary>
        /// Unlike wvdate and createdate, duedate and action are int?, so they map to nullable
        /// columns and null stays distinct from 0.
        /// </summary>
        public int? duedate
        {
            get { return fduedate; }
            set { SetPropertyValue(nameof(duedate), ref fduedate, value); }
        }
        private int? faction;
        public int? action
        {
            get { return faction; }
            set { SetPropertyValue(nameof(action), ref faction, value); }
        }
        private int fwvlock;
        public int wvlock
        {
            get { return fwvlock; }
            set { SetPropertyValue(nameof(wvlock), ref fwvlock, value); }
        }
        private string fwvdesc;
        /// <summary>
        /// Size(-1) gives wvdesc, like completiontext, a text column with no length limit.
        /// </summary>
        [Size(-1)]
        public string wvdesc
        {
            get { return fwvdesc; }
            set { SetPropertyValue(nameof(wvdesc), ref fwvdesc, value); }
        }
        private int fwvstatus;
        public int wvstatus
        {
            get { return fwvstatus; }
            set { SetPropertyValue(nameof(wvstatus), ref fwvstatus, value); }
        }
        private string fcompletiontext;
        [Size(-1)]
        public string completiontext
        {
            get { return fcompletiontext; }
            set { SetPropertyValue(nameof(completiontext), ref fcompletiontext, value); }
        }
    }
}
