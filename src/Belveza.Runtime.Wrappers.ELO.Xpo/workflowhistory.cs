/*
 * Maps rows of the workflowhistory table to XPO persistent objects keyed by the string wfhistguid,
 * using the same XPLiteObject base and SetPropertyValue setters as the other mapped tables. Its
 * wfguid column has the same declared length as the key of workflowhead. Its wf_nodeid is an int
 * like the node part of the workflowcompletiondoc key. No association attribute links these
 * classes, so any join on those values is done by callers. No column here declares a database
 * default or an index beyond the key.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo {
    /// <summary>
    /// Mapping for the table [workflowhistory]
    /// </summary>
    public class workflowhistory: XPLiteObject {

        private string fwfhistguid;
        /// <summary>
        /// This key has no generator, so each history row needs its own value assigned before
        /// saving. Two objects given the same value refer to the same row.
        /// </summary>
        [Key]
        [Size(40)]
        public string wfhistguid {
            get { return fwfhistguid; }
            set { SetPropertyValue<string>(nameof(wfhistguid), ref fwfhistguid, value); }
        }
        
        private string fwfguid;
        /// <summary>
        /// This column is neither a key nor indexed, so many history rows can carry the same
        /// wfguid, and lookups by it get no index from this mapping.
        /// </summary>
        [Size(40)]
        public string wfguid {
            get { return fwfguid; }
            set { SetPropertyValue<string>(nameof(wfguid), ref fwfguid, value); }
        }
        
        private int fwf_nodeid;
        public int wf_nodeid {
            get { return fwf_nodeid; }
            set { SetPropertyValue<int>(nameof(wf_nodeid), ref fwf_nodeid, value); }
        }
        
        private int fwf_activate;
        /// <summary>
        /// wf_activate and wf_terminate are plain ints with no schema default here, unlike the -1
        /// defaults on the same names in workflowcompletiondoc. The class converts neither of them.
        /// </summary>
        public int wf_activate {
            get { return fwf_activate; }
            set { SetPropertyValue<int>(nameof(wf_activate), ref fwf_activate, value); }
        }
        
        private int fwf_terminate;
        public int wf_terminate {
            get { return fwf_terminate; }
            set { SetPropertyValue<int>(nameof(wf_terminate), ref fwf_terminate, value); }
        }
        
        private int fwf_user;
        public int wf_user {
            get { return fwf_user; }
            set { SetPropertyValue<int>(nameof(wf_user), ref fwf_user, value); }
        }
        
        private string fwf_username;
        /// <summary>
        /// wf_username is the only string column here besides the two 40-character identifiers.
        /// </summary>
        [Size(64)]
        public string wf_username {
            get { return fwf_username; }
            set { SetPropertyValue<string>(nameof(wf_username), ref fwf_username, value); }
        }
        
        /// <summary>
        /// These are twenty int columns, wf_succ_0 to wf_succ_19, with the same names as in
        /// workflowcompletiondoc. Each is its own property with no shared collection, and a new
        /// object holds 0 in all of them.
        /// </summary>
        private int fwf_succ_0;
        public int wf_succ_0 {
            get { return fwf_succ_0; }
            set { SetPropertyValue<int>(nameof(wf_succ_0), ref fwf_succ_0, value); }
        }
        
        private int fwf_succ_1;
        public int wf_succ_1 {
            get { return fwf_succ_1; }
            set { SetPropertyValue<int>(nameof(wf_succ_1), ref fwf_succ_1, value); }
        }
        
        private int fwf_succ_2;
        public int wf_succ_2 {
            get { return fwf_succ_2; }
            set { SetPropertyValue<int>(nameof(wf_succ_2), ref fwf_succ_2, value); }
        }
        
        private int fwf_succ_3;
        public int wf_succ_3 {
            get { return fwf_succ_3; }
            set { SetPropertyValue<int>(nameof(wf_succ_3), ref fwf_succ_3, value); }
        }
        
        private int fwf_succ_4;
        public int wf_succ_4 {
            get { return fwf_succ_4; }
            set { SetPropertyValue<int>(nameof(wf_succ_4), ref fwf_succ_4, value); }
        }
        
        private int fwf_succ_5;
        public int wf_succ_5 {
            get { return fwf_succ_5; }
            set { SetPropertyValue<int>(nameof(wf_succ_5), ref fwf_succ_5, value); }
        }
        
        private int fwf_succ_6;
        public int wf_succ_6 {
            get { return fwf_succ_6; }
            set { SetPropertyValue<int>(nameof(wf_succ_6), ref fwf_succ_6, value); }
        }
        
        private int fwf_succ_7;
        public int wf_succ_7 {
            get { return fwf_succ_7; }
            set { SetPropertyValue<int>(nameof(wf_succ_7), ref fwf_succ_7, value); }
        }
        
        private int fwf_succ_8;
        public int wf_succ_8 {
            get { return fwf_succ_8; }
            set { SetPropertyValue<int>(nameof(wf_succ_8), ref fwf_succ_8, value); }
        }
        
        private int fwf_succ_9;
        public int wf_succ_9 {
            get { return fwf_succ_9; }
            set { SetPropertyValue<int>(nameof(wf_succ_9), ref fwf_succ_9, value); }
        }
        
        private int fwf_succ_10;
        public int wf_succ_10 {
            get { return fwf_succ_10; }
            set { SetPropertyValue<int>(nameof(wf_succ_10), ref fwf_succ_10, value); }
        }
        
        private int fwf_succ_11;
        public int wf_succ_11 {
            get { return fwf_succ_11; }
            set { SetPropertyValue<int>(nameof(wf_succ_11), ref fwf_succ_11, value); }
        }
        
        private int fwf_succ_12;
        public int wf_succ_12 {
            get { return fwf_succ_12; }
            set { SetPropertyValue<int>(nameof(wf_succ_12), ref fwf_succ_12, value); }
        }
        
        private int fwf_succ_13;
        public int wf_succ_13 {
            get { return fwf_succ_13; }
            set { SetPropertyValue<int>(nameof(wf_succ_13), ref fwf_succ_13, value); }
        }
        
        private int fwf_succ_14;
        public int wf_succ_14 {
            get { return fwf_succ_14; }
            set { SetPropertyValue<int>(nameof(wf_succ_14), ref fwf_succ_14, value); }
        }
        
        private int fwf_succ_15;
        public int wf_succ_15 {
            get { return fwf_succ_15; }
            set { SetPropertyValue<int>(nameof(wf_succ_15), ref fwf_succ_15, value); }
        }
        
        private int fwf_succ_16;
        public int wf_succ_16 {
            get { return fwf_succ_16; }
            set { SetPropertyValue<int>(nameof(wf_succ_16), ref fwf_succ_16, value); }
        }
        
        private int fwf_succ_17;
        public int wf_succ_17 {
            get { return fwf_succ_17; }
            set { SetPropertyValue<int>(nameof(wf_succ_17), ref fwf_succ_17, value); }
        }
        
        private int fwf_succ_18;
        public int wf_succ_18 {
            get { return fwf_succ_18; }
            set { SetPropertyValue<int>(nameof(wf_succ_18), ref fwf_succ_18, value); }
        }
        
        private int fwf_succ_19;
        public int wf_succ_19 {
            get { return fwf_succ_19; }
            set { SetPropertyValue<int>(nameof(wf_succ_19), ref fwf_succ_19, value); }
        }
        
        /// <summary>
        /// XPO needs this Session constructor to create or load the object within that session.
        /// </summary>
        public workflowhistory(Session session) : base(session) { }
        
        /// <summary>
        /// This runs only for objects created in code, never for loaded ones. It sets nothing, so
        /// new history rows start with 0 and null in every field.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
