/*
 * Converts between XPO archive rows and the wrapper's mask, aspect, replication-set and note
 * objects, for both reading and writing. ReadMask builds a mask from its row, its line rows in
 * line-number order, a comma-separated layout string and its aspect associations, and hands the
 * mask ReadAspect so it can load aspect definitions later. ReadAspectData and WriteAspectData move
 * a Sord's aspects dictionary to and from per-aspect data tables, matching rows by objid and
 * association name and keeping their order in an ordinal column. The static helpers map line types
 * to IndexValue type codes and turn raw values into the forms the columns take.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using EloixClient.IndexServer;
using Newtonsoft.Json;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using ISDA.Data.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Gives the type code set on IndexValue.type before a stored aspect value is loaded back.
        /// Several line types share a code, e.g. WSALTIME and ESALCURRENCY both give 6, and every
        /// type not listed, plain text lines among them, falls to 3.
        /// </summary>
        private static int GetIndexValueType(AspectLineType lineType)
        {
            switch (lineType)
            {
                case AspectLineType.WSALDATE:
                case AspectLineType.ESALDATE:
                    return 1;
                case AspectLineType.WSALDATETIME:
                case AspectLineType.ESALPLAINTEXT:
                    return 2;
                case AspectLineType.WSALFLOAT:
                    return 4;
                case AspectLineType.WSALDOUBLE:
                    return 5;
                case AspectLineType.WSALMONEY:
                    return 7;
                case AspectLineType.WSALTIME:
                case AspectLineType.ESALCURRENCY:
                    return 6;
                case AspectLineType.WSALINTEGER:
                    return 8;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Picks the one IndexValue field that fits the target column, so an int column gets
        /// intValue and a double column gets doubleValue whatever stringValue holds. For any other
        /// column, blank text becomes null so the column stays empty rather than holding
        /// whitespace.
        /// </summary>
        private static object NormalizeAspectValueForStorage(IndexValue indexValue, Type columnType)
        {
            if (indexValue == null)
                return null;

            // the value that fits the line's column (GetAspectValueColumnType)
            if (columnType == typeof(int))
                return indexValue.intValue;
            if (columnType == typeof(double))
                return indexValue.doubleValue;
            return string.IsNullOrWhiteSpace(indexValue.stringValue) ? null : indexValue.stringValue;
        }

        /// <summary>A date line's text in the stored form yyyyMMddHHmmss: taken as it is when already in that form, else parsed in the given culture.</summary>
        private static string ToStoredDate(string text, CultureInfo cultureInfo)
        {
            // The exact invariant parse accepts only a 14-digit text, which is passed through
            // unchanged. Any other text goes through DateTime.Parse in the caller's culture, so a
            // date with no time part ends in six zero digits, and text that cannot be parsed
            // throws FormatException to the caller.
            return DateTime.TryParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
                ? text
                : DateTime.Parse(text, cultureInfo).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reduces a raw mask line value to what its column takes: a double for ISO date lines, a
        /// double for number lines when conversion works, and otherwise non-blank text, with null
        /// for anything empty. Arrays count as their first element only.
        /// </summary>
        private static object NormalizeMaskLineValueForStorage(ELODocMaskLine maskLine, object rawValue, CultureInfo cultureInfo)
        {
            Array array;

            if (rawValue == null)
                return null;

            if ((array = (rawValue as Array)) != null)
            {
                // Only the first element is kept, and an empty array yields null, so multi-value
                // input loses its other entries.
                rawValue = array.Length > 0 ? array.GetValue(0) : null;
                if (rawValue == null)
                    return null;
            }

            // a date line's column holds the date as a number (float)
            if (maskLine.IsISODate && rawValue is string dateText && !string.IsNullOrWhiteSpace(dateText))
                return double.Parse(ToStoredDate(dateText, cultureInfo), CultureInfo.InvariantCulture);

            if (rawValue is DateTime)
            {
                string isoDate = ((DateTime)rawValue).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                // A DateTime on a line that is not an ISO date keeps its 14-digit text instead of
                // becoming a number.
                return maskLine.IsISODate ? double.Parse(isoDate, CultureInfo.InvariantCulture) : isoDate;
            }

            if (maskLine.IsNumberType)
            {
                string textValue;
                double numberValue;

                if (((textValue = (rawValue as string)) != null))
                {
                    if (string.IsNullOrWhiteSpace(textValue))
                        return null;

                    if (double.TryParse(textValue, NumberStyles.Any, cultureInfo, out numberValue)
                        || double.TryParse(textValue, NumberStyles.Any, CultureInfo.InvariantCulture, out numberValue))
                        return numberValue;
                }

                // Covers boxed numeric values such as int or decimal. Any conversion exception is
                // swallowed, so the value falls through and is stored as text instead.
                try
                {
                    return Convert.ToDouble(rawValue, cultureInfo);
                }
                catch
                {
                }
            }

            // The fallback for every other case. Text that is empty after conversion becomes null.
            string stringValue = Convert.ToString(rawValue, cultureInfo);
            return string.IsNullOrWhiteSpace(stringValue) ? null : stringValue;
        }

        /// <summary>
        /// Finds the mask line an object key refers to: first by index in the mask, then in the
        /// system mask lines, then by name in the same two places. Name comparisons ignore case.
        /// Returns null when neither mask nor key is given or nothing matches.
        /// </summary>
        private ELODocMaskLine ResolveMaskLineForObjKey(ELODocMask mask, ELOObjectKey objKey)
        {
            if (mask == null || objKey == null)
                return null;

            var keyName = objKey.Name ?? string.Empty;
            ELODocMaskLine maskLine = null;

            if (objKey.Index >= 0)
            {
                maskLine = mask.Lines.GetByIndex(objKey.Index);

                if (maskLine == null && m_systemMaskLines.ContainsKey(objKey.Index))
                    maskLine = m_systemMaskLines[objKey.Index];

                if (maskLine != null && !string.IsNullOrWhiteSpace(keyName)
                    && !string.Equals(maskLine.Name, keyName, StringComparison.OrdinalIgnoreCase))
                {
                    maskLine = null;
                }
            }

            if (maskLine == null && !string.IsNullOrWhiteSpace(keyName))
            {
                maskLine = mask.Lines[keyName];
                if (maskLine == null)
                    maskLine = m_systemMaskLines.Values.FirstOrDefault(i => string.Equals(i.Name, keyName, StringComparison.OrdinalIgnoreCase));
            }

            return maskLine;
        }

        /// <summary>
        /// Always returns 64 ints, all zero for blank or unparseable input. Comma-separated text
        /// fills the slots in order: unparseable entries stay 0, entries past 64 are ignored, and
        /// empty entries are removed first, so "1,,2" gives 1 and 2 in slots 0 and 1.
        /// </summary>
        private static int[] DecodeReplSetDw(string encodedValue)
        {
            var result = new int[64];
            if (string.IsNullOrWhiteSpace(encodedValue))
                return result;

            encodedValue = encodedValue.Trim();
            if (encodedValue.Contains(','))
            {
                var parts = encodedValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length && i < result.Length; i++)
                {
                    int value;
                    if (int.TryParse(parts[i], out value))
                        result[i] = value;
                }

                return result;
            }

            ulong encoded;
            // Hex text is the form EncodeReplSetDw writes, and it fills only the first two slots.
            // For example, "00000001FFFFFFFF" gives slot 0 = -1 (the low word 0xFFFFFFFF cast to
            // int) and slot 1 = 1.
            if (ulong.TryParse(encodedValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out encoded))
            {
                result[0] = (int)(encoded & 0xFFFFFFFF);
                result[1] = (int)(encoded >> 32);
            }

            return result;
        }

        /// <summary>
        /// Packs only dw[0] and dw[1] into 16 hex digits, high word first, which DecodeReplSetDw
        /// reads back. A null or empty set, or two zero words, gives the empty string.
        /// </summary>
        private static string EncodeReplSetDw(ReplSet replSet)
        {
            if (replSet?.dw == null || replSet.dw.Length == 0)
                return string.Empty;

            ulong encoded = 0;
            if (replSet.dw.Length > 0)
                encoded |= (uint)replSet.dw[0];
            if (replSet.dw.Length > 1)
                encoded |= (ulong)(uint)replSet.dw[1] << 32;

            return encoded == 0 ? string.Empty : encoded.ToString("X16", CultureInfo.InvariantCulture);
        }

        private ReplSet BuildReplSet(objekte obj)
        {
            if (obj == null)
                return null;

            // dw and dwSync are decoded separately from the same column, so they start with equal
            // contents but are separate arrays.
            return new ReplSet
            {
                objId = obj.objid,
                dw = DecodeReplSetDw(obj.replset),
                dwSync = DecodeReplSetDw(obj.replset),
                TStamp = obj.objtstamp,
                TStampSync = obj.objtstampsync,
                combiGuid = obj.objguid
            };
        }

        /// <summary>
        /// Rebuilds the Sord's aspects from the data tables of every aspect association on the
        /// object's mask. It does nothing when the object has no mask or the mask has no
        /// associations. Associations are visited in name order, rows in ordinal order, and
        /// association and line keys are stored upper-cased in case-insensitive dictionaries.
        /// </summary>
        private void ReadAspectData(ELORepositoryNodeXpo repNode, objekte obj)
        {
            if (repNode == null || obj == null || obj.objmask <= 0)
                return;

            var mask = m_docMaskCache[obj.objmask.ToString()];
            if (mask?.AspectAssocs == null || mask.AspectAssocs.Count == 0)
                return;

            var sord = (Sord)repNode;
            if (sord == null)
                return;

            // Replaces any aspects already on the node, so only data found in the tables remains
            // after the read.
            sord.aspects = new Dictionary<string, IList<IDictionary<string, IndexValue>>>(StringComparer.OrdinalIgnoreCase);

            foreach (var assocPair in mask.AspectAssocs.OrderBy(i => i.Key, StringComparer.OrdinalIgnoreCase))
            {
                var assocName = assocPair.Key;
                var aspect = ReadAspect(assocPair.Value.aspectId.ToString(), doLock: false, throwError: false);
                if (aspect == null)
                    continue;

                // The table class may only exist after EnsureAspectDataTable. If it is still not
                // registered, the association is skipped rather than failing the read.
                EnsureAspectDataTable(aspect);
                if (!m_arcDbConnection.Connection.DataTableClasses.TryGetValue(aspect.GetTableName(), out var classInfo))
                    continue;

                var rows = new XPCollection(m_arcDbConnection.Session, classInfo,
                    CriteriaOperator.Parse("objid = ? And assoc = ?", obj.objid, assocName))
                    .Cast<ISDA.Data.Xpo.XpoDataTableObject>()
                    .OrderBy(i =>
                    {
                        object ordinalValue = i.GetMemberValue("ordinal");
                        // A row with no ordinal sorts as 0, ahead of rows with ordinal 1 and up.
                        return ordinalValue == null ? 0 : Convert.ToInt32(ordinalValue, CultureInfo.InvariantCulture);
                    })
                    .ToArray();

                if (rows.Length == 0)
                    continue;

                var groupRows = new List<IDictionary<string, IndexValue>>();

                foreach (var row in rows)
                {
                    var lineValues = new Dictionary<string, IndexValue>(StringComparer.OrdinalIgnoreCase);

                    foreach (var aspectLine in aspect.Lines.Values.OrderBy(i => i.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        var valueColumnName = GetAspectValueColumnName(aspectLine.Key);
                        // Aspect lines with no matching column in the table class are skipped, so
                        // a line added to the aspect after its table was created reads as absent.
                        if (classInfo.FindMember(valueColumnName) == null)
                            continue;

                        object rawValue = row.GetMemberValue(valueColumnName);
                        if (rawValue == null)
                            continue;

                        var textValue = rawValue as string;
                        if (textValue != null && string.IsNullOrWhiteSpace(textValue))
                            continue;

                        // The type code must be set before SetIndexValue, because it is loaded
                        // with the raw column value under that code.
                        var indexValue = new IndexValue
                        {
                            type = GetIndexValueType(aspectLine.Type)
                        };

                        indexValue.SetIndexValue(rawValue);

                        if (!indexValue.IsEmptyValue())
                            lineValues[aspectLine.Key.ToUpperInvariant()] = indexValue;
                    }

                    // Rows whose values are all empty are dropped, and an association with no
                    // remaining rows gets no entry at all.
                    if (lineValues.Count > 0)
                        groupRows.Add(lineValues);
                }

                if (groupRows.Count > 0)
                    sord.aspects[assocName.ToUpperInvariant()] = groupRows;
            }
        }

        /// <summary>
        /// Replaces the stored aspect rows for each association on the mask with the Sord's current
        /// rows, working in the given session. Existing rows are deleted before the Sord is
        /// checked, so an association missing from the aspects dictionary ends up with no rows.
        /// </summary>
        private void WriteAspectData(ELORepositoryNode repNode, objekte obj, ELODocMask mask, Session session)
        {
            if (repNode == null || obj == null || mask?.AspectAssocs == null || mask.AspectAssocs.Count == 0)
                return;

            var sord = (Sord)repNode;
            var aspectsDict = sord?.aspects;

            foreach (var assocPair in mask.AspectAssocs)
            {
                var assocName = assocPair.Key;
                var aspect = ReadAspect(assocPair.Value.aspectId.ToString(), doLock: false, throwError: false);
                if (aspect == null)
                    continue;

                EnsureAspectDataTable(aspect);
                if (!m_arcDbConnection.Connection.DataTableClasses.TryGetValue(aspect.GetTableName(), out var classInfo))
                    continue;

                foreach (var existingRow in new XPCollection(session, classInfo,
                    CriteriaOperator.Parse("objid = ? And assoc = ?", obj.objid, assocName)).Cast<ISDA.Data.Xpo.XpoDataTableObject>().ToArray())
                {
                    existingRow.Delete();
                }

                IList<IDictionary<string, IndexValue>> assocRows = null;

                // The exact name is tried first, then its upper-case form, which matches the keys
                // ReadAspectData writes when the dictionary passed in compares case-sensitively.
                if ((aspectsDict == null || !aspectsDict.TryGetValue(assocName, out assocRows)))
                {
                    var alternateAssocName = assocName.ToUpperInvariant();
                    if (aspectsDict == null || !aspectsDict.TryGetValue(alternateAssocName, out assocRows))
                        continue;
                }

                if (assocRows == null)
                    continue;

                // Ordinals follow list order starting at 0. A null row is skipped without using a
                // number, so three rows with the middle one null get ordinals 0 and 1.
                int ordinal = 0;
                foreach (var row in assocRows)
                {
                    if (row == null)
                        continue;

                    var dto = (ISDA.Data.Xpo.XpoDataTableObject)classInfo.CreateNewObject(session);
                    dto.SetMemberValue("objid", obj.objid);
                    dto.SetMemberValue("assoc", assocName);
                    dto.SetMemberValue("ordinal", ordinal++);
                    // regionobjid is always 0, while the mask id and timestamp are copied from the
                    // object so the rows agree with it.
                    dto.SetMemberValue("regionobjid", 0);
                    dto.SetMemberValue("maskid", obj.objmask);
                    dto.SetMemberValue("tstamp", obj.objtstamp);

                    foreach (var aspectLine in aspect.Lines.Values.OrderBy(i => i.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        var valueColumnName = GetAspectValueColumnName(aspectLine.Key);
                        if (classInfo.FindMember(valueColumnName) == null)
                            continue;

                        IndexValue indexValue;
                        if (!row.TryGetValue(aspectLine.Key, out indexValue))
                        {
                            var upperKey = aspectLine.Key.ToUpperInvariant();
                            if (!row.TryGetValue(upperKey, out indexValue))
                            {
                                // A line missing from the row is set to null explicitly, so the
                                // new row never carries a value for it.
                                dto.SetMemberValue(valueColumnName, null);
                                continue;
                            }
                        }

                        // The column type chosen for the line's type and subtype decides whether
                        // the int, double or string field of the value is stored.
                        dto.SetMemberValue(valueColumnName, NormalizeAspectValueForStorage(indexValue, GetAspectValueColumnType(aspectLine.Type, aspectLine.SubType, out _)));
                    }

                    dto.Save();
                }
            }
        }

        /// <summary>
        /// Builds a mask from its archive row, or returns null when no row matches maskid. A failed
        /// reload is ignored, so possibly cached values are used instead.
        /// </summary>
        public ELODocMask ReadMask(string maskid)
        {
            ELODocMask docMask = null;

            var mask = getMaskById(maskid);
            if (mask != null)
            {
                try
                {
                    mask.Reload();
                }
                catch
                {
                }

                var posInfo = new string[] { };
                if (!string.IsNullOrEmpty(mask.maskposinfo))
                {
                    posInfo = mask.maskposinfo.Substring(1).Split(new[] { ',' });
                }

                docMask = new ELODocMask();
                docMask.Name = mask.maskname;
                docMask.LockID = mask.masklock;
                docMask.Number = mask.maskno;
                docMask.Lifetime = mask.lifetime;
                docMask.Index = mask.maskindex;
                docMask.Timestamp = mask.masktstamp;
                docMask.DataOrg = (DocMaskDataOrg)mask.dataorg;
                docMask.Status = mask.maskstatus;
                docMask.DocumentPath = mask.maskdpath.ToString();
                docMask.GUID = mask.maskguid;
                docMask.Barcode = mask.maskbarcode;
                docMask.FlowID = mask.maskflowid;
                docMask.FlowID2 = mask.maskflowid2;
                docMask.Flags = (DocMaskFlags)mask.maskflags;
                docMask.ACL = mask.maskacl;
                docMask.DocumentACL = mask.maskdacl;
                docMask.SordType = mask.sordtype;
                docMask.SetAspectReader(aspectId => ReadAspect(aspectId, throwError: true));
                // Tab captions come from the mask text split on '|', with entries trimmed and
                // blank ones removed.
                docMask.Tabs = string.IsNullOrWhiteSpace(mask.masktext)
                    ? new string[] { }
                    : mask.masktext
                        .Split(new[] { '|' })
                        .Select(x => x?.Trim() ?? string.Empty)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .ToArray();

                if (mask.packagename != null)
                    docMask.PackageName = mask.packagename.pkname;

                masklines[] maskLines;
                try
                {
                    // Lines are queried by mask number and ordered by line number. If the query
                    // throws, the mask's own lines collection is reloaded and used, in the same
                    // order.
                    maskLines = new XPCollection<masklines>(mask.Session, CriteriaOperator.Parse("CompoundKey1.maskno = ?", mask.maskno))
                        .Cast<masklines>()
                        .OrderBy(i => i.CompoundKey1.mlineno)
                        .ToArray();
                }
                catch
                {
                    try
                    {
                        mask.lines.Reload();
                    }
                    catch
                    {
                    }

                    maskLines = mask.lines.Cast<masklines>()
                        .OrderBy(i => i.CompoundKey1.mlineno)
                        .ToArray();
                }

                foreach (var ml in maskLines)
                {
                    ELODocMaskLine maskLine = new ELODocMaskLine();
                    maskLine.InnerMaskLine = new DocMaskLine
                    {
                        maskId = mask.maskno,
                        id = ml.CompoundKey1.mlineno,
                        key = ml.linekey,
                        name = ml.linebez
                    };
                    maskLine.Comment = ml.linecomment;
                    maskLine.DefaultValue = ml.linedefault;
                    maskLine.ACL = ml.lineacl;
                    maskLine.ServerScriptName = ml.linescript;
                    maskLine.ValidateExpression = ml.validateexpression;
                    maskLine.Caption = ml.linebez;
                    maskLine.EditCol = 0;
                    maskLine.EditRow = 0;
                    maskLine.ExternalData = ml.lineext;
                    maskLine.Important = false;
                    maskLine.Min = ml.linemin;
                    maskLine.Max = ml.linemax;
                    maskLine.Name = ml.linekey;
                    maskLine.TabIndex = ml.linetab;
                    maskLine.TabOrder = 0;
                    maskLine.ReadOnly = false;
                    maskLine.Index = ml.CompoundKey1.mlineno;
                    // Stored line types are offset by 3000 to give the LineType value.
                    maskLine.Type = (LineType)(ml.linetype + 3000);

                    var pos = (ml.CompoundKey1.mlineno) * 6;
                    if (pos < posInfo.Length)
                    {
                        // When the string holds the line's first slot but not all five, the
                        // exception is swallowed after some fields are set, leaving the rest at
                        // their defaults.
                        try
                        {
                            maskLine.LabelCol = Convert.ToInt32(posInfo[pos]);
                            maskLine.LabelRow = Convert.ToInt32(posInfo[pos + 1]);
                            maskLine.EditCol = Convert.ToInt32(posInfo[pos + 2]);
                            maskLine.EditRow = Convert.ToInt32(posInfo[pos + 3]);
                            maskLine.EditWidth = Convert.ToInt32(posInfo[pos + 4]);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    docMask.Lines.Add(maskLine);
                }

                // Read aspect associations
                var aspectCollection = new XPCollection<aspectassoc>(m_arcDbConnection.Session,
                    CriteriaOperator.Parse("CompoundKey1.maskid = ?", mask.maskno));

                // Associations are keyed by name, so a repeated name keeps the last row read.
                foreach (var assoc in aspectCollection)
                {
                    docMask.AspectAssocs[assoc.CompoundKey1.name] = new AspectAssoc
                    {
                        name = assoc.CompoundKey1.name,
                        translationKey = assoc.translationkey,
                        aspectId = assoc.CompoundKey1.aspectid,
                        cardinality = (Cardinality)assoc.cardinality,
                        acl = assoc.acl
                    };
                }
            }

            return docMask;
        }

        /// <summary>
        /// Loads an aspect and its lines by the given id or guid. When throwError is false, a
        /// missing aspect or any failure while reading gives null. When it is true, both throw, and
        /// the original exception is rethrown with its stack intact.
        /// </summary>
        public ELOAspect ReadAspect(string aspectIdOrGuid, bool doLock = false, bool throwError = true)
        {
            try
            {
                var aspect = getAspectById(aspectIdOrGuid);
                if (aspect == null)
                {
                    if (throwError)
                        throw new ArgumentException("Aspect not found: " + aspectIdOrGuid);
                    return null;
                }

                var result = new ELOAspect()
                {
                    Id = aspect.id,
                    Name = aspect.name,
                    Guid = aspect.guid,
                    LockId = aspect.lockid,
                    TranslationKey = aspect.translationkey,
                    Deleted = aspect.status != 0,
                    PackageName = aspect.packagename
                };

                var lineCollection = new XPCollection<aspectlines>(m_arcDbConnection.Session,
                    CriteriaOperator.Parse("CompoundKey1.aspectid = ?", aspect.id));

                // Lines are read in upper-cased key order but stored under their original key. A
                // key repeated within the same aspect keeps the last line read.
                foreach (var line in lineCollection.OrderBy(i => i.CompoundKey1.linekey.ToUpperInvariant()))
                {
                    var aspectLine = new ELOAspectLine()
                    {
                        Key = line.CompoundKey1.linekey,
                        Type = ResolveAspectLineType(line.CompoundKey1.linetype, line.subtype),
                        SubType = line.subtype,
                        ExternalData = line.lineext,
                        DefaultValue = line.linedefault,
                        NameTranslationKey = line.linenametrkey,
                        Comment = line.linecomment,
                        CommentTranslationKey = line.linecommenttrkey,
                        DynamicKeywordingReference = line.dynkeywordreference,
                        MaxTextLength = line.maxtextlength
                    };
                    if (!string.IsNullOrWhiteSpace(line.allowedrefmaskids))
                    {
                        // int.Parse throws on a non-numeric entry, which makes the whole aspect
                        // fail: null or an exception, depending on throwError.
                        aspectLine.AllowedMaskIdsForKeywordingRelation = line.allowedrefmaskids
                            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(int.Parse)
                            .ToList();
                    }
                    result.Lines[aspectLine.Key] = aspectLine;
                }

                return result;
            }
            catch
            {
                if (throwError)
                    throw;
                return null;
            }
        }

        public ELORepositoryNode ReadNode(string guid)
        {
            // Passes 0 as the second argument of the two-argument overload.
            return ReadNode(guid, 0);
        }

        /// <summary>
        /// Looks the note up by key in the archive session. The result is null when no row exists,
        /// because convertToNote returns null for a missing row.
        /// </summary>
        public ELONote ReadNote(string noteId, bool doLock)
        {
            Session session = m_arcDbConnection;
            haftnotiz note = session.GetObjectByKey<haftnotiz>(noteId);

            return convertToNote(note);
        }

        /// <summary>
        /// Builds a note from the payload serialized in pidesc, or from an empty Note when there is
        /// none, then overwrites it with the row's columns. Notes owned by the active user get
        /// access 63 and the cached user name. Notes owned by others get access 1 and a looked-up
        /// name, or an empty name when the lookup gives null.
        /// </summary>
        private ELONote convertToNote(haftnotiz hn)
        {
            if (hn == null)
                return null;

            var n = DeserializeStoredNote(hn.pidesc) ?? new Note();
            var eloNote = new ELONote(n, this);

            eloNote.Color = hn.color;
            eloNote.Date = getEloDate(hn.createdate);
            eloNote.GUID = ELOTools.ParseGuid(hn.noteguid);
            eloNote.Height = hn.height;
            eloNote.Width = hn.width;
            eloNote.ID = hn.noteid;
            eloNote.Lock = hn.hlock;
            eloNote.PageIndex = hn.pageno;
            eloNote.ParentID = hn.parentid?.objid ?? 0;
            eloNote.Status = hn.notestatus;

            // pidesc becomes the visible text only when it is plain text, not a serialized
            // payload.
            if (!IsSerializedNotePayload(hn.pidesc))
                eloNote.Text = hn.pidesc;

            eloNote.TimeStamp = hn.notetstamp;
            eloNote.XPos = hn.xpos;
            eloNote.YPos = hn.ypos;

            var innerNote = (Note)eloNote;
            innerNote.ownerId = hn.userid;
            innerNote.ownerName = hn.userid != m_activeUserId ? (LookupUserID(hn.userid) ?? string.Empty) : (m_activeUserName ?? string.Empty);
            innerNote.acl = hn.noteacl ?? string.Empty;
            innerNote.aclItems = new AclItem[0];
            innerNote.access = hn.userid == m_activeUserId ? 63 : 1;

            return eloNote;
        }

        /// <summary>
        /// Whitespace or null is never a payload. The prefix check is ordinal, so it is
        /// case-sensitive.
        /// </summary>
        private static bool IsSerializedNotePayload(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.StartsWith(StoredNotePayloadPrefix, StringComparison.Ordinal);
        }
    }
}
