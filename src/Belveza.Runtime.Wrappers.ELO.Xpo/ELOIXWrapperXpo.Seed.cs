/*
 * Seeds and maintains the archive and user databases, and offers a few read helpers over them.
 * EnsureAdditionalTables builds DataTable schemas for three map tables per map domain and one
 * keywording table per database-stored mask, and passes them to the connection in one AddTable
 * call. It then creates the objlinks table with raw SQL for PostgreSQL or SQL Server. The
 * EnsureSystem* methods copy users, masks and repository nodes from the m_systemData resource
 * entries, but only those not already present by GUID. The confidentiality seed writes a keyword
 * group, its entries and their translations in one unit of work. All members share
 * m_arcDbConnection, m_userDbConnection, m_ixConfig and m_systemData, and GetArcName caches its
 * result in m_arcName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Newtonsoft.Json;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Ensure archives contain "Additional Tables" like MAP_xxx, MAPH_xxx, MAPHEAD_xxx, KEYWORDING_xxx
        /// </summary>
        public void EnsureAdditionalTables()
        {
            // The three schema helpers run before any map or keywording table is collected; their
            // work is not part of the additionalTables list passed to AddTable below.
            EnsureSordTypeSchema();
            EnsureSavedViewsSchema();
            EnsureReminderSchema();

            //MAPs and MAPHEADs
            XPCollection<mapdomain> domains = new XPCollection<mapdomain>(m_arcDbConnection.Session);
            // Collects every table schema so the connection receives them in a single AddTable
            // call at the end.
            List<DataTable> additionalTables = new List<DataTable>();
            foreach (mapdomain domain in domains)
            {
                string mapName = domain.mapdname;
                // Each domain yields three tables; a domain named "objekte" gives map_objekte,
                // maph_objekte and maphead_objekte.
                string[] names = new string[] { $"map_{mapName}", $"maph_{mapName}", $"maphead_{mapName}" };
                for (int i = 0; i < names.Length; i++)
                {
                    DataTable dt = new DataTable();
                    dt.TableName = names[i];
                    // Indexes 0 and 1 share the same key/value layout and differ only in their
                    // first column (mapid versus maphistguid). Both are keyed on mapitemguid.
                    if((i == 0 || i == 1))
                    {
                        // Column lengths are carried in the "MaxLength" extended property, not in
                        // DataColumn.MaxLength, so whatever creates the tables must read that
                        // property.
                        if( i == 0) dt.Columns.Add("mapid", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        else dt.Columns.Add("maphistguid", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        dt.Columns.Add("mapkey", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        dt.Columns.Add("mapvalue", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        // The blob column is the only value column without a length limit.
                        dt.Columns.Add("mapblob", typeof(byte[]));
                        dt.Columns.Add("mapcontenttype", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        dt.Columns.Add("mapitemguid", typeof(string)).ExtendedProperties["MaxLength"] = 40;
                        dt.PrimaryKey = new DataColumn[] { dt.Columns["mapitemguid"] };
                    } else if(i == 2)
                    {
                        // The maphead layout is a separate header table keyed on mapguid, with
                        // object id, lock id and two 20-character timestamp strings.
                        dt.Columns.Add("mapid", typeof(string)).ExtendedProperties["MaxLength"] = 255;
                        dt.Columns.Add("mapguid", typeof(string)).ExtendedProperties["MaxLength"] = 40;
                        dt.Columns.Add("mapobjid", typeof(int));
                        dt.Columns.Add("maplockid", typeof(int));
                        dt.Columns.Add("maptstamp", typeof(string)).ExtendedProperties["MaxLength"] = 20;
                        dt.Columns.Add("maptstampsync", typeof(string)).ExtendedProperties["MaxLength"] = 20;
                        dt.PrimaryKey = new DataColumn[] { dt.Columns["mapguid"] };
                    }
                    additionalTables.Add(dt);
                }
            }

            //KEWORDINGs
            CriteriaOperator criteria = CriteriaOperator.Parse("dataorg = ?", (int)DocMaskDataOrg.Database);
            XPCollection<docmasks> masks = new XPCollection<docmasks>(m_arcDbConnection.Session, criteria, Array.Empty<SortProperty>());
            foreach (docmasks mask in masks)
            {
                DataTable dt = new DataTable();
                // The set is case-insensitive, so two mask lines whose keys escape to "NAME" and
                // "name" give one column, and the later line is dropped.
                HashSet<string> existingColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                dt.TableName = $"keywording_{mask.maskno}";
                dt.Columns.Add("parentid", typeof(Int32));
                // "parentid" is registered first, so a mask line whose key escapes to "parentid"
                // cannot add a second column with that name.
                existingColumnNames.Add("parentid");
                // parentid is column 0 and serves as the primary key of each keywording table.
                dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };

                // The criteria variable is reused. The mask object itself is the parameter and is
                // compared with the mask reference in the line's compound key.
                criteria = CriteriaOperator.Parse("CompoundKey1.maskno = ?", mask);
                // Lines are sorted by mlineno, so columns follow line order, and among duplicate
                // names the lowest line number wins.
                XPCollection<masklines> maskLines = new XPCollection<masklines>(m_arcDbConnection.Session, criteria, new SortProperty[] { new SortProperty { PropertyName = "CompoundKey1.mlineno" } });

                foreach (masklines maskLine in maskLines)
                {
                    Type systemType = typeof(String);
                    // The key is escaped first and then lowercased. A key that escapes to blank is
                    // skipped by the check below.
                    string normalizedColumnName = ELOTools.EscapeFieldName(maskLine.linekey).ToLower();
                    // HashSet.Add returns false for an already seen name, so this one condition
                    // both registers a new name and skips a duplicate.
                    if (
                        string.IsNullOrWhiteSpace(normalizedColumnName) ||
                        !existingColumnNames.Add(normalizedColumnName))
                    {
                        continue;
                    }

                    // The stored line type is offset by 3000 before the cast to LineType, so raw
                    // database values are compared against the shifted enum members.
                    LineType linetype = (LineType)(maskLine.linetype + 3000);
                    // colsqltype stays null for text and for unmatched line types, and then no
                    // SqlType property is written.
                    string colsqltype = null;
                    // Any line type not matched by these branches keeps the string default set
                    // above.
                    if (linetype == LineType.Text)
                    {
                        systemType = typeof(String);
                    }
                    else if (linetype == LineType.Numeric || linetype == LineType.Picklist)
                    {
                        // Numeric and picklist lines get an Int32 column with a "real" SqlType
                        // hint.
                        systemType = typeof(Int32);
                        colsqltype = "real";
                    }
                    else if (linetype == LineType.Date || linetype == LineType.DateTimePicker || linetype == LineType.TimePicker || linetype == LineType.Decimal)
                    {
                        // Date, date-time, time and decimal lines get a float column with a
                        // "float" SqlType hint.
                        systemType = typeof(float);
                        colsqltype = "float";
                    }
                    DataColumn newcol = dt.Columns.Add(normalizedColumnName, systemType);
                    if (systemType.Equals(typeof(System.String)))
                    {
                        // Only string columns get a length. A linemax of 0 or less gives 255, and
                        // a linemax of 40 gives 40.
                        int maxlength = 255; //default length
                        if (maskLine.linemax > 0) maxlength = maskLine.linemax;
                        newcol.ExtendedProperties["MaxLength"] = maxlength;
                    }
                    if (!string.IsNullOrEmpty(colsqltype)) newcol.ExtendedProperties["SqlType"] = colsqltype;
                }
                additionalTables.Add(dt);
            }

            // Aspect tables are handled per aspect through EnsureAspectDataTable. They are not
            // added to additionalTables, and this happens before AddTable runs.
            XPCollection<aspects> AspectsCollection = new XPCollection<aspects>(m_arcDbConnection.Session);
            foreach (aspects aspect in AspectsCollection)
            {
                EnsureAspectDataTable(aspect, m_arcDbConnection.Session);
            }

            //test if tables exist, if not create them
            m_arcDbConnection.Connection.AddTable(additionalTables.ToArray());
            // objlinks is created after the additional tables, through its own provider
            // connection.
            EnsureObjectLinksIndexes();

        }
        /// <summary>
        /// Creates the objlinks table and its three indexes directly with SQL, outside the XPO
        /// session. It needs an ELOIXConfigXpo with a non-blank archive connection string and
        /// returns silently otherwise.
        /// </summary>
        private void EnsureObjectLinksIndexes()
        {
            var config = m_ixConfig as ELOIXConfigXpo;
            if (config == null || string.IsNullOrWhiteSpace(config.ConnectionStringArchive))
            {
                return;
            }

            // The provider name is taken from the connection string and picks the SQL dialect
            // below.
            string providerName = XpoHelper.GetProviderName(config.ConnectionStringArchive);
            using (var conn = XpoHelper.OpenProviderConnection(config.ConnectionStringArchive))
            using (var cmd = conn.CreateCommand())
            {
                // PostgreSQL: every statement uses IF NOT EXISTS, so repeated runs leave an
                // existing table and its indexes unchanged. The indexes are unique on linkguid,
                // unique on the parent/target pair, and non-unique on target.
                if (XpoHelper.IsPostgresProvider(providerName))
                {
                    cmd.CommandText =
                        "CREATE TABLE IF NOT EXISTS public.objlinks (" +
                        "objguidparent varchar(40) NOT NULL, " +
                        "objguidtarget varchar(40) NOT NULL, " +
                        "linkguid varchar(40) NOT NULL, " +
                        "linktstamp varchar(20) NOT NULL, " +
                        "linktstampsync varchar(20) NULL, " +
                        "linkflags int4 DEFAULT 0 NOT NULL" +
                        ");" +
                        "CREATE UNIQUE INDEX IF NOT EXISTS linkguid ON public.objlinks USING btree (linkguid);" +
                        "CREATE UNIQUE INDEX IF NOT EXISTS linkparent ON public.objlinks USING btree (objguidparent, objguidtarget);" +
                        "CREATE INDEX IF NOT EXISTS linktarget ON public.objlinks USING btree (objguidtarget);";
                }
                else if (XpoHelper.IsSqlServerProvider(providerName))
                {
                    // SQL Server (T-SQL)
                    cmd.CommandText =
                        "IF OBJECT_ID('dbo.objlinks', 'U') IS NULL BEGIN " +
                        "CREATE TABLE [dbo].[objlinks](" +
                        "[objguidparent] VARCHAR(40) NOT NULL, " +
                        "[objguidtarget] VARCHAR(40) NOT NULL, " +
                        "[linkguid] VARCHAR(40) NOT NULL, " +
                        "[linktstamp] VARCHAR(20) NOT NULL, " +
                        "[linktstampsync] VARCHAR(20) NULL, " +
                        "[linkflags] INT NOT NULL CONSTRAINT [DF_objlinks_linkflags] DEFAULT 0" +
                        ");" +
                        "END; " +
                        "IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'linkguid' AND object_id = OBJECT_ID('dbo.objlinks')) " +
                        "CREATE UNIQUE INDEX [linkguid] ON [dbo].[objlinks]([linkguid]); " +
                        "IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'linkparent' AND object_id = OBJECT_ID('dbo.objlinks')) " +
                        "CREATE UNIQUE INDEX [linkparent] ON [dbo].[objlinks]([objguidparent], [objguidtarget]); " +
                        "IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'linktarget' AND object_id = OBJECT_ID('dbo.objlinks')) " +
                        "CREATE INDEX [linktarget] ON [dbo].[objlinks]([objguidtarget]);";
                }
                else
                {
                    // For unsupported providers, skip table creation gracefully
                    return;
                }

                // All statements of the chosen dialect run as one batch in a single
                // ExecuteNonQuery.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// When a base path is set but no document paths are configured, this creates the base
        /// directory and two default path entries. It then checks every configured path and writes
        /// those that TestDocumentPath rejects.
        /// </summary>
        public void EnsureDocumentPaths()
        {
            var liveConfig = m_ixConfig as ELOIXConfigXpo;
            if (liveConfig != null)
            {
                if (!string.IsNullOrEmpty(liveConfig.DocBasePath))
                {
                    if (liveConfig.DocPaths.Count == 0)
                    {
                        //check if directory exists
                        if (!Directory.Exists(liveConfig.DocBasePath))
                        {
                            // Only the base directory is created here; the data, fullText and
                            // preview subdirectories are only recorded in the path entries.
                            Directory.CreateDirectory(liveConfig.DocBasePath);
                        }

                        //create the predefined sub-directories
                        Dictionary<int, string> paths = new Dictionary<int, string>();
                        paths.Add(1, "basis");
                        paths.Add(2, "elosys");

                        // For a base path B, entry ID 1 is named "basis" with data path
                        // B/basis/data, full-text path B/basis/fullText and preview path
                        // B/basis/preview. ID 2 is "elosys" with the same layout, and both use
                        // ScatterInfo 3.
                        foreach (var item in paths)
                            liveConfig.DocPaths.Add(new ELODocPath()
                            {
                                Path = System.IO.Path.Combine(liveConfig.DocBasePath, item.Value, "data"),
                                Name = item.Value,
                                ID = item.Key,
                                ScatterInfo = 3,
                                FullTextPath = System.IO.Path.Combine(liveConfig.DocBasePath, item.Value, "fullText"),
                                PreviewPath = System.IO.Path.Combine(liveConfig.DocBasePath, item.Value, "preview"),

                            });
                    }

                }

                // This loop also runs when DocPaths were already configured or the base path is
                // empty, so existing entries are still checked and written.
                foreach (ELODocPath docPath in liveConfig.DocPaths)
                {
                    if (!TestDocumentPath(docPath))
                        WriteDocumentPath(docPath);
                }
            }

        }

        /// <summary>
        /// Reloads the internal sord types into m_internalSordTypes and returns how many were
        /// loaded. It throws when there is no archive connection.
        /// </summary>
        public int EnsureSordTypes()
        {
            if (m_arcDbConnection == null) throw new ArgumentNullException("Archive database is null or empty");

            m_internalSordTypes = LoadInternalSordTypes();

            return m_internalSordTypes.Count;
        }




        /// <summary>
        /// for internal use only: this method is called during setup to generate a new, empty archive configuration
        /// </summary>
        public void EnsureSystemUsers(string systemUserPassword = null, IReadOnlyDictionary<string, string> explicitPasswords = null)
        {
            // System users and groups
            if (m_userDbConnection == null) throw new ArgumentNullException("User Database is null or empty.");

            // Without a "systemUsers" resource entry the method does nothing.
            if (m_systemData.ContainsKey("systemUsers"))
            {
                ELODatabaseResourceEntry sysdata = m_systemData["systemUsers"];
                var users = sysdata.FilterObjects<ELOUserInfo>();

                //write missing system users to the database
                int count = 0;
                // Groups are written before users, so groups exist by the time users are written.
                UserType[] userTypeOrder = new UserType[] { UserType.ELOGroup, UserType.ELOUser };
                for (int typeindex = 0; typeindex < userTypeOrder.Length; typeindex++)
                {
                    UserType utype = userTypeOrder[typeindex];
                    foreach (ELOUserInfo uinfo in users.Where(i => i.UserType == utype))
                    {
                        string explicitPassword = null;
                        if (explicitPasswords != null)
                        {
                            // A null user name is looked up as an empty key, and a missing key
                            // leaves explicitPassword null.
                            explicitPasswords.TryGetValue(uinfo.UserName ?? string.Empty, out explicitPassword);
                        }

                        //test if User exists (by Guid)			
                        if (!TestUser(uinfo.Guid))
                        {
                            // If the seeded numeric ID is already used by another user, the ID is
                            // set to -1 before writing.
                            if (TestUser(uinfo.ID.ToString())) uinfo.ID = -1; //reset user ID if collission

                            // Password precedence is a non-blank explicit password, then
                            // systemUserPassword, then the seeded value. With no explicit entry
                            // and systemUserPassword "x", the password becomes "x".
                            uinfo.Password = !string.IsNullOrWhiteSpace(explicitPassword) ? explicitPassword : systemUserPassword ?? uinfo.Password;
                            WriteUser(uinfo, explicitPassword);
                            count++;
                        }
                        else if (!string.IsNullOrWhiteSpace(explicitPassword))
                        {
                            // An existing user is rewritten only when an explicit password is
                            // supplied. That rewrite does not increment count, so on its own it
                            // never triggers the sequence reset.
                            WriteUser(uinfo, explicitPassword);
                        }
                    }
                }
                // Sequences are dropped and recreated only after at least one new user or group
                // was inserted.
                if (count > 0)
                {
                    try
                    {
                        m_userDbConnection.Connection.DropSequences();
                        m_userDbConnection.Connection.CreateSequences(true);
                    }
                    catch (Exception ex) when (ShouldIgnoreSequenceInitializationException(ex))
                    {
                        // sequence initialization errors of this kind are ignored
                    }
                }
            }
        }

        /// <summary>
        /// Writes the four standard map domains with their fixed numeric arguments.
        /// </summary>
        public virtual void EnsureSystemMaps()
        {
            // standard maps.
            WriteMapDomain("objekte", 7);
            WriteMapDomain("wfactive", 4);
            WriteMapDomain("wffinished", 4);
            WriteMapDomain("formdata", 7);
        }

        public virtual int EnsureSystemMasks()
        {
            // Uses the instance's m_seedBehaviour as the filter.
            return EnsureSystemMasks(m_seedBehaviour);
        }

        /// <summary>
        /// Returns the number of masks actually written, so masks that were filtered out or already
        /// exist by GUID are not counted.
        /// </summary>
        public virtual int EnsureSystemMasks(SeedBehaviour seedBehaviour)
        {
            int rc = 0;
            if (m_arcDbConnection == null) throw new ArgumentNullException("Archive database is null or empty");

            if (m_systemData.ContainsKey("systemMasks"))
            {
                ELODatabaseResourceEntry sysdata = m_systemData["systemMasks"];

                //write missing document masks
                var masks = sysdata.FilterObjects<ELODocMask>();
                foreach (ELODocMask docMask in masks)
                {
                    if (!ShouldSeedMask(docMask, seedBehaviour))
                    {
                        continue;
                    }

                    if (!TestMask(docMask.GUID))
                    {
                        // A number collision resets the mask number to -1 before writing, the same
                        // as the user ID handling.
                        if (TestMask(docMask.Number.ToString())) docMask.Number = -1; //reset mask number if collission
                        WriteMask(docMask); rc++;
                    }
                }

            }
            return rc;
        }

        public virtual void EnsureSeedData(SeedBehaviour seedBehaviour = SeedBehaviour.All)
        {
            // Only the Confidentiality flag is acted on here; other flags in seedBehaviour have no
            // effect in this method.
            if ((seedBehaviour & SeedBehaviour.Confidentiality) != 0)
            {
                EnsureConfidentialitySeed();
            }
        }

        /// <summary>
        /// Only the email and user masks are gated by flags, each compared by GUID without regard
        /// to case. Every other non-null mask returns true, so a behaviour without EmailMask skips
        /// just that one mask.
        /// </summary>
        private static bool ShouldSeedMask(ELODocMask docMask, SeedBehaviour seedBehaviour)
        {
            if (docMask == null)
            {
                return false;
            }

            if (string.Equals(docMask.GUID, ELOIXGlobals.EmailMaskId, StringComparison.OrdinalIgnoreCase))
            {
                return (seedBehaviour & SeedBehaviour.EmailMask) != 0;
            }

            if (string.Equals(docMask.GUID, ELOIXGlobals.UserMaskId, StringComparison.OrdinalIgnoreCase))
            {
                return (seedBehaviour & SeedBehaviour.UserMask) != 0;
            }

            return true;
        }

        private void EnsureConfidentialitySeed()
        {
            if (m_arcDbConnection?.Session == null)
            {
                throw new InvalidOperationException("Archive database session is not available.");
            }

            Session session = m_arcDbConnection.Session;
            // A separate UnitOfWork on the session's data layer collects the group, keyword and
            // translation changes. They reach the database together at CommitChanges, and an
            // exception before that point commits none of them.
            using (UnitOfWork uow = new UnitOfWork(session.DataLayer))
            {
                swlgrp group = EnsureConfidentialityKeywordGroup(uow);
                foreach (ConfidentialitySeedEntry entry in GetConfidentialitySeedEntries())
                {
                    EnsureConfidentialityKeywordEntry(uow, group, entry);
                    EnsureConfidentialityTranslation(uow, entry);
                }

                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Finds the group by ConfidentialityKeywordGroupId or creates it. Its fields are then
        /// overwritten on every run, so reseeding resets user, timestamp, GUID, status and lock.
        /// </summary>
        private swlgrp EnsureConfidentialityKeywordGroup(Session session)
        {
            swlgrp group = session.FindObject<swlgrp>(CriteriaOperator.Parse("swlgroupid = ?", ConfidentialityKeywordGroupId));
            if (group == null)
            {
                group = new swlgrp(session)
                {
                    swlgroupid = ConfidentialityKeywordGroupId
                };
            }

            group.swluser = 1;
            group.swltstamp = ConfidentialitySeedTimestamp;
            group.swltstampsync = string.Empty;
            group.swlguid = ConfidentialityKeywordGroupGuid;
            group.swlstatus = 0;
            group.swllock = -1;
            group.Save();

            return group;
        }

        private static void EnsureConfidentialityKeywordEntry(Session session, swlgrp group, ConfidentialitySeedEntry entry)
        {
            // Matches an existing keyword by exact orderid within the group's keywords collection.
            // Only the entry text is overwritten on a match.
            swl keyword = group.keywords.FirstOrDefault(x => string.Equals(x.CompoundKey1.orderid, entry.OrderId, StringComparison.Ordinal));
            if (keyword == null)
            {
                keyword = new swl(session)
                {
                    CompoundKey1 = new swl.CompoundKey1Struct
                    {
                        groupid = group,
                        orderid = entry.OrderId
                    }
                };
            }

            keyword.entry = entry.EntryText;
            keyword.Save();
        }

        private void EnsureConfidentialityTranslation(Session session, ConfidentialitySeedEntry entry)
        {
            // Translations are found by key. The GUID is set only when a new row is created, so an
            // existing row keeps its own GUID.
            translations translation = FindTranslationByKey(session, entry.TranslationKey);

            if (translation == null)
            {
                translation = new translations(session)
                {
                    guid = entry.TranslationGuid
                };
            }

            translation.tstamp = ConfidentialitySeedTimestamp;
            translation.tstampsync = string.Empty;
            translation.status = 0;
            translation.pack = string.Empty;
            translation.tlevel = 0;
            translation.trankey = entry.TranslationKey;

            // Fills every language column by index, each with the entry's value for that index.
            for (int languageIndex = 0; languageIndex < TranslationLanguageColumnCount; languageIndex++)
            {
                SetTranslationPropertyValue(
                    translation,
                    GetTranslationLanguagePropertyName(languageIndex),
                    entry.GetLanguageValue(languageIndex));
            }

            translation.Save();
        }

        /// <summary>
        /// Five fixed levels in order .AA to .AE, each pairing keyword text with a translation key,
        /// a translation GUID and German, English and Chinese texts.
        /// </summary>
        private static IReadOnlyList<ConfidentialitySeedEntry> GetConfidentialitySeedEntries()
        {
            return new[]
            {
                new ConfidentialitySeedEntry(
                    orderId: ".AA",
                    entryText: "PERSONAL",
                    translationKey: "ELO.CONFIDENTIAL.LEVEL.PERSONAL",
                    translationGuid: "(E10E1000-E100-E100-E100-E10E10E10E76)",
                    deText: "Nicht geschäftlich",
                    enText: "Personal",
                    zhText: "个人"),
                new ConfidentialitySeedEntry(
                    orderId: ".AB",
                    entryText: "PUBLIC",
                    translationKey: "ELO.CONFIDENTIAL.LEVEL.PUBLIC",
                    translationGuid: "(E10E1000-E100-E100-E100-E10E10E10E77)",
                    deText: "Öffentlich",
                    enText: "Public",
                    zhText: "公开"),
                new ConfidentialitySeedEntry(
                    orderId: ".AC",
                    entryText: "GENERAL",
                    translationKey: "ELO.CONFIDENTIAL.LEVEL.GENERAL",
                    translationGuid: "(E10E1000-E100-E100-E100-E10E10E10E78)",
                    deText: "Allgemein",
                    enText: "General",
                    zhText: "常规"),
                new ConfidentialitySeedEntry(
                    orderId: ".AD",
                    entryText: "CONFIDENTIAL",
                    translationKey: "ELO.CONFIDENTIAL.LEVEL.CONFIDENTIAL",
                    translationGuid: "(E10E1000-E100-E100-E100-E10E10E10E79)",
                    deText: "Vertraulich",
                    enText: "Confidential",
                    zhText: "机密"),
                new ConfidentialitySeedEntry(
                    orderId: ".AE",
                    entryText: "HIGHLY_CONFIDENTIAL",
                    translationKey: "ELO.CONFIDENTIAL.LEVEL.HIGHLY_CONFIDENTIAL",
                    translationGuid: "(E10E1000-E100-E100-E100-E10E10E10E7A)",
                    deText: "Streng vertraulich",
                    enText: "Highly confidential",
                    zhText: "严格保密"),
            };
        }

        /// <summary>
        /// for internal use only: this method is called during setup to generate a new, empty archive configuration
        /// </summary>
        public virtual int EnsureSystemObjects()
        {
            // Returns the number of repository nodes written. Nodes already present by GUID are
            // skipped and not counted.
            int rc = 0;
            if (m_arcDbConnection == null) throw new ArgumentNullException("Archive database is null or empty");

            if (m_systemData.ContainsKey("systemObjects"))
            {
                ELODatabaseResourceEntry sysdata = m_systemData["systemObjects"];

                //write missing repository structures
                var nodes = sysdata.FilterObjects<ELORepositoryNode>();
                foreach (ELORepositoryNode node in nodes)
                {
                    //test if object exists (by Guid)
                    if (!TestObject(node.GUID))
                    {
                        WriteNode(node); rc++;
                    }
                }

            }

            return rc;
        }


        /// <summary>
        /// Defaults to the status-code selection.
        /// </summary>
        public XPCollection<elodmdocs> FindDocsForPreviewThumbFulltextCreation()
        {
            return FindDocsForPreviewThumbFulltextCreation("ByStatusCode");
        }


        /// <summary>
        /// Supports three modes, matched after trimming and ignoring case: "VtDocs", "SizeEmpty",
        /// and any other value, which selects by status codes. A null mode is treated as
        /// "ByStatusCode".
        /// </summary>
        public XPCollection<elodmdocs> FindDocsForPreviewThumbFulltextCreation(string selectionMode)
        {
            if (m_arcDbConnection == null)
            {
                throw new ArgumentNullException("Archive database is null or empty");
            }

            selectionMode = (selectionMode ?? "ByStatusCode").Trim();
            if (selectionMode.Equals("VtDocs", StringComparison.OrdinalIgnoreCase))
            {
                // Loads every vtdocs row into memory and keeps the distinct positive document ids.
                var docIds = new XPCollection<vtdocs>(m_arcDbConnection.Session)
                    .Select(i => i.CompoundKey1.objdoc)
                    .Where(i => i > 0)
                    .Distinct()
                    .ToArray();

                if (docIds.Length == 0)
                {
                    // With no ids, an always-false "1 = 0" criterion still returns a session-bound
                    // collection, but an empty one.
                    return new XPCollection<elodmdocs>(
                        m_arcDbConnection.Session,
                        CriteriaOperator.Parse("1 = 0"),
                        Array.Empty<SortProperty>());
                }

                return new XPCollection<elodmdocs>(
                    m_arcDbConnection.Session,
                    CriteriaOperator.Parse("docid IN (?)", docIds),
                    Array.Empty<SortProperty>());
            }

            if (selectionMode.Equals("SizeEmpty", StringComparison.OrdinalIgnoreCase))
            {
                // Selects documents whose ftsize is zero. The parameter is a long (0L).
                return new XPCollection<elodmdocs>(
                    m_arcDbConnection.Session,
                    CriteriaOperator.Parse("ftsize = ?", 0L),
                    Array.Empty<SortProperty>());
            }

            // Status mode: a document matches when its thumbnail, preview or full-text status
            // shows either of the listed error states.
            CriteriaOperator thumbnailOperator = CriteriaOperator.Or(
                CriteriaOperator.Parse("thumbnailstatus = ?", (int)DocThumbnailStatus.SuccessWithErrors),
                CriteriaOperator.Parse("thumbnailstatus = ?", (int)DocThumbnailStatus.GenerationError));

            CriteriaOperator previewOperator = CriteriaOperator.Or(
                CriteriaOperator.Parse("previewstatus = ?", (int)DocPreviewStatus.SuccessWithErrors),
                CriteriaOperator.Parse("previewstatus = ?", (int)DocPreviewStatus.GenerationError));

            CriteriaOperator ftOperator = CriteriaOperator.Or(
                CriteriaOperator.Parse("ftstatus = ?", (int)DocFTStatus.FTIndexError),
                CriteriaOperator.Parse("ftstatus = ?", (int)DocFTStatus.FileNotFound));

            CriteriaOperator combined = CriteriaOperator.Or(thumbnailOperator, previewOperator, ftOperator);
            // Unlike the other modes, no sort argument is passed here.
            return new XPCollection<elodmdocs>(m_arcDbConnection.Session, combined);
        }

        public string FindFirstSord(string indexFieldName, string indexData, string maskName)
        {
            var foption = new ELOFindOptions();
            foption.MaskID = maskName;
            foption.SetKeyCriteria(indexFieldName, indexData);

            // Returns the GUID of the first node found, or an empty string when there is none. The
            // result is disposed in either case.
            using (ELOFindResult result = FindFirstSords(foption))
            {
                if (result.Nodes.Count > 0) return result.Nodes[0].GUID;
            }
            return "";
        }

        public override string GetArcName()
        {
            // The name is cached after the first successful read of object 1's objshort. If that
            // object is missing, the name stays empty and is read again on the next call.
            if (string.IsNullOrEmpty(m_arcName))
            {
                Session s = m_arcDbConnection;
                objekte obj = s.GetObjectByKey<objekte>(1);
                if (obj != null)
                {
                    m_arcName = obj.objshort;
                }
            }
            return m_arcName;
        }




        /// <summary>
        /// Reads or creates a named counter in the user database. A new counter is saved with value
        /// 1 and returns 1, even when increment is true. For an existing counter at 5, increment
        /// true saves and returns 6, and false returns 5.
        /// </summary>
        public int GetCounter(string name, bool increment)
        {

            int counter = 0;
            Session s = m_userDbConnection.Session;
            var op = CriteriaOperator.Parse("counter = ?", name);
            countinfo item = s.FindObject<countinfo>(op);
            if (item == null)
            {
                item = new countinfo(s);
                item.counterid = 1;
                item.counter = name;
                counter = item.counterid;
                item.Save();
            }
            else
            {
                counter = item.counterid;
                if (increment)
                {
                    item.counterid += 1;
                    counter = item.counterid;
                    item.Save();
                }
            }
            return counter;
        }

        public string[] GetCounterNames()
        {
            var result = new List<string>();
            // Names come back in the collection's load order.
            var counter = new XPCollection<countinfo>(m_userDbConnection);
            foreach (countinfo item in counter)
            {
                result.Add(item.counter);
            }
            return result.ToArray();
        }

        public ELOColorList GetColorList()
        {
            return GetColorList(false);
        }

        public ELOColorList GetColorList(bool bLock)
        {
            ELOColorList clist = new ELOColorList();
            // Only rows with colorstatus 0 are listed; colorno, colorname and colorid become the
            // ID, Name and RGB of each entry.
            XPCollection<elocolor> colors = new XPCollection<elocolor>(m_arcDbConnection, CriteriaOperator.Parse("colorstatus = 0"));


            foreach (var item in colors)
            {
                ELOColor col = new ELOColor();
                col.ID = item.colorno;
                col.Name = item.colorname;
                col.RGB = item.colorid;
                clist.Add(col);
            }
            return clist;
        }

        public int GetLastDocId()
        {
            int rc = -1;
            // Evaluates Max(docid) on the server, and gives -1 when the table is empty and Max
            // returns null.
            object lastDocId = m_arcDbConnection.Session.Evaluate(typeof(elodmdocs), CriteriaOperator.Parse("Max(docid)"), null);
            if (lastDocId != null)
                rc = Convert.ToInt32(lastDocId);
            return rc;
        }

        public string GetLicenseeName()
        {
            return "UNKNOWN";
        }

        public string GetTicketNumber()
        {
            return "INVALID";
        }

        public Dictionary<string, string> GetTranslations(IList<string> keyNames, string lang = null)
        {
            // The language index selects a translations property name, and the value is then read
            // by reflection for each row.
            var languageIndex = ResolveTranslationLanguageIndex(lang);
            var languagePropertyName = GetTranslationLanguagePropertyName(languageIndex);
            // Keys are compared ignoring case under the current culture. Keys that differ only by
            // case collapse into one, and the last row read wins.
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            var op = CriteriaOperator.Parse("trankey IN (?)", keyNames.ToArray());
            XPCollection<translations> collection = new XPCollection<translations>(m_arcDbConnection.Session, op);
            var languageProperty = typeof(translations).GetProperty(languagePropertyName);
            foreach (translations t in collection)
            {
                string key = t.trankey;
                string val = (string)languageProperty.GetValue(t);
                // Empty values are left out, so a missing key and an empty translation look the
                // same to the caller.
                if (!string.IsNullOrEmpty(val))
                {
                    result[key] = val;
                }
            }
            return result;
        }

        public string ExportTranslationsToJson(string packageName = null, bool includeEmptyTranslations = false)
        {
            var session = m_arcDbConnection?.Session;
            if (session == null)
            {
                throw new InvalidOperationException("Archive database session is not available.");
            }

            XPCollection<translations> collection;
            // A blank package name exports all translations; otherwise only rows whose pack equals
            // packageName are exported.
            if (string.IsNullOrWhiteSpace(packageName))
            {
                collection = new XPCollection<translations>(session);
            }
            else
            {
                var filter = CriteriaOperator.Parse("pack = ?", packageName);
                collection = new XPCollection<translations>(session, filter);
            }

            // Rows with empty texts are handled according to includeEmptyTranslations, and the
            // result is serialized as indented JSON.
            var translationsData = BuildTranslationJsonRoot(collection.Cast<translations>(), includeEmptyTranslations);
            return JsonConvert.SerializeObject(translationsData, Formatting.Indented);
        }

    }
}
