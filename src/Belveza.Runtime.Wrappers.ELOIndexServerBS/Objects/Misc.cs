using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// ELO's timestamp: the UTC time as "yyyy.MM.dd.HH.mm.ss".
    /// </summary>
    public class ELOTimestamp
    {
        private readonly DateTime m_value;

        public ELOTimestamp()
            : this(DateTime.UtcNow)
        {
        }

        public ELOTimestamp(DateTime value)
        {
            m_value = value;
        }

        public static ELOTimestamp Now()
        {
            return new ELOTimestamp();
        }

        public string ToUTCTimestamp()
        {
            return m_value.ToUniversalTime().ToString("yyyy.MM.dd.HH.mm.ss", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToUTCTimestamp();
        }
    }

    /// <summary>
    /// A note on a repository entry. Parent, owner, ACL, type, lock, text and GUID are kept in the
    /// wrapped <see cref="Note"/>, which is what gets stored.
    /// </summary>
    public class ELONote
    {
        private readonly Note m_innerNote;
        private readonly IELOIXWrapper m_ixWrapper;

        public ELONote(Note note, IELOIXWrapper ixWrapper)
        {
            m_innerNote = note ?? new Note();
            m_ixWrapper = ixWrapper;
        }

        public int ID { get; set; }
        public int Color { get; set; }
        public DateTime Date { get; set; }
        public int PageIndex { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int XPos { get; set; }
        public int YPos { get; set; }
        public int Status { get; set; }
        public string TimeStamp { get; set; }

        public Guid GUID
        {
            get { Guid guid; return Guid.TryParse(m_innerNote.guid, out guid) ? guid : Guid.Empty; }
            set { m_innerNote.guid = value.ToString("P").ToUpperInvariant(); }
        }

        /// <summary>Object id of the entry the note belongs to; a GUID given at creation is looked up.</summary>
        public int ParentID
        {
            get
            {
                int id;
                if (int.TryParse(m_innerNote.objId, out id))
                    return id;
                if (!string.IsNullOrEmpty(m_innerNote.objId) && m_ixWrapper != null)
                    return m_ixWrapper.GetSordID(m_innerNote.objId);
                return 0;
            }
            set { m_innerNote.objId = value.ToString(CultureInfo.InvariantCulture); }
        }

        public int UserID { get { return m_innerNote.ownerId; } set { m_innerNote.ownerId = value; } }
        public string ACL { get { return m_innerNote.acl; } set { m_innerNote.acl = value; } }
        public int Type { get { return m_innerNote.type; } set { m_innerNote.type = value; } }
        public int Lock { get { return m_innerNote.lockId; } set { m_innerNote.lockId = value; } }
        public string Text { get { return m_innerNote.desc; } set { m_innerNote.desc = value; } }

        /// <summary>True while the note has not been stored.</summary>
        public bool IsNewNote()
        {
            return ID <= 0;
        }

        public static explicit operator Note(ELONote note)
        {
            return note?.m_innerNote;
        }
    }

    public class ELOReminder
    {
        public ELOReminder(Reminder reminder)
        {
            InnerReminder = reminder;
        }

        public Reminder InnerReminder { get; private set; }
        public int ID { get; set; }
        public int ObjectId { get; set; }
        public string ObjectGuid { get; set; }
        public int ObjectType { get; set; }
        public int SenderId { get; set; }
        public string SenderName { get; set; }
        public int ReceiverId { get; set; }
        public string ReceiverName { get; set; }
        public int Priority { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime PromptDate { get; set; }
        public DateTime DueDate { get; set; }
    }

    /// <summary>
    /// A key and its value; map values may be binary.
    /// </summary>
    public class ELOKeyValue
    {
        public ELOKeyValue(KeyValue keyValue)
        {
            InnerValue = keyValue;
        }

        public KeyValue InnerValue { get; private set; }
        public string Key { get { return InnerValue.key; } set { InnerValue.key = value; } }
        public string Value { get { return InnerValue.value; } set { InnerValue.value = value; } }
        public byte[] ByteValue { get; set; }
        public bool IsBlobValue { get; set; }
        public string ContentType { get; set; }
    }

    /// <summary>
    /// The entries of one map (domain and id).
    /// </summary>
    public class ELOMapData
    {
        public ELOMapData(string domainName, string id)
        {
            DomainName = domainName;
            ID = id;
        }

        public string DomainName { get; set; }
        public string ID { get; set; }
        public string GUID { get; set; }
        public List<ELOKeyValue> KeyValues { get; set; } = new List<ELOKeyValue>();

        /// <summary>Sets a value (a string, or with isBlob a byte[]), adding the key if missing.</summary>
        public void SetValue(string key, object value, string contentType, bool isBlob)
        {
            ELOKeyValue entry = KeyValues.FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                entry = new ELOKeyValue(new KeyValue(key, null));
                KeyValues.Add(entry);
            }
            entry.IsBlobValue = isBlob;
            entry.ContentType = contentType;
            entry.ByteValue = isBlob ? (byte[])value : null;
            entry.Value = isBlob ? null : value as string;
        }
    }

    public class ELOMapName
    {
        public string MapName { get; set; }
    }

    /// <summary>
    /// A keyword list entry; the list itself is the root (with <see cref="GroupName"/>). An entry's
    /// children have ids that start with the entry's id.
    /// </summary>
    public class ELOKeyword
    {
        public string GroupName { get; set; }
        public string ID { get; set; }
        public string Text { get; set; }
        public List<ELOKeyword> Children { get; set; } = new List<ELOKeyword>();

        /// <summary>The entry below which the id belongs: the deepest one whose id starts it, else this.</summary>
        public ELOKeyword ResolveById(string id)
        {
            foreach (ELOKeyword child in Children)
            {
                if (!string.IsNullOrEmpty(child.ID) && id != null && id.Length > child.ID.Length && id.StartsWith(child.ID, StringComparison.Ordinal))
                    return child.ResolveById(id);
            }
            return this;
        }
    }

    public class ELOColor
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int RGB { get; set; }
    }

    public class ELOColorList : List<ELOColor>
    {
    }

    public class ELOServerInfo
    {
        public ServerInfo InnerInfo { get; private set; } = new ServerInfo();
    }
}
