/*
 * Represents a repository folder or document as settable properties, its index lines as a
 * name-keyed list of ELOObjectKey, and its ACL entries as a list of AclItem. None of the node's
 * properties read or write the inner Sord; that Sord is reached only through the explicit
 * conversion. Whether a node is a document or a folder follows from Type alone.
 * ELOObjectKeyCollection finds keys by name ignoring case, returns a key's first value, and
 * replaces a key's values with a single one when a value is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// A repository entry (folder or document) with its index data.
    /// </summary>
    public class ELORepositoryNode
    {
        /// <summary>
        /// Starts as an empty Sord and is returned by the explicit conversion to Sord. It is not
        /// kept in step with ID, GUID or the other properties of this class.
        /// </summary>
        protected Sord m_innerSord = new Sord();
        protected IELOIXWrapper m_ixWrapper = null;
        protected List<ELODocVersion> m_docVersions = new List<ELODocVersion>();

        public virtual int ID { get; set; }
        public virtual string GUID { get; set; }
        public virtual int ParentID { get; set; }
        public string ParentGUID { get; set; }
        public virtual string ShortName { get; set; }
        public virtual string Memo { get; set; }
        public virtual string ACL { get; set; }
        public virtual int Type { get; set; }
        public virtual int MaskID { get; set; }
        public string MaskGUID { get; set; }
        public virtual string MaskName { get; set; }
        public virtual int ColorID { get; set; }
        public virtual int ChildCount { get; set; }
        public virtual int HistCount { get; set; }
        public virtual int Status { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual bool IsLinked { get; set; }
        public virtual int LockID { get; set; }
        public virtual int OwnerId { get; set; }
        public virtual int DocumentID { get; set; }
        public virtual string SpaceGUID { get; set; }
        public virtual string Timestamp { get; set; }
        public virtual DateTime ExternalDate { get; set; }
        public virtual DateTime InsertDate { get; set; }

        public int UserID { get; set; }
        public string UserName { get; set; }
        public ReadNodeFlags ReadNodeFlags { get; set; }

        public ELOObjectKeyCollection Keys { get; set; } = new ELOObjectKeyCollection();
        public ELOAclItemCollection ACLItems { get; set; }

        public IELOIXWrapper IXWrapper { get { return m_ixWrapper; } set { m_ixWrapper = value; } }

        /// <summary>Document types start at 254; 9999 marks the repository root.</summary>
        public bool IsDocument { get { return Type >= 254 && Type != 9999; } }
        /// <summary>
        /// Everything that is not a document counts as a folder, the root included. Examples: Type
        /// 1 is a folder, 254 a document, and 9999 a folder.
        /// </summary>
        public bool IsFolder { get { return !IsDocument; } }

        public static explicit operator Sord(ELORepositoryNode node)
        {
            return node?.m_innerSord;
        }
    }

    public class ELORepositoryNodeCollection : List<ELORepositoryNode>
    {
    }

    /// <summary>
    /// One index line of a repository node.
    /// </summary>
    public class ELOObjectKey
    {
        public int Index { get; set; } = -1;
        public string Name { get; set; }
        public string[] Data { get; set; }
        /// <summary>
        /// The initializer runs for each new key, so a key gets the current culture of the thread
        /// that created it.
        /// </summary>
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;
    }

    public class ELOObjectKeyCollection : List<ELOObjectKey>
    {
        private ELOObjectKey Find(string name)
        {
            return this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>First value of the named key, or null.</summary>
        public object GetValue(string name)
        {
            ELOObjectKey key = Find(name);
            // Gives null when the key is missing, when its Data is null, or when Data is empty.
            // The value is typed as object but holds a string.
            return key?.Data?.FirstOrDefault();
        }

        public void SetValue(string name, string value)
        {
            ELOObjectKey key = Find(name);
            if (key == null)
            {
                key = new ELOObjectKey { Name = name };
                Add(key);
            }
            // Replaces all earlier values with a single one; for example, Data { "a", "b" }
            // becomes { "x" }. A missing key is appended with the default Index of -1 and the
            // current culture.
            key.Data = new string[] { value };
        }
    }

    public class ELOAclItemCollection : List<AclItem>
    {
        public AclItem[] ToNativeArray()
        {
            return ToArray();
        }
    }

    public class ELOWriteNodeResult
    {
        public Belveza.Runtime.Wrappers.ELO.Xpo.objekte ObjectRecord { get; set; }
        public ELODocMask DocMask { get; set; }
    }

    public class ELOAccessResult
    {
        public ELOUserInfo UserInfo { get; set; }
        public bool ReadAccess { get; set; }
        public bool WriteAccess { get; set; }
        public bool DeleteAccess { get; set; }
        public bool EditDocAccess { get; set; }
        public bool ListAccess { get; set; }
    }
}
