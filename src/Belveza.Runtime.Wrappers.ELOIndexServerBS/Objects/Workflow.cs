/*
 * Describes workflows as diagrams with node lists, and tags their properties with the table
 * columns that store them. GetAttributes collects those tags by reflection into a map from each
 * attribute to its property. A node converts explicitly into a WFNode that carries only its id and
 * name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// Names the workflow table column a property is stored in. With <see cref="NameField"/> set, the
    /// property holds a user id that is looked up by the name held in the property named there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ELODBFieldAttribute : Attribute
    {
        public ELODBFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
        public string NameField { get; set; }

        /// <summary>The public properties of a type that carry this attribute.</summary>
        public static Dictionary<ELODBFieldAttribute, PropertyInfo> GetAttributes(Type type)
        {
            var result = new Dictionary<ELODBFieldAttribute, PropertyInfo>();
            // Only public instance properties are scanned, so static and non-public ones are never
            // returned. AttributeUsage keeps its default of single use, so each property carries
            // at most one tag.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attr = property.GetCustomAttribute<ELODBFieldAttribute>();
                // Attribute equality compares field values, so two properties tagged with the same
                // FieldName and NameField make equal keys, and the later property replaces the
                // earlier one in the map.
                if (attr != null)
                    result[attr] = property;
            }
            return result;
        }
    }

    /// <summary>
    /// A workflow (template or instance) with its nodes.
    /// </summary>
    public class ELOWorkflowDiagram
    {
        public int ID { get; set; } = -1;
        public string Guid { get; set; }
        [ELODBField("wf_flow_name")]
        public string Name { get; set; }
        public string ObjID { get; set; }
        public WorkflowType Type { get; set; }
        public List<ELOWorkflowNode> Nodes { get; set; } = new List<ELOWorkflowNode>();
        public WFDiagram InnerDiagram { get; set; } = new WFDiagram();
    }

    public class ELOWorkflowNode
    {
        public int Id { get; set; }
        public int FlowId { get; set; }
        [ELODBField("wf_node_type")]
        public int NodeType { get; set; }
        [ELODBField("wf_name")]
        public string Name { get; set; }
        [ELODBField("wf_comment")]
        public string Comment { get; set; }
        [ELODBField("wf_yesnocondition")]
        public string YesNoCondition { get; set; }
        /// <summary>
        /// nameof keeps the NameField text in step with the UserName property if that property is
        /// renamed.
        /// </summary>
        [ELODBField("wf_department", NameField = nameof(UserName))]
        public int UserId { get; set; } = -1;
        public string UserName { get; set; }
        [ELODBField("pos_x")]
        public int PosX { get; set; }
        [ELODBField("pos_y")]
        public int PosY { get; set; }
        [ELODBField("wf_icon_guid")]
        public string IconId { get; set; }
        [ELODBField("wf_form_spec")]
        public string FormSpec { get; set; }
        [ELODBField("wf_properties")]
        public string Properties { get; set; }
        [ELODBField("wf_label")]
        public string Label { get; set; }
        [ELODBField("wf_sub_wf")]
        public int SubFlowId { get; set; }
        [ELODBField("wf_retval")]
        public int RetVal { get; set; }
        [ELODBField("wf_tag")]
        public int Tag { get; set; }

        public static explicit operator WFNode(ELOWorkflowNode node)
        {
            // A null node gives a null WFNode. Every other WFNode member stays at its default, so
            // positions, comments and the rest are not carried over.
            return node == null ? null : new WFNode { id = node.Id, name = node.Name };
        }
    }

    public class ELOWorkflowTable : List<ELOWorkflowDiagram>
    {
    }
}
