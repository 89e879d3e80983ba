/*
 * Maps rows of the workflowhead table to XPO persistent objects keyed by the string column wfguid.
 * Every setter goes through SetPropertyValue, so a change notification is raised only when a value
 * differs. As an XPLiteObject it needs no extra XPO service columns. The schema it declares holds
 * one unique index over wftype and wfflowid together, plus a plain index on wfparent.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    /// <summary>
    /// Mapping for the table [workflowhead]
    /// </summary>
    public class workflowhead: XPLiteObject {

        private int fwftype;
        [ColumnDbDefaultValue("((0))")]
        [Indexed("wfflowid", Name="ixwfheadid", Unique=true)]
        public int wftype {
            get { return fwftype; }
            set { SetPropertyValue<int>(nameof(wftype), ref fwftype, value); }
        }
        
        private int fwfflowid;
        public int wfflowid {
            get { return fwfflowid; }
            set { SetPropertyValue<int>(nameof(wfflowid), ref fwfflowid, value); }
        }
        
        private string fwftstamp;
        [Size(20)]
        public string wftstamp {
            get { return fwftstamp; }
            set { SetPropertyValue<string>(nameof(wftstamp), ref fwftstamp, value); }
        }
        
        private string fwftstampsync;
        [Size(20)]
        public string wftstampsync {
            get { return fwftstampsync; }
            set { SetPropertyValue<string>(nameof(wftstampsync), ref fwftstampsync, value); }
        }
        
        private string fwfguid;
        /// <summary>
        /// This key has no generator, so callers assign the 40-character string before saving.
        /// </summary>
        [Key]
        [Size(40)]
        public string wfguid {
            get { return fwfguid; }
            set { SetPropertyValue<string>(nameof(wfguid), ref fwfguid, value); }
        }
        
        private int fwfstatus;
        [ColumnDbDefaultValue("((0))")]
        public int wfstatus {
            get { return fwfstatus; }
            set { SetPropertyValue<int>(nameof(wfstatus), ref fwfstatus, value); }
        }
        
        private string factserverid;
        [Size(40)]
        public string actserverid {
            get { return factserverid; }
            set { SetPropertyValue<string>(nameof(actserverid), ref factserverid, value); }
        }
        
        private int fwfparent;
        /// <summary>
        /// This index is non-unique, so many rows may share one wfparent value.
        /// </summary>
        [Indexed(Name="ixwfheadparent")]
        public int wfparent {
            get { return fwfparent; }
            set { SetPropertyValue<int>(nameof(wfparent), ref fwfparent, value); }
        }
        
        private int fcallnodeid;
        public int callnodeid {
            get { return fcallnodeid; }
            set { SetPropertyValue<int>(nameof(callnodeid), ref fcallnodeid, value); }
        }
        
        public workflowhead(Session session) : base(session) { }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
