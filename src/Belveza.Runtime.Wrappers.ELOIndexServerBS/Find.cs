using System;
using System.Collections.Specialized;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// What FindFirstSords searches for. Unset (null) filters do not restrict the search.
    /// </summary>
    public class ELOFindOptions
    {
        public string ParentID { get; set; }
        public bool? MainParent { get; set; }
        public int? EndLevel { get; set; }
        /// <summary>
        /// Defaults to empty, not null. The MaskID getter calls FirstOrDefault on it, which throws
        /// on null.
        /// </summary>
        public string[] MaskIDList { get; set; } = new string[0];
        public NameValueCollection KeyCriteria { get; set; } = new NameValueCollection();
        public bool? IncludeFolders { get; set; }
        public bool? IncludeDocuments { get; set; }
        public bool? IncludeDeleted { get; set; }
        public string ShortName { get; set; }
        public bool ExactShortName { get; set; }
        public string OwnerID { get; set; }
        public string ReferenceId { get; set; }
        public string ExternalId { get; set; }
        public string Confidentiality { get; set; }
        public int? PathId { get; set; }
        public int? RegionId { get; set; }
        public int? KindId { get; set; }
        public DateTime? StartTimestamp { get; set; }
        public DateTime? EndTimestamp { get; set; }
        /// <summary>
        /// The insert and external date ranges default to the full DateTime range, so when unset
        /// they match every date.
        /// </summary>
        public DateTime InsertDate1 { get; set; } = DateTime.MinValue;
        public DateTime InsertDate2 { get; set; } = DateTime.MaxValue;
        public DateTime ExternalDate1 { get; set; } = DateTime.MinValue;
        public DateTime ExternalDate2 { get; set; } = DateTime.MaxValue;
        public int? MaxItems { get; set; }
        public int FindStep { get; set; } = 1000;
        public string OrderBy { get; set; }
        public SortOrder SortOrder { get; set; }

        /// <summary>A single mask (id, name or GUID) to search in; sets <see cref="MaskIDList"/>.</summary>
        public string MaskID
        {
            // Null when the list is empty. With several masks, only the first is returned.
            get { return MaskIDList.FirstOrDefault(); }
            // Null or empty clears the list rather than storing an empty mask.
            set { MaskIDList = string.IsNullOrEmpty(value) ? new string[0] : new string[] { value }; }
        }

        public void SetKeyCriteria(string keyName, string value)
        {
            // Replaces any values already held under keyName instead of adding another.
            KeyCriteria[keyName] = value;
        }
    }

    /// <summary>
    /// One page of a search; <see cref="MoreResults"/> tells whether more follow.
    /// </summary>
    public class ELOFindResult : IDisposable
    {
        public ELOFindOptions FindOptions { get; set; }
        /// <summary>
        /// Starts empty, while Tasks stays null until set.
        /// </summary>
        public ELORepositoryNodeCollection Nodes { get; set; } = new ELORepositoryNodeCollection();
        public ELOTaskInfoCollection Tasks { get; set; }
        public bool MoreResults { get; set; }

        /// <summary>Holds nothing to release; searches over a data source free it in their own Dispose.</summary>
        public void Dispose()
        {
        }
    }
}

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    public class ELOFindTaskOptions
    {
        /// <summary>
        /// Same default as ELOFindOptions.FindStep.
        /// </summary>
        public int FindStep { get; set; } = 1000;
    }

    /// <summary>A task of the active user: a reminder or an active workflow node.</summary>
    public class ELOTaskInfo
    {
        public ELOReminder Reminder { get; set; }
        public ELOWorkflowNode WorkflowNode { get; set; }
    }

    public class ELOTaskInfoCollection : System.Collections.Generic.List<ELOTaskInfo>
    {
    }

    public class ELOFindMD5Entry
    {
        public int SordId { get; set; }
        public int DocId { get; set; }
    }

    /// <summary>A value of an index field and the number of entries holding it.</summary>
    public class ELOContextTerm
    {
        public string Term { get; set; }
        public int Count { get; set; }
    }
}
