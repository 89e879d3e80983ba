/*
 * Data holders for keywording forms, their lines, mask names and aspects, with lookups and small
 * derived values on top. ELODocMask owns a collection of ELODocMaskLine, which finds lines by
 * case-insensitive name or by index, and a case-insensitive map of aspect associations. A line
 * derives from its LineType whether it holds a number or a date and which number format to use.
 * ELOAspect keys its lines by name, ignoring case, and derives its table name from its id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// A keywording form (document mask) with its lines.
    /// </summary>
    public class ELODocMask
    {
        /// <summary>
        /// Stays null until SetAspectReader is called. It maps a string to an ELOAspect.
        /// </summary>
        private Func<string, ELOAspect> m_aspectReader = null;

        public int Number { get; set; }
        public string GUID { get; set; }
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }
        public string Index { get; set; }
        public string Barcode { get; set; }
        public string ACL { get; set; }
        public string DocumentACL { get; set; }
        /// <summary>
        /// Defaults to the string "0" rather than null, so a mask built here always starts with a
        /// value.
        /// </summary>
        public string DocumentPath { get; set; } = "0";
        public DocMaskFlags Flags { get; set; }
        public DocMaskDataOrg DataOrg { get; set; }
        public int SordType { get; set; }
        public int Status { get; set; }
        public int LockID { get; set; }
        public int FlowID { get; set; }
        public int FlowID2 { get; set; }
        public string Lifetime { get; set; }
        public string Timestamp { get; set; }
        public string PackageName { get; set; }
        public string[] Tabs { get; set; }
        /// <summary>
        /// Starts as an empty collection, so the name and index lookups work on a new mask. The
        /// setter still accepts null.
        /// </summary>
        public ELODocMaskLineCollection Lines { get; set; } = new ELODocMaskLineCollection();
        /// <summary>
        /// Keys are compared ignoring case, so "Order" and "ORDER" are the same entry, and a
        /// Dictionary.Add of the second one throws an ArgumentException.
        /// </summary>
        public Dictionary<string, AspectAssoc> AspectAssocs { get; set; } = new Dictionary<string, AspectAssoc>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the function that loads the aspects this mask is associated with.</summary>
        public void SetAspectReader(Func<string, ELOAspect> aspectReader)
        {
            // Each call replaces the earlier reader, and null is accepted.
            m_aspectReader = aspectReader;
        }
    }

    /// <summary>
    /// One line of a keywording form.
    /// </summary>
    public class ELODocMaskLine
    {
        /// <summary>
        /// Kept next to the line's own properties, which are separate fields and are not filled
        /// from it here.
        /// </summary>
        public DocMaskLine InnerMaskLine { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string CaptionTranslationKey { get; set; }
        public string NameTranslationKey { get; set; }
        public string Comment { get; set; }
        public string CommentTranslationKey { get; set; }
        public LineType Type { get; set; } = LineType.Text;
        public int Min { get; set; }
        public int Max { get; set; }
        public string DefaultValue { get; set; }
        public string ExternalData { get; set; }
        public string ServerScriptName { get; set; }
        public string ValidateExpression { get; set; }
        public string ACL { get; set; }
        public int TabIndex { get; set; }
        public int TabOrder { get; set; }
        public int LabelCol { get; set; }
        public int LabelRow { get; set; }
        public int EditCol { get; set; }
        public int EditRow { get; set; }
        public int EditWidth { get; set; }
        public bool Important { get; set; }
        public bool ReadOnly { get; set; }
        public bool SystemLine { get; set; }
        public List<string> AllowedMaskIdsForKeywordingRelation { get; set; } = new List<string>();

        public bool IsNumberType { get { return Type == LineType.Numeric || Type == LineType.Decimal; } }
        public bool IsISODate { get { return Type == LineType.Date || Type == LineType.DateTimePicker; } }

        /// <summary>Format of stored numbers: whole numbers for numeric lines, two decimals for decimal lines.</summary>
        public string GetNumberFormat()
        {
            // Numeric lines use "0" and decimal lines use "0.00"; any other type also gets "0".
            // Example: 12.3 becomes "12" with "0" and "12.30" with "0.00". The decimal separator
            // comes from the culture the caller formats with.
            return Type == LineType.Decimal ? "0.00" : "0";
        }
    }

    public class ELODocMaskLineCollection : List<ELODocMaskLine>
    {
        /// <summary>The line with this name, or null.</summary>
        public ELODocMaskLine this[string name]
        {
            // Linear search that ignores case; with duplicate names the first line wins. A null
            // name matches a line whose Name is also null.
            get { return this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>The line with this index, or null.</summary>
        public ELODocMaskLine GetByIndex(int index)
        {
            // Linear search; with duplicate indexes the first line wins.
            return this.FirstOrDefault(i => i.Index == index);
        }
    }

    public class ELODocMaskName
    {
        /// <summary>
        /// The MaskName is stored as given. ID, Name, GUID and the flags are not taken from it and
        /// must be set on their own.
        /// </summary>
        public ELODocMaskName(MaskName maskName)
        {
            InnerMaskName = maskName;
        }

        public MaskName InnerMaskName { get; private set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string GUID { get; set; }
        public DocMaskDataOrg DataOrg { get; set; }
        public bool DocumentMask { get; set; }
        public bool FolderMask { get; set; }
        public bool SearchMask { get; set; }
        public bool BarcodeMask { get; set; }
        public bool Region { get; set; }
        public string PackageName { get; set; }
    }

    /// <summary>
    /// An aspect: a group of index lines that masks can take in by association.
    /// </summary>
    public class ELOAspect
    {
        public ELOAspect()
        {
        }

        public ELOAspect(string name, string guid)
        {
            Name = name;
            Guid = guid;
        }

        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public int LockId { get; set; }
        public string TranslationKey { get; set; }
        public bool Deleted { get; set; }
        public string PackageName { get; set; }
        public ELOPackage Package { get; set; }
        public Dictionary<string, ELOAspectLine> Lines { get; set; } = new Dictionary<string, ELOAspectLine>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Name of the table that holds the aspect's values.</summary>
        public string GetTableName()
        {
            // Example: Id 12 gives "aspect_12". The invariant culture keeps the digits free of any
            // culture-specific formatting.
            return "aspect_" + Id.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class ELOAspectLine
    {
        public ELOAspectLine()
        {
        }

        public ELOAspectLine(string key)
        {
            Key = key;
        }

        public string Key { get; set; }
        public AspectLineType Type { get; set; }
        public string SubType { get; set; }
        public string ExternalData { get; set; }
        public string DefaultValue { get; set; }
        public string NameTranslationKey { get; set; }
        public string Comment { get; set; }
        public string CommentTranslationKey { get; set; }
        public string DynamicKeywordingReference { get; set; }
        public int MaxTextLength { get; set; }
        /// <summary>
        /// Unlike the string list on ELODocMaskLine, this has no initializer and stays null until
        /// it is set.
        /// </summary>
        public List<int> AllowedMaskIdsForKeywordingRelation { get; set; }
    }

    public class ELOPackage
    {
        public string Guid { get; set; }
    }
}
