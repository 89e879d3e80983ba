/*
 * Maps one row of a database table to an object through DevExpress XPO so the row can be loaded,
 * edited and saved through a Session. Each column has a private backing field and a public
 * property whose setter goes through SetPropertyValue, so changes are tracked by the owning
 * session until it commits. The row is identified by a three-part compound key held in a nested
 * struct rather than by a single generated id. Column lengths and database default values are
 * declared with attributes, which affect only how the schema is created or updated, not the values
 * of new objects.
 */
using System;
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace Belveza.Runtime.Wrappers.ELO.Xpo {
	/// <summary>
	/// As an XPLiteObject it has no optimistic-lock column and no deferred-deletion column, so
	/// deleting an object removes its row and concurrent edits are not detected through a version
	/// field.
	/// </summary>
	public class workflowtempl : XPLiteObject {
		/// <summary>
		/// Every instance belongs to the given session, which loads it, tracks its changes and
		/// writes them back when the session or unit of work commits.
		/// </summary>
		public workflowtempl(Session session) : base(session) { }
		/// <summary>
		/// XPO calls this only for objects created in code, not for rows loaded from the database.
		/// It adds nothing to the base call, so new objects start with C# defaults: 0 for every
		/// Int32 and null for every string and the byte array.
		/// </summary>
		public override void AfterConstruction() { base.AfterConstruction(); }
		String fwf_flow_name;
		/// <summary>
		/// Size sets the column length used when XPO creates or updates the table, here 256
		/// characters.
		/// </summary>
		[Size(256)]
		public string wf_flow_name {
			get { return fwf_flow_name; }
			// SetPropertyValue compares the new value with the field and, when they differ,
			// assigns it and raises a change notification under the given name. The object is then
			// saved on the next commit, so the string must match the property name exactly.
			set { SetPropertyValue<String>("wf_flow_name", ref fwf_flow_name, value); }
		}
		String fwf_name;
		[Size(256)]
		public string wf_name {
			get { return fwf_name; }
			set { SetPropertyValue<String>("wf_name", ref fwf_name, value); }
		}
		Int32 fwf_node_type;
		public Int32 wf_node_type {
			get { return fwf_node_type; }
			set { SetPropertyValue<Int32>("wf_node_type", ref fwf_node_type, value); }
		}
		Int32 fwf_succ_type;
		public Int32 wf_succ_type {
			get { return fwf_succ_type; }
			set { SetPropertyValue<Int32>("wf_succ_type", ref fwf_succ_type, value); }
		}
		Int32 fwf_department;
		public Int32 wf_department {
			get { return fwf_department; }
			set { SetPropertyValue<Int32>("wf_department", ref fwf_department, value); }
		}
		Int32 fwf_alert_to;
		public Int32 wf_alert_to {
			get { return fwf_alert_to; }
			set { SetPropertyValue<Int32>("wf_alert_to", ref fwf_alert_to, value); }
		}
		Int32 fwf_alert_from_begin;
		/// <summary>
		/// ColumnDbDefaultValue only sets the column's default in the database schema. A new object
		/// still holds 0 here, and XPO writes that 0 on insert, so the -1 applies only to rows
		/// inserted without this column.
		/// </summary>
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_from_begin {
			get { return fwf_alert_from_begin; }
			set { SetPropertyValue<Int32>("wf_alert_from_begin", ref fwf_alert_from_begin, value); }
		}
		Int32 fwf_alert_wait;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_wait {
			get { return fwf_alert_wait; }
			set { SetPropertyValue<Int32>("wf_alert_wait", ref fwf_alert_wait, value); }
		}
		string fwf_yesnocondition;
		[Size(128)]
		public string wf_yesnocondition {
			get { return fwf_yesnocondition; }
			set { SetPropertyValue<string>("wf_yesnocondition", ref fwf_yesnocondition, value); }
		}
		string fwf_condition;
		[Size(128)]
		public string wf_condition {
			get { return fwf_condition; }
			set { SetPropertyValue<string>("wf_condition", ref fwf_condition, value); }
		}
		String fwf_comment;
		[Size(512)]
		public string wf_comment {
			get { return fwf_comment; }
			set { SetPropertyValue<String>("wf_comment", ref fwf_comment, value); }
		}
		/// <summary>
		/// wf_succ_0 through wf_succ_19 are twenty separate Int32 columns with no array or
		/// collection over them, so code that reads or writes them must name each property. A new
		/// object holds 0 in each.
		/// </summary>
		Int32 fwf_succ_0;
		public Int32 wf_succ_0 {
			get { return fwf_succ_0; }
			set { SetPropertyValue<Int32>("wf_succ_0", ref fwf_succ_0, value); }
		}
		Int32 fwf_succ_1;
		public Int32 wf_succ_1 {
			get { return fwf_succ_1; }
			set { SetPropertyValue<Int32>("wf_succ_1", ref fwf_succ_1, value); }
		}
		Int32 fwf_succ_2;
		public Int32 wf_succ_2 {
			get { return fwf_succ_2; }
			set { SetPropertyValue<Int32>("wf_succ_2", ref fwf_succ_2, value); }
		}
		Int32 fwf_succ_3;
		public Int32 wf_succ_3 {
			get { return fwf_succ_3; }
			set { SetPropertyValue<Int32>("wf_succ_3", ref fwf_succ_3, value); }
		}
		Int32 fwf_succ_4;
		public Int32 wf_succ_4 {
			get { return fwf_succ_4; }
			set { SetPropertyValue<Int32>("wf_succ_4", ref fwf_succ_4, value); }
		}
		Int32 fwf_succ_5;
		public Int32 wf_succ_5 {
			get { return fwf_succ_5; }
			set { SetPropertyValue<Int32>("wf_succ_5", ref fwf_succ_5, value); }
		}
		Int32 fwf_succ_6;
		public Int32 wf_succ_6 {
			get { return fwf_succ_6; }
			set { SetPropertyValue<Int32>("wf_succ_6", ref fwf_succ_6, value); }
		}
		Int32 fwf_succ_7;
		public Int32 wf_succ_7 {
			get { return fwf_succ_7; }
			set { SetPropertyValue<Int32>("wf_succ_7", ref fwf_succ_7, value); }
		}
		Int32 fwf_succ_8;
		public Int32 wf_succ_8 {
			get { return fwf_succ_8; }
			set { SetPropertyValue<Int32>("wf_succ_8", ref fwf_succ_8, value); }
		}
		Int32 fwf_succ_9;
		public Int32 wf_succ_9 {
			get { return fwf_succ_9; }
			set { SetPropertyValue<Int32>("wf_succ_9", ref fwf_succ_9, value); }
		}
		Int32 fwf_succ_10;
		public Int32 wf_succ_10 {
			get { return fwf_succ_10; }
			set { SetPropertyValue<Int32>("wf_succ_10", ref fwf_succ_10, value); }
		}
		Int32 fwf_succ_11;
		public Int32 wf_succ_11 {
			get { return fwf_succ_11; }
			set { SetPropertyValue<Int32>("wf_succ_11", ref fwf_succ_11, value); }
		}
		Int32 fwf_succ_12;
		public Int32 wf_succ_12 {
			get { return fwf_succ_12; }
			set { SetPropertyValue<Int32>("wf_succ_12", ref fwf_succ_12, value); }
		}
		Int32 fwf_succ_13;
		public Int32 wf_succ_13 {
			get { return fwf_succ_13; }
			set { SetPropertyValue<Int32>("wf_succ_13", ref fwf_succ_13, value); }
		}
		Int32 fwf_succ_14;
		public Int32 wf_succ_14 {
			get { return fwf_succ_14; }
			set { SetPropertyValue<Int32>("wf_succ_14", ref fwf_succ_14, value); }
		}
		Int32 fwf_succ_15;
		public Int32 wf_succ_15 {
			get { return fwf_succ_15; }
			set { SetPropertyValue<Int32>("wf_succ_15", ref fwf_succ_15, value); }
		}
		Int32 fwf_succ_16;
		public Int32 wf_succ_16 {
			get { return fwf_succ_16; }
			set { SetPropertyValue<Int32>("wf_succ_16", ref fwf_succ_16, value); }
		}
		Int32 fwf_succ_17;
		public Int32 wf_succ_17 {
			get { return fwf_succ_17; }
			set { SetPropertyValue<Int32>("wf_succ_17", ref fwf_succ_17, value); }
		}
		Int32 fwf_succ_18;
		public Int32 wf_succ_18 {
			get { return fwf_succ_18; }
			set { SetPropertyValue<Int32>("wf_succ_18", ref fwf_succ_18, value); }
		}
		Int32 fwf_succ_19;
		public Int32 wf_succ_19 {
			get { return fwf_succ_19; }
			set { SetPropertyValue<Int32>("wf_succ_19", ref fwf_succ_19, value); }
		}
		Int32 fwf_locked;
		/// <summary>
		/// The database default is 0, which matches the C# default, so new rows get 0 here whether
		/// they are inserted through this class or not.
		/// </summary>
		[ColumnDbDefaultValue("((0))")]
		public Int32 wf_locked {
			get { return fwf_locked; }
			set { SetPropertyValue<Int32>("wf_locked", ref fwf_locked, value); }
		}
		Int32 fpos_x;
		public Int32 pos_x {
			get { return fpos_x; }
			set { SetPropertyValue<Int32>("pos_x", ref fpos_x, value); }
		}
		Int32 fpos_y;
		public Int32 pos_y {
			get { return fpos_y; }
			set { SetPropertyValue<Int32>("pos_y", ref fpos_y, value); }
		}
		Int32 fwf_locked_owner;
		public Int32 wf_locked_owner {
			get { return fwf_locked_owner; }
			set { SetPropertyValue<Int32>("wf_locked_owner", ref fwf_locked_owner, value); }
		}
		string fwf_ev_on_activate;
		[Size(64)]
		public string wf_ev_on_activate {
			get { return fwf_ev_on_activate; }
			set { SetPropertyValue<string>("wf_ev_on_activate", ref fwf_ev_on_activate, value); }
		}
		string fwf_ev_on_terminate;
		[Size(64)]
		public string wf_ev_on_terminate {
			get { return fwf_ev_on_terminate; }
			set { SetPropertyValue<string>("wf_ev_on_terminate", ref fwf_ev_on_terminate, value); }
		}
		Int32 fwf_nodeflags;
		[ColumnDbDefaultValue("((0))")]
		public Int32 wf_nodeflags {
			get { return fwf_nodeflags; }
			set { SetPropertyValue<Int32>("wf_nodeflags", ref fwf_nodeflags, value); }
		}
		String fwf_userterminate;
		[Size(64)]
		public string wf_userterminate {
			get { return fwf_userterminate; }
			set { SetPropertyValue<String>("wf_userterminate", ref fwf_userterminate, value); }
		}
		Int32 fwf_tag;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_tag {
			get { return fwf_tag; }
			set { SetPropertyValue<Int32>("wf_tag", ref fwf_tag, value); }
		}
		Int32 fwf_designdepartment;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_designdepartment {
			get { return fwf_designdepartment; }
			set { SetPropertyValue<Int32>("wf_designdepartment", ref fwf_designdepartment, value); }
		}
		Int32 fwf_dx;
		/// <summary>
		/// This column's database default is 1, unlike the C# default. For example, a row inserted
		/// elsewhere without wf_dx stores 1, while a workflowtempl created in code and committed
		/// without setting wf_dx stores 0.
		/// </summary>
		[ColumnDbDefaultValue("((1))")]
		public Int32 wf_dx {
			get { return fwf_dx; }
			set { SetPropertyValue<Int32>("wf_dx", ref fwf_dx, value); }
		}
		Int32 fwf_department2;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_department2 {
			get { return fwf_department2; }
			set { SetPropertyValue<Int32>("wf_department2", ref fwf_department2, value); }
		}
		Int32 fwf_delaydays;
		[ColumnDbDefaultValue("((0))")]
		public Int32 wf_delaydays {
			get { return fwf_delaydays; }
			set { SetPropertyValue<Int32>("wf_delaydays", ref fwf_delaydays, value); }
		}
		Int32 fwf_deleted;
		[ColumnDbDefaultValue("((0))")]
		public Int32 wf_deleted {
			get { return fwf_deleted; }
			set { SetPropertyValue<Int32>("wf_deleted", ref fwf_deleted, value); }
		}
		Int32 fwf_prio;
		[ColumnDbDefaultValue("((0))")]
		public Int32 wf_prio {
			get { return fwf_prio; }
			set { SetPropertyValue<Int32>("wf_prio", ref fwf_prio, value); }
		}
		string fwf_version_name;
		[Size(64)]
		public string wf_version_name {
			get { return fwf_version_name; }
			set { SetPropertyValue<string>("wf_version_name", ref fwf_version_name, value); }
		}
		string fwf_version_tag;
		[Size(16)]
		public string wf_version_tag {
			get { return fwf_version_tag; }
			set { SetPropertyValue<string>("wf_version_tag", ref fwf_version_tag, value); }
		}
		Int32 fwf_version_userid;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_version_userid {
			get { return fwf_version_userid; }
			set { SetPropertyValue<Int32>("wf_version_userid", ref fwf_version_userid, value); }
		}
		Int32 fwf_version_createdate;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_version_createdate {
			get { return fwf_version_createdate; }
			set { SetPropertyValue<Int32>("wf_version_createdate", ref fwf_version_createdate, value); }
		}
		Int32 fwf_alert_to2;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_to2 {
			get { return fwf_alert_to2; }
			set { SetPropertyValue<Int32>("wf_alert_to2", ref fwf_alert_to2, value); }
		}
		Int32 fwf_alert_wait2;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_wait2 {
			get { return fwf_alert_wait2; }
			set { SetPropertyValue<Int32>("wf_alert_wait2", ref fwf_alert_wait2, value); }
		}
		Int32 fwf_alert_to3;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_to3 {
			get { return fwf_alert_to3; }
			set { SetPropertyValue<Int32>("wf_alert_to3", ref fwf_alert_to3, value); }
		}
		Int32 fwf_alert_wait3;
		[ColumnDbDefaultValue("((-1))")]
		public Int32 wf_alert_wait3 {
			get { return fwf_alert_wait3; }
			set { SetPropertyValue<Int32>("wf_alert_wait3", ref fwf_alert_wait3, value); }
		}
		string fnextserverid;
		[Size(64)]
		public string nextserverid {
			get { return fnextserverid; }
			set { SetPropertyValue<string>("nextserverid", ref fnextserverid, value); }
		}
		string fwf_icon_guid;
		[Size(40)]
		public string wf_icon_guid {
			get { return fwf_icon_guid; }
			set { SetPropertyValue<string>("wf_icon_guid", ref fwf_icon_guid, value); }
		}
		string fwf_form_spec;
		/// <summary>
		/// At 2000 characters this and wf_edges_ordinals are the longest string columns in the
		/// class.
		/// </summary>
		[Size(2000)]
		public string wf_form_spec {
			get { return fwf_form_spec; }
			set { SetPropertyValue<string>("wf_form_spec", ref fwf_form_spec, value); }
		}
		string fwf_flownametrkey;
		[Size(255)]
		public string wf_flownametrkey {
			get { return fwf_flownametrkey; }
			set { SetPropertyValue<string>("wf_flownametrkey", ref fwf_flownametrkey, value); }
		}
		string fwf_nametrkey;
		[Size(255)]
		public string wf_nametrkey {
			get { return fwf_nametrkey; }
			set { SetPropertyValue<string>("wf_nametrkey", ref fwf_nametrkey, value); }
		}
		string fwf_commenttrkey;
		[Size(255)]
		public string wf_commenttrkey {
			get { return fwf_commenttrkey; }
			set { SetPropertyValue<string>("wf_commenttrkey", ref fwf_commenttrkey, value); }
		}
		string fwf_label;
		[Size(128)]
		public string wf_label {
			get { return fwf_label; }
			set { SetPropertyValue<string>("wf_label", ref fwf_label, value); }
		}
		string fwf_labeltrkey;
		[Size(255)]
		public string wf_labeltrkey {
			get { return fwf_labeltrkey; }
			set { SetPropertyValue<string>("wf_labeltrkey", ref fwf_labeltrkey, value); }
		}
		byte[] fwf_properties;
		/// <summary>
		/// The byte array has no Size attribute, so XPO maps it to its default binary column type.
		/// MemberDesignTimeVisibility(true) keeps the member visible in designers.
		/// </summary>
		[DevExpress.Xpo.MemberDesignTimeVisibility(true)]
		public byte[] wf_properties {
			get { return fwf_properties; }
			set { SetPropertyValue<byte[]>("wf_properties", ref fwf_properties, value); }
		}
		/// <summary>
		/// Holds the three Int32 parts of the row key; each Persistent attribute gives the column
		/// name its member is stored under. Its setters write the fields directly and do not go
		/// through SetPropertyValue.
		/// </summary>
		public struct CompoundKey1Struct {
			Int32 fwf_flowid;
			[Persistent("wf_flowid")]
			public Int32 wf_flowid {
				get { return fwf_flowid; }
				set { fwf_flowid = value; }
			}
			Int32 fwf_nodeid;
			[Persistent("wf_nodeid")]
			public Int32 wf_nodeid {
				get { return fwf_nodeid; }
				set { fwf_nodeid = value; }
			}
			Int32 fwf_version;
			[Persistent("wf_version")]
			public Int32 wf_version {
				get { return fwf_version; }
				set { fwf_version = value; }
			}
		}
		/// <summary>
		/// Key on this struct field makes all three parts together the object's identity, so two
		/// objects with the same flow id and node id but different versions are different rows.
		/// Because CompoundKey1 is a public field of a value type, a statement such as
		/// CompoundKey1.wf_nodeid = 3 changes the stored key in place without raising a change
		/// notification.
		/// </summary>
		[Key(), Persistent()]
		public CompoundKey1Struct CompoundKey1;
		Int32 fwf_departmentgroup;
		/// <summary>
		/// XPO maps members by name and attribute, not by where they appear, so the members
		/// declared after the key are mapped the same way as those before it.
		/// </summary>
		public Int32 wf_departmentgroup {
			get { return fwf_departmentgroup; }
			set { SetPropertyValue<Int32>("wf_departmentgroup", ref fwf_departmentgroup, value); }
		}
		Int32 fwf_succ_overtime;
		public Int32 wf_succ_overtime {
			get { return fwf_succ_overtime; }
			set { SetPropertyValue<Int32>("wf_succ_overtime", ref fwf_succ_overtime, value); }
		}
		string fwf_edges_ordinals;
		[Size(2000)]
		public string wf_edges_ordinals {
			get { return fwf_edges_ordinals; }
			set { SetPropertyValue<string>("wf_edges_ordinals", ref fwf_edges_ordinals, value); }
		}
		Int32 fwf_sub_wf;
		public Int32 wf_sub_wf {
			get { return fwf_sub_wf; }
			set { SetPropertyValue<Int32>("wf_sub_wf", ref fwf_sub_wf, value); }
		}
		Int32 fwf_retval;
		public Int32 wf_retval {
			get { return fwf_retval; }
			set { SetPropertyValue<Int32>("wf_retval", ref fwf_retval, value); }
		}
		string fwf_returnvalue;
		[Size(255)]
		public string wf_returnvalue {
			get { return fwf_returnvalue; }
			set { SetPropertyValue<string>("wf_returnvalue", ref fwf_returnvalue, value); }
		}
		Int32 fwf_sub_wf_templ;
		/// <summary>
		/// Like the other Int32 columns without ColumnDbDefaultValue, this one has no database
		/// default declared here and holds 0 on a new object until it is set.
		/// </summary>
		public Int32 wf_sub_wf_templ {
			get { return fwf_sub_wf_templ; }
			set { SetPropertyValue<Int32>("wf_sub_wf_templ", ref fwf_sub_wf_templ, value); }
		}
		string fwf_active_acl;
		[Size(128)]
		public string wf_active_acl {
			get { return fwf_active_acl; }
			set { SetPropertyValue<string>("wf_active_acl", ref fwf_active_acl, value); }
		}
	}
}
