/*
 * Wires an XPO-backed repository wrapper to its databases and serves reads and writes against the
 * archive session. The constructor reads optional switches from the configuration. Init then opens
 * the user-manager session and, when an archive connection string exists, opens the archive
 * session and bootstraps its schema, seed data and sequences. Most other methods query or change
 * `m_arcDbConnection.Session`, so Init or InitArchive must have run first. The rest covers
 * translation JSON export, cached document paths, minute-count dates, flow configuration rows,
 * cached group ids for the active user, cross links, and soft or final deletion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using DevExpress.Xpo;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Scripting;
using DevExpress.Data.Filtering;
using System.Text;

using configurations = Belveza.Runtime.Wrappers.ELO.Xpo.configurations;
using objkeys = Belveza.Runtime.Wrappers.ELO.Xpo.objkeys;
using relation = Belveza.Runtime.Wrappers.ELO.Xpo.relation;
using objlinks = Belveza.Runtime.Wrappers.ELO.Xpo.objlinks;
using objekte = Belveza.Runtime.Wrappers.ELO.Xpo.objekte;
using docmasks = Belveza.Runtime.Wrappers.ELO.Xpo.docmasks;
using translations = Belveza.Runtime.Wrappers.ELO.Xpo.translations;
using dochistory = Belveza.Runtime.Wrappers.ELO.Xpo.dochistory;
using elodmpath = Belveza.Runtime.Wrappers.ELO.Xpo.elodmpath;
using System.Reflection;
using ISDA.Data.Xpo;
using DevExpress.Xpo.DB;
using Belveza.Runtime.Wrappers.ELO.Xpo.eloam;

using Point = System.Drawing.Point;
using Belveza.Runtime.Wrappers.ECM.Flows;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using BCrypt.Net;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        #region Custom Types

        /// <summary>
        /// Finds a public instance property by exact, case-sensitive name and assigns the string to
        /// it. An unknown name returns without doing anything, so a misspelt column is silently
        /// ignored rather than raising.
        /// </summary>
        private static void SetTranslationPropertyValue(translations translation, string propertyName, string value)
        {
            System.Reflection.PropertyInfo property = typeof(translations).GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (property == null) return;
            property.SetValue(translation, value, null);
        }

        /// <summary>
        /// Turns one translation row into a JSON entry by walking every language column index and
        /// mapping the resolved language name to that column's value. Blank or whitespace values
        /// are dropped unless includeEmptyTranslations is set.
        /// </summary>
        private TranslationJsonEntry BuildTranslationJsonEntry(translations translation, bool includeEmptyTranslations)
        {
            // The keys ignore case, so two columns whose resolved names differ only in case share
            // one slot; the later column index overwrites the earlier one.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < TranslationLanguageColumnCount; i++)
            {
                string propertyName = GetTranslationLanguagePropertyName(i);
                string value = GetTranslationPropertyValue(translation, propertyName);
                if (includeEmptyTranslations || !string.IsNullOrWhiteSpace(value))
                {
                    values[ResolveTranslationLanguageName(i)] = value;
                }
            }

            return new TranslationJsonEntry
            {
                Guid = translation.guid,
                Key = translation.trankey,
                Package = translation.pack,
                Level = translation.tlevel,
                Status = translation.status,
                Values = values
            };
        }

        /// <summary>
        /// Looks up a translation row by its key. A null, empty or whitespace key throws before any
        /// query runs.
        /// </summary>
        private translations FindTranslationByKey(Session session, string translationKey)
        {
            if (string.IsNullOrWhiteSpace(translationKey)) throw new ArgumentException("Translation key must not be empty.", "translationKey");
            XPCollection<translations> translationCollection = new XPCollection<translations>(session, CriteriaOperator.Parse("trankey = ?", translationKey));
            // Returns null when no row matches; if several rows share the key, only the first one
            // the collection yields is used.
            return translationCollection.FirstOrDefault();
        }

        /// <summary>
        /// Builds the export root. Languages lists every column's name in column order, whether or
        /// not any entry has values for it. Entries are sorted by package, then by key, so two
        /// exports of the same data list them in the same order.
        /// </summary>
        private TranslationJsonRoot BuildTranslationJsonRoot(IEnumerable<translations> translationRecords, bool includeEmptyTranslations)
        {
            return new TranslationJsonRoot
            {
                ExportedAtUtc = DateTime.UtcNow,
                Languages = Enumerable.Range(0, TranslationLanguageColumnCount).Select(ResolveTranslationLanguageName).ToArray(),
                Entries = translationRecords
                    .OrderBy(x => x.pack)
                    .ThenBy(x => x.trankey)
                    .Select(x => BuildTranslationJsonEntry(x, includeEmptyTranslations))
                    .ToList()
            };
        }

        /// <summary>
        /// Maps a path id to a concrete storage folder through a per-instance cache. The first call
        /// for an id loads the path row from the archive session and caches the entry built from
        /// whatever the lookup returned; later calls with that id never touch the database.
        /// </summary>
        private string resolveDocPath(int pathid, GetDocumentPathFlags flags = GetDocumentPathFlags.Default)
        {
            string resolvedPath = null;

            DocPathCacheEntry docPaths = null;
            if (m_docPathCache.ContainsKey(pathid))
            {
                docPaths = m_docPathCache[pathid];
            }
            else
            {
                elodmpath docPath = m_arcDbConnection.Session.GetObjectByKey<elodmpath>(pathid);
                docPaths = new DocPathCacheEntry(docPath);
                m_docPathCache.Add(pathid, docPaths);
            }

            // When several flags are combined, the first matching branch wins: Preview, then
            // Thumbnail, then FullText. With no flag, or Default only, the plain document path is
            // returned.
            if (flags.HasFlag(GetDocumentPathFlags.Preview))
                resolvedPath = docPaths.PreviewPath;
            else if (flags.HasFlag(GetDocumentPathFlags.Thumbnail))
                resolvedPath = docPaths.ThumbnailPath;
            else if (flags.HasFlag(GetDocumentPathFlags.FullText))
                resolvedPath = docPaths.FullTextPath;
            else
                resolvedPath = docPaths.DocPath;

            return resolvedPath;
        }

        /// <summary>
        /// Encodes the current local time as whole minutes since the fixed base moment. The cast
        /// drops the fraction, so a moment 90 seconds after the base yields 1.
        /// </summary>
        private int getCurrentEloDate()
        {
            DateTime offsetStart = new DateTime(1899, 12, 30, 0, 0, 0);
            DateTime current = DateTime.Now;

            return (int)(current - offsetStart).TotalMinutes;
        }

        /// <summary>
        /// Reverses the minute encoding by adding the minutes to the same base. For example, 1440
        /// gives exactly one day after the base. A round trip through getCurrentEloDate loses the
        /// seconds.
        /// </summary>
        private DateTime getEloDate(int val)
        {
            DateTime offsetStart = new DateTime(1899, 12, 30, 0, 0, 0);

            return offsetStart.AddMinutes(val);
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Options are loaded before the optional Init call, so Init(true) already sees the
        /// SeedBehaviour configured through OtherParameters.
        /// </summary>
        public ELOIXWrapperXpo(IELOIXConfig ixConfig, bool forceInit = false)
        {
            m_ixConfig = ixConfig;
            LoadCustomOptions();

            if (forceInit)
            {
                Init(true);
            }
        }

        /// <summary>
        /// Reads three optional switches from the configuration's extra parameters. A missing key
        /// or a value that fails to parse leaves the field at its previous value.
        /// </summary>
        private void LoadCustomOptions()
        {
            if (m_ixConfig?.OtherParameters == null) return;

            string emitValue;
            bool emit;
            // bool.TryParse accepts "true" and "false" in any case; values such as "1" or "yes"
            // are rejected and leave the flag unchanged.
            if (m_ixConfig.OtherParameters.TryGetValue("EmptValueObjKeysRows", out emitValue) && bool.TryParse(emitValue, out emit))
            {
                m_emitEmptyValueObjKeysRows = emit;
            }

            string strictValue;
            bool strict;
            if (m_ixConfig.OtherParameters.TryGetValue("KeyStrictMode", out strictValue) && bool.TryParse(strictValue, out strict))
            {
                m_keyStrictMode = strict;
            }

            string seedBehaviourValue;
            SeedBehaviour seedBehaviour;
            // The enum parse ignores case and, like any Enum.TryParse, also accepts numeric
            // strings.
            if (m_ixConfig.OtherParameters.TryGetValue("SeedBehaviour", out seedBehaviourValue) && Enum.TryParse(seedBehaviourValue, true, out seedBehaviour))
            {
                m_seedBehaviour = seedBehaviour;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// true uses the configured seed behaviour; false forces SeedBehaviour.None, which skips
        /// creating system users and seed data.
        /// </summary>
        public void Init(bool initInitialSeed = true)
        {
            Init(initInitialSeed ? m_seedBehaviour : SeedBehaviour.None);
        }

        /// <summary>
        /// Registers the history-to-version mapping, then opens the user session and, if
        /// configured, the archive. InitLanguages runs last, whichever config type was given.
        /// </summary>
        public void Init(SeedBehaviour seedBehaviour)
        {
            // Maps dochistory columns onto ELODocVersion properties by name, so a renamed column
            // on either side breaks the copy silently. Each call to Init adds the mapping again.
            m_typeMappings.Add(new XpoTypeMapping
            {
                SourceType = typeof(dochistory),
                DestType = typeof(ELODocVersion),
                PropertyMappings = new Dictionary<string, string>
                {
                    { "histcomment", "Comment" },
                    { "histversion", "Version" },
                    { "docmd5", "DocumentMD5" },
                    { "docguid", "GUID" }
                }
            });

            string userConnectionString = null;
            string archiveConnectionString = null;
            SchemaUpdateMode schemaUpdate = SchemaUpdateMode.None;

            // The Xpo config is tested first, so it is the only branch that supplies an archive
            // connection string and a schema update mode.
            if (m_ixConfig is ELOIXConfigXpo)
            {
                userConnectionString = ((ELOIXConfigXpo)m_ixConfig).ConnectionStringAccessManager;
                archiveConnectionString = ((ELOIXConfigXpo)m_ixConfig).ConnectionStringArchive;
                schemaUpdate = ((ELOIXConfigXpo)m_ixConfig).SchemaUpdate;
            }

            else if (m_ixConfig is ELOIXConfig)
            {
                // For a plain config, the index server URL field doubles as the user connection
                // string, and the archive string stays null, so InitArchive is never reached from
                // here.
                userConnectionString = m_ixConfig.IndexServerURL;
            }

            // init usermanager connection
            m_userDbConnection = XpoHelper.GetSessionHandle(userConnectionString, ConnectionHelper.GetPersistentTypes(), schemaUpdate);
            // Loads the system resource entries through the static lookup, passing null.
            m_systemData = ELODatabaseResourceEntry.GetEntries(null);
            // System users are created only when seeding is enabled, and only after the user
            // session exists, since they are written through it.
            if (seedBehaviour != SeedBehaviour.None) EnsureSystemUsers();

            // init archive connection
            if (!string.IsNullOrEmpty(archiveConnectionString))
            {
                InitArchive(seedBehaviour);
            }
            InitLanguages();
        }

        /// <summary>
        /// Bootstraps with the seed behaviour read from configuration; callers can pass false to
        /// skip schema and seed work and only rebuild the in-memory state.
        /// </summary>
        protected void InitArchive(bool ensureArchiveBootstrap = true)
        {
            InitArchive(m_seedBehaviour, ensureArchiveBootstrap);
        }

        /// <summary>
        /// Always runs the full bootstrap, using the seed behaviour the caller chose instead of the
        /// configured one.
        /// </summary>
        protected void InitArchive(SeedBehaviour seedBehaviour)
        {
            InitArchive(seedBehaviour, true);
        }

        /// <summary>
        /// Returns the shared persistent type list plus objlinks. The Contains check keeps objlinks
        /// from appearing twice if the shared list already has it.
        /// </summary>
        private static Type[] GetArchivePersistentTypes()
        {
            List<Type> persistentTypes = new List<Type>(ConnectionHelper.GetPersistentTypes());
            if (!persistentTypes.Contains(typeof(Belveza.Runtime.Wrappers.ELO.Xpo.objlinks)))
            {
                persistentTypes.Add(typeof(Belveza.Runtime.Wrappers.ELO.Xpo.objlinks));
            }

            return persistentTypes.ToArray();
        }

        /// <summary>
        /// Resets per-archive state, then connects, bootstraps and warms metadata caches. Bootstrap
        /// order matters: the sord type schema is ensured before the sord types are read, and maps,
        /// tables and paths come before the masks and objects that may refer to them.
        /// </summary>
        protected void InitArchive(SeedBehaviour seedBehaviour, bool ensureArchiveBootstrap)
        {
            // init script manager
            m_scriptManager = new ELOScriptManager(this);
            // The script manager and mask cache are rebuilt on every call and hold a reference
            // back to this wrapper.
            m_docMaskCache = new Belveza.Runtime.Wrappers.ELOIndexServerBS.ELODocMaskCache(this);

            // reset system members
            m_systemMaskLines.Clear();

            m_systemMaskLines.Add(51, new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine
            {
                Index = 51,
                Name = "ELO_FNAME",
                SystemLine = true
            });
            m_systemMaskLines.Add(52, new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine
            {
                Index = 52,
                Name = "ELO_XLINK",
                SystemLine = true
            });
            m_systemMaskLines.Add(53, new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine
            {
                Index = 53,
                Name = "MAINSCALE",
                SystemLine = true
            });
            m_systemMaskLines.Add(54, new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine
            {
                Index = 54,
                Name = "ELO_PERSONALDATA_UID",
                SystemLine = true
            });
            m_systemMaskLines.Add(55, new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELODocMaskLine
            {
                Index = 55,
                Name = "ELO_PERSONALDATA_DELETEAT",
                SystemLine = true
            });

            // create archive connection
            if (m_arcDbConnection == null)
            {
                // An existing archive session is reused. Only an Xpo config can open a new one;
                // for any other config the bootstrap below is skipped and only the caches are
                // warmed.
                if (m_ixConfig is ELOIXConfigXpo)
                {
                    ELOIXConfigXpo config = (ELOIXConfigXpo)m_ixConfig;
                    m_arcDbConnection = XpoHelper.GetSessionHandle(config.ConnectionStringArchive, GetArchivePersistentTypes(), config.SchemaUpdate);
                }
            }

            // create default maps
            if (m_arcDbConnection != null)
            {
                if (ensureArchiveBootstrap)
                {
                    EnsureSordTypeSchema();
                    m_sordTypes = GetSordTypes();

                    var isNewArchive = false;

                    // gen repo user
                    var currentRepoName = GetArcName();
                    // An archive without a stored name is treated as new. The name comes from the
                    // config's ArcName, or falls back to "Repository1", and is written back at
                    // once so later calls find it.
                    if (string.IsNullOrEmpty(currentRepoName))
                    {
                        ELOIXConfigXpo config = m_ixConfig as ELOIXConfigXpo;
                        if (config != null) currentRepoName = config.ArcName;
                        if (string.IsNullOrEmpty(currentRepoName)) currentRepoName = "Repository1";
                        SetArcName(currentRepoName);
                        isNewArchive = true;
                    }

                    var masksCreated = 0;
                    var objectsCreated = 0;

                    try
                    {
                        EnsureSystemMaps();
                        EnsureAdditionalTables();
                        EnsureDocumentPaths();
                        // Both counters keep the value they had when an ignored exception cut the
                        // block short. Everything after the failing step is skipped, but the code
                        // below still runs.
                        masksCreated = EnsureSystemMasks(seedBehaviour);
                        objectsCreated = EnsureSystemObjects();
                        EnsureSeedData(seedBehaviour);
                    }
                    catch (Exception ex) when (ShouldIgnoreArchiveBootstrapException(ex))
                    {
                    }

                    // Sequences are dropped and recreated only when masks or objects were just
                    // created, or the archive is new. A normal restart against an existing archive
                    // leaves them alone.
                    if ((masksCreated > 0 || objectsCreated > 0) | isNewArchive)
                    {
                        try
                        {
                            m_arcDbConnection.Connection.DropSequences(null);
                            m_arcDbConnection.Connection.CreateSequences(true, m_additionalSequenceNames);
                        }
                        catch (Exception ex) when (ShouldIgnoreSequenceInitializationException(ex))
                        {
                        }
                    }

                    try
                    {
                        // Runs on every bootstrapped start, whatever the branch above did, so
                        // missing sequences are still ensured when the drop and create step was
                        // skipped.
                        EnsureArchiveSequences();
                    }
                    catch (Exception ex) when (ShouldIgnoreSequenceInitializationException(ex))
                    {
                    }
                }
            }

            // Runs even when no archive session exists, as the last step of every InitArchive
            // path.
            WarmPersistentMetadataCaches();
        }

        /// <summary>
        /// Disposes the archive session, then the user session. Nulling each field makes a second
        /// Dispose call a no-op.
        /// </summary>
        public void Dispose()
        {
            if (m_arcDbConnection != null)
            {
                m_arcDbConnection.Dispose();
                m_arcDbConnection = null;
            }

            if (m_userDbConnection != null)
            {
                m_userDbConnection.Dispose();
                m_userDbConnection = null;
            }
        }

        #endregion

        #region Properties
        public EditInfoZ EditInfoZ
        {
            get
            {
                return m_editInfoZ;
            }
            set
            {
                m_editInfoZ = value;
            }
        }

        /// <summary>
        /// Null until an archive session has been opened, and again after Dispose.
        /// </summary>
        public XpoSessionHandle ArcDbConnection
        {
            get
            {
                return m_arcDbConnection;
            }
        }

        public XpoSessionHandle UserDbConnection
        {
            get
            {
                return m_userDbConnection;
            }
        }

        /// <summary>
        /// Reads the flow icons from configuration rows whose component is "flows_icons" and key is
        /// "icon-data". The group column is the icon id. A null list returns every icon; a given
        /// list keeps only rows whose group is in it.
        /// </summary>
        public Dictionary<string, byte[]> GetFlowsIcons(string[] iconIdList = null)
        {
            Dictionary<string, byte[]> iconDictionary = new Dictionary<string, byte[]>();

            CriteriaOperator componentCond = CriteriaOperator.Parse("cfgcomponent = ?", "flows_icons");
            CriteriaOperator keyCond = CriteriaOperator.Parse("cfgkey = ?", "icon-data");
            CriteriaOperator mainCond = CriteriaOperator.And(componentCond, keyCond);


            if (iconIdList != null)
            {
                InOperator iconIDCond = new InOperator("cfggroup", iconIdList);
                mainCond = CriteriaOperator.And(mainCond, iconIDCond);
            }


            XPCollection<Belveza.Runtime.Wrappers.ELO.Xpo.configurations> iconsColl = new XPCollection<configurations>(m_arcDbConnection.Session, mainCond);
            foreach (configurations cfg in iconsColl)
            {
                string iconBase64String = GetConfigurationValue(cfg);
                // Only values wrapped in double quotes, as a JSON string literal would be, are
                // decoded after the quotes are stripped. Other values are skipped. Invalid Base64
                // inside the quotes throws a FormatException and aborts the whole call.
                if (!string.IsNullOrEmpty(iconBase64String) && iconBase64String.StartsWith("\"") && iconBase64String.EndsWith("\""))
                {
                    iconBase64String = iconBase64String.Substring(1, iconBase64String.Length - 2);
                    var rawBytes = Convert.FromBase64String(iconBase64String);
                    // The indexer assignment means a duplicate group id keeps the last row read
                    // instead of throwing.
                    iconDictionary[cfg.cfggroup] = rawBytes;
                }
            }

            return iconDictionary;
        }

        /// <summary>
        /// Scans every "flows" configuration row and keeps those whose text contains "clientInfo",
        /// parsing each as a trigger. It is a plain substring test, so the marker anywhere in the
        /// JSON qualifies the row.
        /// </summary>
        public IList<FlowsTriggerClass> GetManualTriggerFlows()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<FlowsTriggerClass> triggerClassList = new List<FlowsTriggerClass>();

            CriteriaOperator componentCond = CriteriaOperator.Parse("cfgcomponent = ?", "flows");
            XPCollection<configurations> triggersColl = new XPCollection<configurations>(m_arcDbConnection.Session, componentCond);
            foreach (configurations cfg in triggersColl)
            {
                string triggerData = GetConfigurationValue(cfg);
                if (!string.IsNullOrEmpty(triggerData))
                {
                    if (triggerData.Contains("clientInfo")) // It is a client trigger
                    {
                        FlowsTriggerClass triggerData_Flows = FlowsTriggerClass.FromJson(triggerData);
                        triggerClassList.Add(triggerData_Flows);
                    }
                }
            }

            sw.Stop();
            return triggerClassList;
        }

        /// <summary>
        /// Prefers the text column. An empty text value falls back to the blob decoded as UTF-8,
        /// and null results only when both are empty.
        /// </summary>
        private static string GetConfigurationValue(configurations config)
        {
            if (config == null) return null;
            if (!string.IsNullOrEmpty(config.cfgvalue)) return config.cfgvalue;
            if (config.cfgvalueblob != null && config.cfgvalueblob.Length > 0) return Encoding.UTF8.GetString(config.cfgvalueblob);
            return null;
        }

        /// <summary>
        /// Requires an Xpo config with an archive connection string. It bypasses the XPO session
        /// and has the repository open its own provider connection built from that string.
        /// </summary>
        public IReadOnlyList<ELOFlowTileInfo> GetAvailableFlowTiles()
        {
            var config = m_ixConfig as ELOIXConfigXpo;
            if (config == null || string.IsNullOrWhiteSpace(config.ConnectionStringArchive)) throw new InvalidOperationException("Archive connection string is not configured.");

            return ELOFlowClientTriggerRepository.LoadAvailableTiles(XpoHelper.GetProviderConnectionString(config.ConnectionStringArchive));
        }

        /// <summary>
        /// Same precondition and connection path as GetAvailableFlowTiles, filtered to one client
        /// id.
        /// </summary>
        public ELOClientFlowTriggerSet GetClientFlowTriggers(Guid clientId)
        {
            var config = m_ixConfig as ELOIXConfigXpo;
            if (config == null || string.IsNullOrWhiteSpace(config.ConnectionStringArchive)) throw new InvalidOperationException("Archive connection string is not configured.");

            return ELOFlowClientTriggerRepository.LoadClientTriggerSet(XpoHelper.GetProviderConnectionString(config.ConnectionStringArchive), clientId);
        }

        public int ActiveUserId
        {
            get
            {
                return m_activeUserId;
            }
        }

        /// <summary>
        /// Caches the group ids per active user. The cache is reused only while its recorded owner
        /// equals the current user id, so switching users forces a reload.
        /// </summary>
        public int[] GetActiveUserGroupIds()
        {
            if (m_cachedActiveUserGroupIds != null && m_cachedActiveUserGroupIdOwner == m_activeUserId)
            {
                return m_cachedActiveUserGroupIds;
            }

            // Without a user session, the result is just the fixed id 9999, and it is cached like
            // a real result.
            if (m_userDbConnection == null || m_userDbConnection.Session == null)
            {
                m_cachedActiveUserGroupIdOwner = m_activeUserId;
                m_cachedActiveUserGroupIds = new int[] { 9999 };
                return m_cachedActiveUserGroupIds;
            }

            try
            {
                XPCollection<userrel> mlist = new XPCollection<userrel>(
                    m_userDbConnection.Session,
                    CriteriaOperator.Parse("CompoundKey1.userid = ?", m_activeUserId));

                // Collects the parent ids from membership rows of the active user and appends
                // 9999. Distinct removes repeats, so a user in groups 3 and 5 gets {3, 5, 9999}.
                List<int> rvList = mlist.Cast<userrel>()
                    .Select(r => r.CompoundKey1.parentid)
                    .ToList();
                rvList.Add(9999);
                m_cachedActiveUserGroupIdOwner = m_activeUserId;
                m_cachedActiveUserGroupIds = rvList.Distinct().ToArray();
                return m_cachedActiveUserGroupIds;
            }
            catch
            {
                m_cachedActiveUserGroupIdOwner = m_activeUserId;
                m_cachedActiveUserGroupIds = new int[] { 9999 };
                return m_cachedActiveUserGroupIds;
            }
        }

        public IELOIXConfig Config
        {
            get
            {
                return m_ixConfig;
            }
        }

        public ELODocMaskCache MaskCache
        {
            get
            {
                return m_docMaskCache;
            }
        }

        public ELOScriptManager ScriptManager
        {
            get
            {
                return m_scriptManager;
            }
        }

        /// <summary>
        /// Created lazily on first read. The version is fetched once and reused for the lifetime of
        /// the wrapper.
        /// </summary>
        public ELOServerInfo ServerInfo
        {
            get
            {
                if (m_serverInfo == null)
                {
                    m_serverInfo = new ELOServerInfo();

                    m_serverInfo.InnerInfo.version = GetIXVersion();
                }

                return m_serverInfo;
            }
        }

        /// <summary>
        /// A fixed set of capability flags; it does not depend on configuration or on the archive
        /// contents.
        /// </summary>
        public StoreCapabilities StoreCapabilities
        {
            get
            {
                return Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.Keywords |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.MultipleVersions |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.Reminders |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.Notes |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.Transitions |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.QuickLinks |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.Checkout |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.ObjectLocking |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.FulltextQueryMode |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.SDS |
                                         Belveza.Runtime.Wrappers.ELOIndexServerBS.StoreCapabilities.MultikeyOwn;
            }
        }

        /// <summary>
        /// Each read resolves the folder and creates it if it is missing. An unset path defaults to
        /// an IXWrapper folder under the temp directory.
        /// </summary>
        public string CachePath
        {
            get
            {
                string localCachePath = m_cachePath;
                string repoName = GetArcName();

                if (string.IsNullOrEmpty(localCachePath))
                {
                    localCachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IXWrapper\\{0}");
                }

                // bind specific path
                if (localCachePath.Contains("{0}"))
                {
                    localCachePath = string.Format(localCachePath, repoName);
                }

                if (!System.IO.Directory.Exists(localCachePath)) System.IO.Directory.CreateDirectory(localCachePath);

                return localCachePath;
            }
            set
            {
                m_cachePath = value;
            }
        }

        #endregion

        /// <summary>
        /// Decides whether an object key gets a database row. Null data never does. With the
        /// empty-value option on, any non-null data does. Otherwise at least one non-empty value is
        /// needed, so {"", null} is not persisted.
        /// </summary>
        private bool ShouldPersistObjKeyValue(ELOObjectKey objKey)
        {
            if (objKey?.Data == null)
            {
                return false;
            }

            if (m_emitEmptyValueObjKeysRows)
            {
                return true;
            }

            foreach (string value in objKey.Data)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return true;
                }
            }

            return false;
        }

        #region IELOIXWrapper Members

        #region Linkage Members
        public string[] CollectLinks(string objectId)
        {
            return CollectLinks(objectId, false);
        }

        /// <summary>
        /// Follows cross links of one object. Each ELO_XLINK value ending in "-" or "+" is paired
        /// with the key whose value carries the opposite sign, and that key's owner is returned.
        /// Values without either suffix are ignored.
        /// </summary>
        public string[] CollectLinks(string objectId, bool numericIDs)
        {
            List<string> linkedIds = new List<string>();

            objekte obj = getObjById(objectId, null);
            // Unknown ids throw instead of returning an empty array.
            if (obj == null) throw new ArgumentException("Invalid object with id " + objectId);

            string xLINK = "ELO_XLINK";

            // forward link entry
            CriteriaOperator crit = CriteriaOperator.Parse("CompoundKey1.parentid = ? And okeyname = ?", obj.objid, xLINK);
            XPCollection<objkeys> coll = new XPCollection<objkeys>(m_arcDbConnection.Session, crit);
            foreach (objkeys key in coll)
            {
                string val = key.okeydata;
                if (!string.IsNullOrEmpty(val))
                {
                    string linkBackIdGuid = null;


                    if (val.EndsWith("-"))
                    {
                        // Replace swaps every occurrence, not just the suffix, so "a-b-" is
                        // searched as "a+b+".
                        linkBackIdGuid = val.Replace('-', '+');
                    }
                    else if (val.EndsWith("+"))
                    {
                        linkBackIdGuid = val.Replace('+', '-');
                    }

                    if (!string.IsNullOrEmpty(linkBackIdGuid))
                    {
                        crit = CriteriaOperator.Parse("okeyname = ? And okeydata = ?", xLINK, linkBackIdGuid);
                        // Takes the first matching key. If none exists, the null-conditional
                        // yields null and the link is skipped.
                        objekte linked = m_arcDbConnection.Session.FindObject<objkeys>(crit)?.CompoundKey1.parentid;
                        // numericIDs selects the integer object id as text; otherwise the object's
                        // GUID string is returned.
                        if (linked != null) linkedIds.Add(numericIDs ? linked.objid.ToString() : linked.objguid);
                    }
                }
            }

            return linkedIds.ToArray();
        }

        #endregion

        #region Node & Document Creation

        public ELORepositoryNode CreateNode(string guidParent)
        {
            return CreateNode(guidParent, false);
        }

        /// <summary>
        /// Only builds an in-memory node owned by the active user; nothing here writes to the
        /// session. An empty parent means parent id 0, an integer string such as "42" sets
        /// ParentID, and any other text, such as a GUID, is kept as ParentGUID.
        /// </summary>
        public ELORepositoryNode CreateNode(string guidParent, bool localized)
        {
            ELORepositoryNode localNode = new Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects.ELORepositoryNode();

            if (string.IsNullOrEmpty(guidParent)) localNode.ParentID = 0;
            else
            {
                int parentID;
                if (int.TryParse(guidParent, out parentID))
                {
                    localNode.ParentID = parentID;
                }
                else localNode.ParentGUID = guidParent;
            }


            localNode.UserID = m_activeUserId;
            localNode.UserName = m_activeUserName;
            localNode.IXWrapper = this;

            return localNode;
        }

        /// <summary>
        /// Resolves the object id, then addresses the reminder from and to the active user, both on
        /// the wrapped reminder and on the outer object.
        /// </summary>
        public ELOReminder CreateReminder(string objectId)
        {
            int objId = GetSordID(objectId);
            var reminder = new ELOReminder(new EloixClient.IndexServer.Reminder
            {
                objId = objId,
            })
            { ObjectId = objId, SenderId = m_activeUserId, ReceiverId = m_activeUserId };

            return reminder;
        }

        #endregion

        #region Deletion

        /// <summary>
        /// Unknown ids throw before anything is changed.
        /// </summary>
        public void DeleteObject(string guidObject, bool deleteFinally = false)
        {
            Session session = m_arcDbConnection.Session;
            objekte obj = getObjById(guidObject, session);

            if (obj == null) throw new ArgumentException("Cannot find object " + guidObject);

            DeleteObjectEntity(session, obj, deleteFinally);
        }

        /// <summary>
        /// Final deletion removes the relation rows, then the object's key rows, then the object
        /// itself. Soft deletion only marks the relations and the object with status 1 and a
        /// minute-encoded delete date, and leaves the key rows in place.
        /// </summary>
        private void DeleteObjectEntity(Session session, objekte obj, bool deleteFinally)
        {
            // delete relation
            var crit = CriteriaOperator.Parse("CompoundKey1.objectid = ?", obj.objid);
            var rels = new XPCollection<relation>(session, crit);

            // ToArray takes a snapshot first, so deleting rows does not change the collection
            // while it is being walked.
            foreach (var rel in rels.Cast<relation>().ToArray())
            {
                if (deleteFinally)
                {
                    rel.Delete();
                }
                else
                {
                    rel.relstatus = 1;
                    rel.reldeletedate = getCurrentEloDate();
                    rel.Save();
                }
            }

            if (deleteFinally)
            {
                // delete child objkeys
                var crit2 = CriteriaOperator.Parse("CompoundKey1.parentid = ?", obj.objid);
                var keys = new XPCollection<objkeys>(session, crit2);
                foreach (var key in keys.Cast<objkeys>().ToArray())
                {
                    key.Delete();
                }
            }

            if (deleteFinally)
            {
                // delete object
                obj.Delete();
            }
            else
            {
                // delete object
                obj.objstatus = 1;
                // The delete date uses the same minute encoding as getEloDate, and the timestamp
                // is refreshed so the change registers as a modification.
                obj.deletedate = getCurrentEloDate();
                obj.deleteuser = m_activeUserId;
                obj.objtstamp = new ELOTimestamp().ToUTCTimestamp();
                obj.Save();
            }
        }

        /// <summary>
        /// Resolves the root object, then recurses from it with a fresh empty integer set for each
        /// top-level call. Unknown ids throw first.
        /// </summary>
        public void DeleteObjectRecursive(string guidObject, bool deleteFinally = false)
        {
            Session session = m_arcDbConnection.Session;
            objekte obj = getObjById(guidObject, session);

            if (obj == null) throw new ArgumentException("Cannot find object " + guidObject);

            DeleteObjectRecursiveInternal(obj, deleteFinally, new HashSet<int>());
        }

        #endregion

        #endregion
    }
}
