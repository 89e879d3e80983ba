/*
 * Turns an ELOFindOptions search description into a query over the objekte table, either as a
 * DevExpress XPO collection (BuildXPCollection) or as a raw SQL SELECT string (BuildSQL). Both
 * builders walk the options in a fixed order, add one condition per populated option and join
 * every condition with AND. Parent IDs and mask names are resolved through the injected
 * IELOIXWrapper. Sort text is parsed by the shared TryParseSortProperty and
 * NormalizeSortPropertyName, so both paths accept the same sort aliases. ResolveChildIds offers a
 * separate, in-memory, level-by-level walk of the parent tree that returns descendant ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;


namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    /// <summary>
    /// The only state is the wrapper passed to the constructor, so one instance can build any
    /// number of queries and no call depends on an earlier one.
    /// </summary>
    public class ELOFindSQLBuilder
    {

        /// <summary>
        /// Supplies GetSordID and MaskCache to both builders. BuildXPCollection also casts it to
        /// ELOIXWrapperXpo for ACL filtering. A null wrapper only fails once an option needs it,
        /// for example a non-empty ParentID, with a NullReferenceException.
        /// </summary>
        IELOIXWrapper m_ixWrapper = null;

        public ELOFindSQLBuilder(IELOIXWrapper ixWrapper)
        {
            m_ixWrapper = ixWrapper;
        }
         
        /// <summary>
        /// Produces a quoted SQL literal. Null is treated as empty, so it yields ''. Single quotes
        /// are doubled and * becomes %. For example "O'Neil*" with both wildcard flags traces to
        /// O''Neil% and then '%O''Neil%%'.
        /// </summary>
        private string escapeString(string str, bool leadingWildCard = false, bool endingWildCard = false)
        {
            if (str == null)
            {
                str = "";
            }
            str = str.Replace("'", "''");
            str = str.Replace("*", "%");
            return "'" + (leadingWildCard ? "%" : "") + str + (endingWildCard ? "%" : "") + "'";
        }
        
        /// <summary>
        /// Each populated option appends one CriteriaOperator to criteriaParts, and all of them are
        /// ANDed at the end. It throws when folders and documents are both excluded. Only objekte
        /// rows are returned, capped by TopReturnedObjects and sorted by OrderBy when that text is
        /// recognised.
        /// </summary>
        public XPCollection<objekte> BuildXPCollection(ELOFindOptions options, Session session)
        {
            var criteriaParts = new List<CriteriaOperator>();

            if (!string.IsNullOrEmpty(options.ParentID))
            {
                var parentId = m_ixWrapper.GetSordID(options.ParentID);
                // References, meaning links in the relation table, are included unless MainParent
                // is explicitly true. In that case only the main parent column (objparent) counts.
                var includeReferences = !options.MainParent.HasValue || !options.MainParent.Value;
                // A null, zero or negative EndLevel means direct children only. EndLevel 3 gives
                // maxDepth 3, which is handled by BuildDescendantCriteria.
                var maxDepth = options.EndLevel.HasValue && options.EndLevel.Value > 0 ? options.EndLevel.Value : 1;
                if (maxDepth == 1)
                {
                    // The bracketed form is an XPO free join. It matches when some relation row
                    // has objectid equal to the outer object (^.objid), parentid equal to the
                    // parent, and relstatus 0.
                    if (includeReferences)
                        criteriaParts.Add(CriteriaOperator.Parse("[<relation>][^.objid = CompoundKey1.objectid And CompoundKey1.parentid = ? And relstatus = 0]", parentId));
                    else
                        criteriaParts.Add(CriteriaOperator.Parse("objparent.objid = ?", parentId));
                }
                else
                {
                    criteriaParts.Add(BuildDescendantCriteria(parentId, maxDepth, includeReferences));
                }
            }

            // MaskIDList must not be null, because .Length is read directly. Numeric entries are
            // used as mask numbers, and other entries are looked up by name in MaskCache.
            if (options.MaskIDList.Length > 0)
            {
                var maskIds = new List<object>();
                for (int i = 0; i < options.MaskIDList.Length; i++)
                {
                    int id;
                    if (!int.TryParse(options.MaskIDList[i], out id))
                    {
                        // -1 marks an unresolved name, so that entry is dropped below. Negative
                        // numeric entries are dropped the same way.
                        id = -1;
                        var mask = m_ixWrapper.MaskCache[options.MaskIDList[i]];
                        if (mask != null)
                        {
                            id = mask.Number;
                        }
                    }
                    if (id >= 0)
                    {
                        maskIds.Add(id);
                    }
                }
                // If no entry resolves, no mask condition is added at all and the search is not
                // limited by mask. For example ["12","-3"] keeps only 12.
                if (maskIds.Count > 0)
                {
                    criteriaParts.Add(new InOperator("objmask", maskIds));
                }
            }

            // A flag left null counts as false once the other flag is set. IncludeDocuments=true
            // alone therefore adds objtype >= 254 and returns documents only. Both true adds
            // nothing.
            if (options.IncludeFolders.HasValue || options.IncludeDocuments.HasValue)
            {
                var includeFolders = options.IncludeFolders.HasValue ? options.IncludeFolders.Value : false;
                var includeDocuments = options.IncludeDocuments.HasValue ? options.IncludeDocuments.Value : false;
                if (!includeDocuments && !includeFolders)
                {
                    throw new Exception("Cannot exclude documents and folders from search");
                }
                if (includeFolders && includeDocuments)
                {
                    // noop
                }
                else
                {
                    if (includeDocuments)
                        criteriaParts.Add(CriteriaOperator.Parse("objtype >= 254"));
                    else
                        criteriaParts.Add(CriteriaOperator.Parse("objtype < 254"));
                }
            }

            // Every key adds its own existence subquery on objkeys, so an object must match all
            // key criteria. A value containing * or % is compared with Like after * is turned into
            // %. For example "INV*" becomes "INV%".
            if (options.KeyCriteria.Count > 0)
            {
                foreach (var key in options.KeyCriteria.AllKeys)
                {
                    var op = "=";
                    var value = options.KeyCriteria[key];
                    if (value.Contains("*") || value.Contains("%"))
                    {
                        value = value.Replace("*", "%");
                        op = "Like";
                    }
                    criteriaParts.Add(
                        CriteriaOperator.Parse(
                            "[<objkeys>][^.objid = CompoundKey1.parentid And okeyname = ? And okeydata " + op + " ?]",
                            key, value));
                }
            }

            // Deleted objects are excluded unless IncludeDeleted is explicitly true.
            if (!options.IncludeDeleted.HasValue || !options.IncludeDeleted.Value)
            {
                criteriaParts.Add(CriteriaOperator.Parse("objstatus = 0"));
            }

            if (!string.IsNullOrEmpty(options.ShortName))
            {
                // The exact match lowercases both sides, so it ignores case.
                if (options.ExactShortName)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("lower(objshort) = ?", options.ShortName.ToLower()));
                }
                else
                {
                    // A non-exact name becomes a contains pattern. For example "Rep*ort" gains a
                    // leading and a trailing * and then becomes "%Rep%ort%".
                    var shortName = options.ShortName;
                    if (!shortName.StartsWith("*")) shortName = "*" + shortName;
                    if (!shortName.EndsWith("*")) shortName = shortName + "*";
                    shortName = shortName.Replace("*", "%");
                    criteriaParts.Add(CriteriaOperator.Parse("objshort Like ?", shortName));
                }
            }

            int ownerId;
            // An OwnerID that is not numeric is ignored instead of raising an error.
            if (!string.IsNullOrWhiteSpace(options.OwnerID) && int.TryParse(options.OwnerID, out ownerId))
            {
                criteriaParts.Add(CriteriaOperator.Parse("objuser = ?", ownerId));
            }

            if (!string.IsNullOrWhiteSpace(options.ReferenceId))
            {
                criteriaParts.Add(CriteriaOperator.Parse("objrefid = ?", options.ReferenceId));
            }

            if (!string.IsNullOrWhiteSpace(options.ExternalId))
            {
                criteriaParts.Add(CriteriaOperator.Parse("objexternalid = ?", options.ExternalId));
            }

            if (!string.IsNullOrWhiteSpace(options.Confidentiality))
            {
                criteriaParts.Add(CriteriaOperator.Parse("objconfidentiality = ?", options.Confidentiality));
            }

            if (options.PathId.HasValue)
            {
                criteriaParts.Add(CriteriaOperator.Parse("objpath = ?", options.PathId.Value));
            }

            if (options.RegionId.HasValue)
            {
                criteriaParts.Add(CriteriaOperator.Parse("regionid = ?", options.RegionId.Value));
            }

            if (options.KindId.HasValue)
            {
                criteriaParts.Add(CriteriaOperator.Parse("objkind = ?", options.KindId.Value));
            }

            if (options.StartTimestamp.HasValue)
            {
                // Both bounds are inclusive and are compared against the value returned by
                // ELOTimestamp.ToUTCTimestamp.
                criteriaParts.Add(CriteriaOperator.Parse("objtstamp >= ?", new ELOTimestamp(options.StartTimestamp.Value).ToUTCTimestamp()));
            }
            if (options.EndTimestamp.HasValue)
            {
                criteriaParts.Add(CriteriaOperator.Parse("objtstamp <= ?", new ELOTimestamp(options.EndTimestamp.Value).ToUTCTimestamp()));
            }

            var insertDate1 = (DateTime?)null;
            var insertDate2 = (DateTime?)null;
            var externalDate1 = (DateTime?)null;
            var externalDate2 = (DateTime?)null;

            // DateTime.MinValue for a lower bound and DateTime.MaxValue for an upper bound mean
            // "no bound". Such values leave the nullable local null, so no condition is added for
            // them.
            if (options.InsertDate1 != DateTime.MinValue) insertDate1 = options.InsertDate1;
            if (options.InsertDate2 != DateTime.MaxValue) insertDate2 = options.InsertDate2;
            if (options.ExternalDate1 != DateTime.MinValue) externalDate1 = options.ExternalDate1;
            if (options.ExternalDate2 != DateTime.MaxValue) externalDate2 = options.ExternalDate2;

            if (insertDate1.HasValue || insertDate2.HasValue)
            {
                if (insertDate1.HasValue)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("objidate >= ?", ELOTools.GetELODate(insertDate1.Value).Value));
                }
                if (insertDate2.HasValue)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("objidate <= ?", ELOTools.GetELODate(insertDate2.Value).Value));
                }
            }

            if (externalDate1.HasValue || externalDate2.HasValue)
            {
                if (externalDate1.HasValue)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("objxdate >= ?", ELOTools.GetELODate(externalDate1.Value).Value));
                }
                if (externalDate2.HasValue)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("objxdate <= ?", ELOTools.GetELODate(externalDate2.Value).Value));
                }
            }

            // ACL filtering applies only when the wrapper is an ELOIXWrapperXpo and the active
            // user is not an admin. Any other wrapper type gets no aclid condition.
            var wrapperXpo = m_ixWrapper as ELOIXWrapperXpo;
            if (wrapperXpo != null && !wrapperXpo.IsActiveUserAdmin())
            {
                var readableAclIds = wrapperXpo.GetReadableAclIdsForActiveUser();
                // With no readable ACL ids the always-false 1 = 0 is added, so the query returns
                // nothing instead of ignoring the restriction.
                if (readableAclIds == null || readableAclIds.Length == 0)
                {
                    criteriaParts.Add(CriteriaOperator.Parse("1 = 0"));
                }
                else
                {
                    criteriaParts.Add(new InOperator("aclid", readableAclIds.Cast<object>()));
                }
            }

            var xpoCriteria = CriteriaOperator.And(criteriaParts.ToArray());
            var xpoCol = new XPCollection<objekte>(session, xpoCriteria);
            // MaxItems wins when set. Otherwise the cap is the larger of FindStep and 1000:
            // FindStep 200 gives 1000, and FindStep 5000 gives 5000.
            xpoCol.TopReturnedObjects = options.MaxItems ?? Math.Max(options.FindStep, 1000);
            ApplySorting(xpoCol, options.OrderBy);
            return xpoCol;
        }

        /// <summary>
        /// Builds an OR of every way an object can sit within maxDepth levels below parentId. There
        /// are maxDepth plain main-parent chains, plus, when references count, chains that cross
        /// exactly one relation row.
        /// </summary>
        private static CriteriaOperator BuildDescendantCriteria(int parentId, int maxDepth, bool includeReferences)
        {
            var directParts = new List<CriteriaOperator>();
            for (int depth = 1; depth <= maxDepth; depth++)
            {
                // For depth 3 the path is objparent.objparent.objparent.objid, which is the
                // object's great-grandparent.
                var path = string.Join(".", Enumerable.Repeat("objparent", depth)) + ".objid";
                directParts.Add(CriteriaOperator.Parse(path + " = ?", parentId));
            }

            if (!includeReferences)
            {
                // Without references only the main-parent chains are used. maxDepth 2 gives two OR
                // terms.
                return CriteriaOperator.Or(directParts.ToArray());
            }

            var referenceParts = new List<CriteriaOperator>();
            // start is the number of main-parent steps taken up from the object before the
            // relation hop. suffixDepth is the number taken above the relation's parent. Together
            // with the hop they never exceed maxDepth.
            for (int start = 0; start < maxDepth; start++)
            {
                var path = start == 0 ? "^.objid" : "^." + string.Join(".", Enumerable.Repeat("objparent", start)) + ".objid";
                for (int suffixDepth = 0; start + suffixDepth < maxDepth; suffixDepth++)
                {
                    var suffix = "CompoundKey1.parentid";
                    if (suffixDepth > 0)
                    {
                        suffix += "." + string.Join(".", Enumerable.Repeat("objparent", suffixDepth));
                    }
                    suffix += ".objid";
                    // For maxDepth 2 this adds three terms: the object related directly to the
                    // parent, the object related to a child of the parent, and the object whose
                    // main parent is related to the parent. In general there are
                    // maxDepth*(maxDepth+1)/2 terms.
                    referenceParts.Add(CriteriaOperator.Parse(
                        "[<relation>][" + path + " = CompoundKey1.objectid And " + suffix + " = ? And relstatus = 0]",
                        parentId));
                }
            }

            return CriteriaOperator.Or(directParts.Concat(referenceParts).ToArray());
        }

        /// <summary>
        /// The input is a comma-separated list. Parts that fail to parse or use unknown names are
        /// skipped. If nothing is recognised, the collection's existing Sorting is left untouched.
        /// </summary>
        private static void ApplySorting(XPCollection<objekte> collection, string orderBy)
        {
            if (collection == null || string.IsNullOrWhiteSpace(orderBy)) return;

            var sorting = new SortingCollection();
            var orderParts = orderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orderParts.Length; i++)
            {
                var rawPart = orderParts[i].Trim();
                string propertyName;
                DevExpress.Xpo.DB.SortingDirection direction;
                if (!TryParseSortProperty(rawPart, out propertyName, out direction)) continue;
                sorting.Add(new SortProperty(propertyName, direction));
            }

            if (sorting.Count > 0)
            {
                collection.Sorting = sorting;
            }
        }

        /// <summary>
        /// Accepts forms such as "-name", "+name", "name desc" and "NAME ASC". It returns false and
        /// an empty name when the text is blank or the name is not a known alias. The direction
        /// defaults to Ascending.
        /// </summary>
        private static bool TryParseSortProperty(string rawValue, out string propertyName, out DevExpress.Xpo.DB.SortingDirection direction)
        {
            propertyName = string.Empty;
            direction = DevExpress.Xpo.DB.SortingDirection.Ascending;
            if (string.IsNullOrWhiteSpace(rawValue)) return false;

            var effectiveValue = rawValue.Trim();
            if (effectiveValue.StartsWith("-", StringComparison.Ordinal))
            {
                direction = DevExpress.Xpo.DB.SortingDirection.Descending;
                effectiveValue = effectiveValue.Substring(1).Trim();
            }
            else if (effectiveValue.StartsWith("+", StringComparison.Ordinal))
            {
                effectiveValue = effectiveValue.Substring(1).Trim();
            }

            // Splitting on spaces separates the column from an optional trailing direction word.
            // Empty tokens from repeated spaces are dropped.
            var tokens = effectiveValue
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToArray();
            if (tokens.Length == 0) return false;

            var tail = tokens[tokens.Length - 1];
            // A direction word only counts when something precedes it, so a lone "desc" is treated
            // as a column name, not as a direction.
            if (tokens.Length > 1 && tail.Equals("desc", StringComparison.OrdinalIgnoreCase))
            {
                direction = DevExpress.Xpo.DB.SortingDirection.Descending;
                effectiveValue = string.Join(" ", tokens.Take(tokens.Length - 1));
            }
            else if (tokens.Length > 1 && tail.Equals("asc", StringComparison.OrdinalIgnoreCase))
            {
                effectiveValue = string.Join(" ", tokens.Take(tokens.Length - 1));
            }
            else
            {
                // With no direction word only the first token is used. For example "owner extra"
                // sorts by objuser.
                effectiveValue = tokens[0];
            }

            propertyName = NormalizeSortPropertyName(effectiveValue);
            return !string.IsNullOrWhiteSpace(propertyName);
        }

        /// <summary>
        /// Maps the accepted aliases, case-insensitively, to objekte column names. Anything not
        /// listed returns an empty string, so only these columns ever reach XPO sorting or the SQL
        /// ORDER BY.
        /// </summary>
        private static string NormalizeSortPropertyName(string rawValue)
        {
            switch ((rawValue ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "id":
                case "objid":
                    return "objid";
                case "guid":
                case "objguid":
                    return "objguid";
                case "name":
                case "shortname":
                case "objshort":
                    return "objshort";
                case "owner":
                case "ownerid":
                case "objuser":
                    return "objuser";
                case "mask":
                case "maskid":
                case "objmask":
                    return "objmask";
                case "parent":
                case "parentid":
                case "objparent":
                    return "objparent";
                case "type":
                case "objtype":
                    return "objtype";
                case "tstamp":
                case "objtstamp":
                    return "objtstamp";
                case "idate":
                case "objidate":
                    return "objidate";
                case "xdate":
                case "objxdate":
                    return "objxdate";
                case "pathid":
                case "objpath":
                    return "objpath";
                case "regionid":
                    return "regionid";
                case "kind":
                case "objkind":
                    return "objkind";
                case "refid":
                case "referenceid":
                case "objrefid":
                    return "objrefid";
                case "externalid":
                case "objexternalid":
                    return "objexternalid";
                case "confidentiality":
                case "objconfidentiality":
                    return "objconfidentiality";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Breadth-first walk from the parent resolved from options.ParentID, running one objekte
        /// query and, when references count, one relation query per level. It stops after maxDepth
        /// levels or when a level finds no new ids.
        /// </summary>
        private HashSet<int> ResolveChildIds(ELOFindOptions options, Session session)
        {
            int objectID = m_ixWrapper.GetSordID(options.ParentID);
            bool includeReferences = options.MainParent == null || !options.MainParent.Value;
            int maxDepth = options.EndLevel.HasValue && options.EndLevel.Value > 0 ? options.EndLevel.Value : 1;

            var childIds = new HashSet<int>();
            var levelIds = new HashSet<int>() { objectID };
            for (int depth = 0; depth < maxDepth && levelIds.Count > 0; depth++)
            {
                var nextLevelIds = new HashSet<int>();

                var objectParts = new List<CriteriaOperator>() { new InOperator("objparent.objid", levelIds.Cast<object>()) };
                if (options.IncludeDeleted == null || !options.IncludeDeleted.Value)
                {
                    objectParts.Add(CriteriaOperator.Parse("objstatus = 0"));
                }

                var children = new XPCollection<objekte>(session, CriteriaOperator.And(objectParts.ToArray()));
                foreach (var current in children)
                {
                    // HashSet.Add returns false for ids already seen. This means each object is
                    // expanded once even when it is reachable by several paths or through a cycle.
                    if (childIds.Add(current.objid))
                    {
                        nextLevelIds.Add(current.objid);
                    }
                }

                if (includeReferences)
                {
                    var relationParts = new List<CriteriaOperator>() { new InOperator("CompoundKey1.parentid.objid", levelIds.Cast<object>()) };
                    if (options.IncludeDeleted == null || !options.IncludeDeleted.Value)
                    {
                        relationParts.Add(CriteriaOperator.Parse("relstatus = 0"));
                    }

                    var relations = new XPCollection<relation>(session, CriteriaOperator.And(relationParts.ToArray()));
                    foreach (var current in relations)
                    {
                        var child = current.CompoundKey1.objectid;
                        if (child == null) continue;
                        // Relation targets are checked separately for deletion, because the
                        // relation query filters only on relstatus.
                        if ((options.IncludeDeleted == null || !options.IncludeDeleted.Value) && child.objstatus != 0) continue;
                        if (childIds.Add(child.objid))
                        {
                            nextLevelIds.Add(child.objid);
                        }
                    }
                }

                levelIds = nextLevelIds;
            }

            // The starting object is removed in case a cycle led back to it, so only descendants
            // are returned.
            childIds.Remove(objectID);
            return childIds;
        }
   
        /// <summary>
        /// Builds SELECT objid text from FROM pieces in primary, joined with spaces, and conditions
        /// in where, joined with AND. It covers the parent, mask, key, deleted, short name,
        /// timestamp, path, region, kind, type and sort options. The parent filter covers one level
        /// only.
        /// </summary>
        public string BuildSQL(ELOFindOptions options)
        {
            List<string> primary = new List<string>();
            List<string> where = new List<string>();

            primary.Add("objekte obj");

            if (!string.IsNullOrEmpty(options.ParentID))
            {
                int objectID = m_ixWrapper.GetSordID(options.ParentID);
                if (options.MainParent != null && options.MainParent.Value)
                {
                    where.Add("obj.objparent = " + objectID);
                }
                else
                {
                    // When references count, objects are matched through an inner join on relation
                    // instead of through objparent.
                    primary.Add("inner join relation rel on rel.objectid = obj.objid");
                    where.Add("rel.parentid = " + objectID);
                    if (options.IncludeDeleted == null || !options.IncludeDeleted.Value)
                    {
                        where.Add("rel.relstatus = 0");
                    }
                }
            }

            if (options.MaskIDList.Length > 0)
            {
                var maskIds = new List<int>();
                foreach (var maskId in options.MaskIDList)
                {
                    int id;
                    // Numeric entries are kept as they are, negatives included. Names are kept
                    // only when MaskCache returns an ELODocMask.
                    if (int.TryParse(maskId, out id)) maskIds.Add(id);
                    else if (m_ixWrapper.MaskCache[maskId] is ELODocMask mask) maskIds.Add(mask.Number);
                }
                if (maskIds.Count > 0)
                {
                    where.Add("obj.objmask in (" + string.Join(", ", maskIds) + ")");
                }
            }

            if (options.KeyCriteria.Count > 0)
            {
                int counter = 0;
                foreach (var key in options.KeyCriteria.AllKeys)
                {
                    // Each key gets its own alias, okey0, okey1 and so on. The second primary
                    // piece, starting with "and", continues that join's ON clause once the pieces
                    // are joined with spaces.
                    string alias = "okey" + counter;
                    string keyValue = escapeString(key);
                    string value = escapeString(options.KeyCriteria[key]);
                    primary.Add("inner join objkeys " + alias + " on " + alias + ".parentid = obj.objid");
                    // Like is chosen when the escaped value contains %, whether it came from a
                    // literal % or a converted *.
                    primary.Add("and " + alias + ".okeyname = " + keyValue + " and " + alias + ".okeydata " + (value.Contains('%') ? "like " : "= ") + value);
                    counter++;
                }
            }

            if (options.IncludeDeleted == null || !options.IncludeDeleted.Value)
            {
                where.Add("obj.objstatus = 0");
            }

            // The non-exact form wraps the name in % on both sides, and any * inside also becomes
            // %.
            if (options.ShortName != null && options.ShortName != "")
            {
                if (options.ExactShortName)
                    where.Add("lower(obj.objshort) = " + escapeString(options.ShortName.ToLower()));
                else
                    where.Add("obj.objshort LIKE " + escapeString(options.ShortName, true, true));
            }

            if (options.StartTimestamp.HasValue)
            {
                where.Add("obj.objtstamp >= " + escapeString(new ELOTimestamp(options.StartTimestamp.Value).ToUTCTimestamp()));
            }
            if (options.EndTimestamp.HasValue)
            {
                where.Add("obj.objtstamp <= " + escapeString(new ELOTimestamp(options.EndTimestamp.Value).ToUTCTimestamp()));
            }

            if (options.PathId.HasValue)
            {
                where.Add("obj.objpath = " + options.PathId.Value);
            }

            if (options.RegionId.HasValue)
            {
                where.Add("obj.regionid = " + options.RegionId.Value);
            }

            if (options.KindId.HasValue)
            {
                where.Add("obj.objkind = " + options.KindId.Value);
            }

            if (options.IncludeFolders != null || options.IncludeDocuments != null)
            {
                bool inclFolders = options.IncludeFolders == null ? false : options.IncludeFolders.Value;
                bool inclDocs = options.IncludeDocuments == null ? false : options.IncludeDocuments.Value;

                if (inclDocs == false && inclFolders == false)
                    throw new Exception("Cannot exclude documents and folders from search");

                if (inclFolders && inclDocs)
                {
                    // noop
                }
                else
                {
                    if (inclDocs)
                        where.Add("obj.objtype >= 254");
                    else
                        where.Add("obj.objtype < 254");
                }
            }

            // With default options and empty mask and key lists, the result is SELECT objid FROM
            // objekte obj WHERE obj.objstatus = 0.
            var sb = new StringBuilder();
            sb.Append("SELECT objid FROM ");
            sb.Append(string.Join(" ", primary.ToArray()));
            if (where.Count > 0)
            {
                sb.Append(" WHERE ");
                sb.Append(string.Join(" AND ", where.ToArray()));
            }

            string orderBy;
            if (TryBuildOrderByClause(options.OrderBy, out orderBy))
            {
                sb.Append(" ORDER BY ");
                sb.Append(orderBy);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces a clause such as "obj.objshort DESC, obj.objid ASC" from "name desc, id".
        /// Unknown parts are dropped. It returns false when nothing is recognised, so BuildSQL
        /// omits ORDER BY entirely.
        /// </summary>
        private static bool TryBuildOrderByClause(string orderBy, out string clause)
        {
            var parts = new List<string>();
            clause = string.Empty;
            if (string.IsNullOrWhiteSpace(orderBy)) return false;

            var orderParts = orderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orderParts.Length; i++)
            {
                var rawPart = orderParts[i].Trim();
                string propertyName;
                DevExpress.Xpo.DB.SortingDirection direction;
                if (!TryParseSortProperty(rawPart, out propertyName, out direction)) continue;
                parts.Add("obj." + propertyName + " " + (direction == DevExpress.Xpo.DB.SortingDirection.Descending ? "DESC" : "ASC"));
            }

            if (parts.Count == 0) return false;
            clause = string.Join(", ", parts);
            return true;
        }
    }
}
