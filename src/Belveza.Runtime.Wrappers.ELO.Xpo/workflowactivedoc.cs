/*
 * Maps one database row per object through DevExpress XPO. Each persistent member pairs a private
 * backing field with a public property whose setter goes through SetPropertyValue, so the owning
 * Session sees the change and writes it on the next commit. The row is identified by a two-integer
 * compound key held in a nested struct, not by a generated key. Column lengths, database-side
 * default values and one named index are declared by attributes and take effect only when XPO
 * creates or updates the schema.
 */
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// Deriving from XPLiteObject rather than XPObject means XPO adds no OptimisticLockField or
    /// GCRecord column. Concurrent updates are therefore not version-checked, and Delete removes
    /// the row instead of marking it. With no Persistent attribute on the class, the table name is
    /// taken from the class name.
    /// </summary>
    public class workflowactivedoc : XPLiteObject
    {
        /// <summary>
        /// XPO calls this constructor both when code creates a new object and when it materializes
        /// a row the session has loaded. It should therefore only pass the session on; initial
        /// values for new objects belong in AfterConstruction.
        /// </summary>
        public workflowactivedoc(Session session) : base(session) { }

        /// <summary>
        /// Runs for newly created objects, not for ones loaded from the database. Nothing is
        /// assigned after the base call, so every int member of a new object starts at 0 and every
        /// string at null, whatever ColumnDbDefaultValue declares. A default meant for objects
        /// created in code would have to be set here, after base.AfterConstruction().
        /// </summary>
        public override void AfterConstruction() { base.AfterConstruction(); }

        /// <summary>
        /// Value type holding the two key columns, with the Persistent attributes giving the column
        /// names of its members. Because it is a struct, copying CompoundKey1 into a local and
        /// changing the local leaves the object's key untouched.
        /// </summary>
        public struct CompoundKey1Struct
        {
            [Persistent("wf_flowid")]
            public int wf_flowid { get; set; }

            [Persistent("wf_nodeid")]
            public int wf_nodeid { get; set; }
        }

        /// <summary>
        /// Key is declared without AutoGenerate, so XPO supplies no value. Both parts must be set
        /// before the first commit, and the pair has to differ from every existing row or the
        /// insert fails on the primary key. It is a plain field rather than a property using
        /// SetPropertyValue, so assigning it raises no change notification.
        /// </summary>
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        string fwf_flow_name;
        /// <summary>
        /// Size sets the column length XPO uses when it creates the column. It does not trim values
        /// assigned in code, so what happens to a longer string on save is left to the database.
        /// </summary>
        [Size(256)]
        public string wf_flow_name
        {
            get { return fwf_flow_name; }
            // SetPropertyValue compares the old and new value and stores the new one through the
            // ref field. Only when they differ does it raise the change that marks the object
            // modified. The string must match the property name exactly; renaming the property
            // without the string makes notifications report a name that matches no member.
            set { SetPropertyValue<string>("wf_flow_name", ref fwf_flow_name, value); }
        }

        string fwf_name;
        [Size(256)]
        public string wf_name
        {
            get { return fwf_name; }
            set { SetPropertyValue<string>("wf_name", ref fwf_name, value); }
        }

        int fwf_node_type;
        public int wf_node_type
        {
            get { return fwf_node_type; }
            set { SetPropertyValue<int>("wf_node_type", ref fwf_node_type, value); }
        }

        int fwf_succ_type;
        public int wf_succ_type
        {
            get { return fwf_succ_type; }
            set { SetPropertyValue<int>("wf_succ_type", ref fwf_succ_type, value); }
        }

        int fwf_department;
        public int wf_department
        {
            get { return fwf_department; }
            set { SetPropertyValue<int>("wf_department", ref fwf_department, value); }
        }

        int fwf_alert_to;
        public int wf_alert_to
        {
            get { return fwf_alert_to; }
            set { SetPropertyValue<int>("wf_alert_to", ref fwf_alert_to, value); }
        }

        int fwf_alert_from_begin;
        /// <summary>
        /// ColumnDbDefaultValue only adds a DEFAULT clause when XPO creates the column. XPO writes
        /// every mapped member on insert, so the -1 applies only to rows inserted by other means.
        /// An object created here is saved with 0 unless this property is assigned first.
        /// </summary>
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_from_begin
        {
            get { return fwf_alert_from_begin; }
            set { SetPropertyValue<int>("wf_alert_from_begin", ref fwf_alert_from_begin, value); }
        }

        int fwf_alert_wait;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_wait
        {
            get { return fwf_alert_wait; }
            set { SetPropertyValue<int>("wf_alert_wait", ref fwf_alert_wait, value); }
        }

        string fwf_yesnocondition;
        [Size(128)]
        public string wf_yesnocondition
        {
            get { return fwf_yesnocondition; }
            set { SetPropertyValue<string>("wf_yesnocondition", ref fwf_yesnocondition, value); }
        }

        string fwf_condition;
        [Size(128)]
        public string wf_condition
        {
            get { return fwf_condition; }
            set { SetPropertyValue<string>("wf_condition", ref fwf_condition, value); }
        }

        string fwf_comment;
        [Size(512)]
        public string wf_comment
        {
            get { return fwf_comment; }
            set { SetPropertyValue<string>("wf_comment", ref fwf_comment, value); }
        }

        /// <summary>
        /// First of twenty numbered int columns, wf_succ_0 through wf_succ_19, each with its own
        /// field and setter and no database default. Code that walks them must address each
        /// property by name, since there is no array or indexer over them.
        /// </summary>
        int fwf_succ_0;
        public int wf_succ_0
        {
            get { return fwf_succ_0; }
            set { SetPropertyValue<int>("wf_succ_0", ref fwf_succ_0, value); }
        }

        int fwf_succ_1;
        public int wf_succ_1
        {
            get { return fwf_succ_1; }
            set { SetPropertyValue<int>("wf_succ_1", ref fwf_succ_1, value); }
        }

        int fwf_succ_2;
        public int wf_succ_2
        {
            get { return fwf_succ_2; }
            set { SetPropertyValue<int>("wf_succ_2", ref fwf_succ_2, value); }
        }

        int fwf_succ_3;
        public int wf_succ_3
        {
            get { return fwf_succ_3; }
            set { SetPropertyValue<int>("wf_succ_3", ref fwf_succ_3, value); }
        }

        int fwf_succ_4;
        public int wf_succ_4
        {
            get { return fwf_succ_4; }
            set { SetPropertyValue<int>("wf_succ_4", ref fwf_succ_4, value); }
        }

        int fwf_succ_5;
        public int wf_succ_5
        {
            get { return fwf_succ_5; }
            set { SetPropertyValue<int>("wf_succ_5", ref fwf_succ_5, value); }
        }

        int fwf_succ_6;
        public int wf_succ_6
        {
            get { return fwf_succ_6; }
            set { SetPropertyValue<int>("wf_succ_6", ref fwf_succ_6, value); }
        }

        int fwf_succ_7;
        public int wf_succ_7
        {
            get { return fwf_succ_7; }
            set { SetPropertyValue<int>("wf_succ_7", ref fwf_succ_7, value); }
        }

        int fwf_succ_8;
        public int wf_succ_8
        {
            get { return fwf_succ_8; }
            set { SetPropertyValue<int>("wf_succ_8", ref fwf_succ_8, value); }
        }

        int fwf_succ_9;
        public int wf_succ_9
        {
            get { return fwf_succ_9; }
            set { SetPropertyValue<int>("wf_succ_9", ref fwf_succ_9, value); }
        }

        int fwf_succ_10;
        public int wf_succ_10
        {
            get { return fwf_succ_10; }
            set { SetPropertyValue<int>("wf_succ_10", ref fwf_succ_10, value); }
        }

        int fwf_succ_11;
        public int wf_succ_11
        {
            get { return fwf_succ_11; }
            set { SetPropertyValue<int>("wf_succ_11", ref fwf_succ_11, value); }
        }

        int fwf_succ_12;
        public int wf_succ_12
        {
            get { return fwf_succ_12; }
            set { SetPropertyValue<int>("wf_succ_12", ref fwf_succ_12, value); }
        }

        int fwf_succ_13;
        public int wf_succ_13
        {
            get { return fwf_succ_13; }
            set { SetPropertyValue<int>("wf_succ_13", ref fwf_succ_13, value); }
        }

        int fwf_succ_14;
        public int wf_succ_14
        {
            get { return fwf_succ_14; }
            set { SetPropertyValue<int>("wf_succ_14", ref fwf_succ_14, value); }
        }

        int fwf_succ_15;
        public int wf_succ_15
        {
            get { return fwf_succ_15; }
            set { SetPropertyValue<int>("wf_succ_15", ref fwf_succ_15, value); }
        }

        int fwf_succ_16;
        public int wf_succ_16
        {
            get { return fwf_succ_16; }
            set { SetPropertyValue<int>("wf_succ_16", ref fwf_succ_16, value); }
        }

        int fwf_succ_17;
        public int wf_succ_17
        {
            get { return fwf_succ_17; }
            set { SetPropertyValue<int>("wf_succ_17", ref fwf_succ_17, value); }
        }

        int fwf_succ_18;
        public int wf_succ_18
        {
            get { return fwf_succ_18; }
            set { SetPropertyValue<int>("wf_succ_18", ref fwf_succ_18, value); }
        }

        /// <summary>
        /// Last of the numbered series. Another slot would need its own field, property and column,
        /// since nothing here enumerates them.
        /// </summary>
        int fwf_succ_19;
        public int wf_succ_19
        {
            get { return fwf_succ_19; }
            set { SetPropertyValue<int>("wf_succ_19", ref fwf_succ_19, value); }
        }

        int fwf_locked;
        /// <summary>
        /// Here the database default of 0 equals the value a new object starts with, so rows
        /// inserted through XPO and by other means agree. The same holds for every member
        /// defaulting to 0, unlike those defaulting to -1 or 1.
        /// </summary>
        [ColumnDbDefaultValue("((0))")]
        public int wf_locked
        {
            get { return fwf_locked; }
            set { SetPropertyValue<int>("wf_locked", ref fwf_locked, value); }
        }

        int fpos_x;
        /// <summary>
        /// Like every member in this class, pos_x has no Persistent name, so its column name is the
        /// property name itself. Renaming the property changes the column XPO reads and writes.
        /// </summary>
        public int pos_x
        {
            get { return fpos_x; }
            set { SetPropertyValue<int>("pos_x", ref fpos_x, value); }
        }

        int fpos_y;
        public int pos_y
        {
            get { return fpos_y; }
            set { SetPropertyValue<int>("pos_y", ref fpos_y, value); }
        }

        int fwf_eloobjid;
        /// <summary>
        /// Indexed makes XPO create an index with this name over the column during schema update.
        /// Unique is not set, so several rows may share a value and a lookup by this column can
        /// return more than one object.
        /// </summary>
        [Indexed(Name = "wf_active_eloobjid_ix")]
        public int wf_eloobjid
        {
            get { return fwf_eloobjid; }
            set { SetPropertyValue<int>("wf_eloobjid", ref fwf_eloobjid, value); }
        }

        int fwf_locked_owner;
        public int wf_locked_owner
        {
            get { return fwf_locked_owner; }
            set { SetPropertyValue<int>("wf_locked_owner", ref fwf_locked_owner, value); }
        }

        int fwf_is_next;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_is_next
        {
            get { return fwf_is_next; }
            set { SetPropertyValue<int>("wf_is_next", ref fwf_is_next, value); }
        }

        int fwf_activate;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_activate
        {
            get { return fwf_activate; }
            set { SetPropertyValue<int>("wf_activate", ref fwf_activate, value); }
        }

        int fwf_terminate;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_terminate
        {
            get { return fwf_terminate; }
            set { SetPropertyValue<int>("wf_terminate", ref fwf_terminate, value); }
        }

        int fwf_in_use_date;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_in_use_date
        {
            get { return fwf_in_use_date; }
            set { SetPropertyValue<int>("wf_in_use_date", ref fwf_in_use_date, value); }
        }

        int fwf_completion_date;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_completion_date
        {
            get { return fwf_completion_date; }
            set { SetPropertyValue<int>("wf_completion_date", ref fwf_completion_date, value); }
        }

        string fwf_ev_on_activate;
        [Size(64)]
        public string wf_ev_on_activate
        {
            get { return fwf_ev_on_activate; }
            set { SetPropertyValue<string>("wf_ev_on_activate", ref fwf_ev_on_activate, value); }
        }

        string fwf_ev_on_terminate;
        [Size(64)]
        public string wf_ev_on_terminate
        {
            get { return fwf_ev_on_terminate; }
            set { SetPropertyValue<string>("wf_ev_on_terminate", ref fwf_ev_on_terminate, value); }
        }

        int fwf_nodeflags;
        [ColumnDbDefaultValue("((0))")]
        public int wf_nodeflags
        {
            get { return fwf_nodeflags; }
            set { SetPropertyValue<int>("wf_nodeflags", ref fwf_nodeflags, value); }
        }

        string fwf_userterminate;
        [Size(64)]
        public string wf_userterminate
        {
            get { return fwf_userterminate; }
            set { SetPropertyValue<string>("wf_userterminate", ref fwf_userterminate, value); }
        }

        int fwf_tag;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_tag
        {
            get { return fwf_tag; }
            set { SetPropertyValue<int>("wf_tag", ref fwf_tag, value); }
        }

        int fwf_designdepartment;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_designdepartment
        {
            get { return fwf_designdepartment; }
            set { SetPropertyValue<int>("wf_designdepartment", ref fwf_designdepartment, value); }
        }

        int fwf_dx;
        /// <summary>
        /// The only member whose database default is 1. A new object still starts at 0 here, so
        /// code creating objects that should match rows inserted elsewhere has to set it
        /// explicitly.
        /// </summary>
        [ColumnDbDefaultValue("((1))")]
        public int wf_dx
        {
            get { return fwf_dx; }
            set { SetPropertyValue<int>("wf_dx", ref fwf_dx, value); }
        }

        int fwf_department2;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_department2
        {
            get { return fwf_department2; }
            set { SetPropertyValue<int>("wf_department2", ref fwf_department2, value); }
        }

        int fwf_delaydays;
        [ColumnDbDefaultValue("((0))")]
        public int wf_delaydays
        {
            get { return fwf_delaydays; }
            set { SetPropertyValue<int>("wf_delaydays", ref fwf_delaydays, value); }
        }

        int fwf_duedate;
        [ColumnDbDefaultValue("((0))")]
        public int wf_duedate
        {
            get { return fwf_duedate; }
            set { SetPropertyValue<int>("wf_duedate", ref fwf_duedate, value); }
        }

        int fwf_template;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_template
        {
            get { return fwf_template; }
            set { SetPropertyValue<int>("wf_template", ref fwf_template, value); }
        }

        int fwf_prio;
        [ColumnDbDefaultValue("((0))")]
        public int wf_prio
        {
            get { return fwf_prio; }
            set { SetPropertyValue<int>("wf_prio", ref fwf_prio, value); }
        }

        int fwf_user_delaydate;
        [ColumnDbDefaultValue("((0))")]
        public int wf_user_delaydate
        {
            get { return fwf_user_delaydate; }
            set { SetPropertyValue<int>("wf_user_delaydate", ref fwf_user_delaydate, value); }
        }

        int fwf_alert_to2;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_to2
        {
            get { return fwf_alert_to2; }
            set { SetPropertyValue<int>("wf_alert_to2", ref fwf_alert_to2, value); }
        }

        int fwf_alert_wait2;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_wait2
        {
            get { return fwf_alert_wait2; }
            set { SetPropertyValue<int>("wf_alert_wait2", ref fwf_alert_wait2, value); }
        }

        int fwf_alert_to3;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_to3
        {
            get { return fwf_alert_to3; }
            set { SetPropertyValue<int>("wf_alert_to3", ref fwf_alert_to3, value); }
        }

        int fwf_alert_wait3;
        [ColumnDbDefaultValue("((-1))")]
        public int wf_alert_wait3
        {
            get { return fwf_alert_wait3; }
            set { SetPropertyValue<int>("wf_alert_wait3", ref fwf_alert_wait3, value); }
        }

        string fnextserverid;
        /// <summary>
        /// The property name carries no wf_ prefix, and the column follows the property name, so
        /// the column is named nextserverid as written.
        /// </summary>
        [Size(64)]
        public string nextserverid
        {
            get { return fnextserverid; }
            set { SetPropertyValue<string>("nextserverid", ref fnextserverid, value); }
        }

        string fwf_icon_guid;
        [Size(40)]
        public string wf_icon_guid
        {
            get { return fwf_icon_guid; }
            set { SetPropertyValue<string>("wf_icon_guid", ref fwf_icon_guid, value); }
        }

        string fwf_form_spec;
        /// <summary>
        /// Declared string lengths in this class range from 40 to 2000. This member and
        /// wf_edges_ordinals have the largest, 2000.
        /// </summary>
        [Size(2000)]
        public string wf_form_spec
        {
            get { return fwf_form_spec; }
            set { SetPropertyValue<string>("wf_form_spec", ref fwf_form_spec, value); }
        }

        string fwf_flownametrkey;
        [Size(255)]
        public string wf_flownametrkey
        {
            get { return fwf_flownametrkey; }
            set { SetPropertyValue<string>("wf_flownametrkey", ref fwf_flownametrkey, value); }
        }

        string fwf_nametrkey;
        [Size(255)]
        public string wf_nametrkey
        {
            get { return fwf_nametrkey; }
            set { SetPropertyValue<string>("wf_nametrkey", ref fwf_nametrkey, value); }
        }

        string fwf_commenttrkey;
        [Size(255)]
        public string wf_commenttrkey
        {
            get { return fwf_commenttrkey; }
            set { SetPropertyValue<string>("wf_commenttrkey", ref fwf_commenttrkey, value); }
        }

        string fwf_label;
        [Size(128)]
        public string wf_label
        {
            get { return fwf_label; }
            set { SetPropertyValue<string>("wf_label", ref fwf_label, value); }
        }

        string fwf_labeltrkey;
        [Size(255)]
        public string wf_labeltrkey
        {
            get { return fwf_labeltrkey; }
            set { SetPropertyValue<string>("wf_labeltrkey", ref fwf_labeltrkey, value); }
        }

        byte[] fwf_properties;
        /// <summary>
        /// MemberDesignTimeVisibility(true) only controls whether design-time tools show the
        /// member; it does not change the mapping. The setter sees only a replaced array. Changing
        /// bytes inside the current array bypasses SetPropertyValue and is not reported, so assign
        /// a new array to have the change noticed.
        /// </summary>
        [MemberDesignTimeVisibility(true)]
        public byte[] wf_properties
        {
            get { return fwf_properties; }
            set { SetPropertyValue<byte[]>("wf_properties", ref fwf_properties, value); }
        }

        int fwf_departmentgroup;
        /// <summary>
        /// From here to the end, the int members carry no ColumnDbDefaultValue, so their columns
        /// have no database default and a new object holds 0 in each.
        /// </summary>
        public int wf_departmentgroup
        {
            get { return fwf_departmentgroup; }
            set { SetPropertyValue<int>("wf_departmentgroup", ref fwf_departmentgroup, value); }
        }

        int fwf_succ_overtime;
        public int wf_succ_overtime
        {
            get { return fwf_succ_overtime; }
            set { SetPropertyValue<int>("wf_succ_overtime", ref fwf_succ_overtime, value); }
        }

        string fwf_edges_ordinals;
        [Size(2000)]
        public string wf_edges_ordinals
        {
            get { return fwf_edges_ordinals; }
            set { SetPropertyValue<string>("wf_edges_ordinals", ref fwf_edges_ordinals, value); }
        }

        int fwf_sub_wf;
        public int wf_sub_wf
        {
            get { return fwf_sub_wf; }
            set { SetPropertyValue<int>("wf_sub_wf", ref fwf_sub_wf, value); }
        }

        int fwf_retval;
        public int wf_retval
        {
            get { return fwf_retval; }
            set { SetPropertyValue<int>("wf_retval", ref fwf_retval, value); }
        }

        string fwf_returnvalue;
        [Size(255)]
        public string wf_returnvalue
        {
            get { return fwf_returnvalue; }
            set { SetPropertyValue<string>("wf_returnvalue", ref fwf_returnvalue, value); }
        }

        int fwf_sub_wf_templ;
        public int wf_sub_wf_templ
        {
            get { return fwf_sub_wf_templ; }
            set { SetPropertyValue<int>("wf_sub_wf_templ", ref fwf_sub_wf_templ, value); }
        }

        string fwf_active_acl;
        /// <summary>
        /// Last member. Like every string in this class, it has no default attribute, so a new
        /// object holds null here and saves null unless it is assigned.
        /// </summary>
        [Size(128)]
        public string wf_active_acl
        {
            get { return fwf_active_acl; }
            set { SetPropertyValue<string>("wf_active_acl", ref fwf_active_acl, value); }
        }
    }
}
