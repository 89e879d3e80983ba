using System;
using System.Globalization;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// A reference to an entry by id, GUID or name. A single string is told apart: a number is an id, a GUID
    /// (with or without parentheses) a GUID, anything else a name. GUIDs are kept in ELO form "(XXXXXXXX-...)".
    /// </summary>
    public class IdNameGuid
    {
        public IdNameGuid(string idGuidOrName)
            : this(idGuidOrName, null, null)
        {
        }

        public IdNameGuid(string idGuidOrName, string guid)
            : this(idGuidOrName, guid, null)
        {
        }

        /// <summary>The first value is told apart like a single string; a valid GUID and a name given next are taken as well.</summary>
        public IdNameGuid(string idGuidOrName, string guid, string name)
        {
            string value = (idGuidOrName ?? string.Empty).Trim();
            int id;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                ID = id;
            else if (ELOTools.IsGUID(value))
                GUID = ELOTools.EncodeGuid(value);
            else if (value.Length > 0)
                Name = value;

            if (GUID == null && ELOTools.IsGUID(guid))
                GUID = ELOTools.EncodeGuid(guid.Trim());
            if (Name == null && !string.IsNullOrWhiteSpace(name))
                Name = name.Trim();
        }

        public int? ID { get; private set; }
        public string GUID { get; private set; }
        public string Name { get; private set; }

        public bool HasID { get { return ID.HasValue; } }
        public bool HasGUID { get { return GUID != null; } }
        public bool HasName { get { return Name != null; } }
        public bool IsEmpty { get { return !HasID && !HasGUID && !HasName; } }

        /// <summary>The GUID if there is one, else the id, else the name.</summary>
        public override string ToString()
        {
            if (HasGUID) return GUID;
            if (HasID) return ID.Value.ToString(CultureInfo.InvariantCulture);
            return Name ?? string.Empty;
        }
    }
}
