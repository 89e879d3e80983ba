/*
 * Sets up XPO data access for the persistent classes in this namespace, all using one connection
 * string read from the application configuration. Connect installs a process-wide data layer in
 * XpoDefault, so it must run before any session that relies on the default layer is created. The
 * other methods return a provider or a data layer and leave that global state alone.
 */
using System;
using System.Configuration;
using System.Data.Common;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public static class ConnectionHelper
    {

        /// <summary>
        /// Lists every class that the thread-safe path in Connect registers. A persistent class
        /// missing from this list is unknown to the dictionary that Connect builds when threadSafe
        /// is true.
        /// </summary>
        private static Type[] persistentTypes = new Type[] { typeof(dochistory), typeof(docmasks), typeof(elocolor), typeof(elodmbackupprofile), typeof(elodmcrypt), typeof(elodmdocpath), typeof(elodmdocs), typeof(elodmopt), typeof(elodmpath), typeof(eloixopt), typeof(haftnotiz), typeof(masklines), typeof(objekte), typeof(objhistory), typeof(objkeys), typeof(profileopts), typeof(savedviews), typeof(relation), typeof(report), typeof(sordtype), typeof(swl), typeof(swlgrp), typeof(thesaurus), typeof(workflowactivedoc), typeof(workflowcompletiondoc), typeof(workflowhead), typeof(workflowtempl), typeof(publicdownloads), typeof(workflowhistory), typeof(package), typeof(wiedervorlage), typeof(mapdomain), typeof(packagelevel), typeof(notification), typeof(docmasklinetemplate), typeof(vtdocs), typeof(translations), typeof(aspectlines), typeof(aspectassoc), typeof(aspects), typeof(configurations), typeof(acl), typeof(acrpath), typeof(objhistkeys), typeof(fileinfo) };

        /// <summary>
        /// Returns a copy, so callers cannot replace or reorder entries in the shared static array.
        /// The Type objects themselves are shared, not copied.
        /// </summary>
        public static Type[] GetPersistentTypes()
        {
            Type[] lPersistentTypes = new Type[persistentTypes.Length];
            Array.Copy(persistentTypes, lPersistentTypes, persistentTypes.Length);
            return lPersistentTypes;
        }
        public static string ConnectionString
        {
            get
            {
                // If the named entry is missing, the indexer returns null and reading
                // ConnectionString throws a NullReferenceException.
                return ConfigurationManager.ConnectionStrings["dms-ix-004cashpoint_xpo"].ConnectionString;
            }
        }

        /// <summary>
        /// ThreadSafeDataLayer needs all its metadata loaded in advance, so the threadSafe branch
        /// fills a ReflectionDictionary from persistentTypes before building the layer. The other
        /// branch lets XpoDefault.GetDataLayer create a simple data layer.
        /// </summary>
        public static void Connect(AutoCreateOption autoCreateOption, bool threadSafe = false)
        {
            if (threadSafe)
            {
                var iDataStore = XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
                var dict = new ReflectionDictionary();
                dict.GetDataStoreSchema(persistentTypes);
                XpoDefault.DataLayer = new ThreadSafeDataLayer(dict, iDataStore);
            }
            else
            {
                XpoDefault.DataLayer = XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
            }
            // Clears the default session so it does not stay bound to a data layer that was just
            // replaced.
            XpoDefault.Session = null;
        }

        public static IDataStore GetConnectionProvider(AutoCreateOption autoCreateOption)
        {
            return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
        }
        /// <summary>
        /// The caller must dispose the objects returned in the out array when it is done with the
        /// store.
        /// </summary>
        public static IDataStore GetConnectionProvider(AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption, out objectsToDisposeOnDisconnect);
        }

        /// <summary>
        /// Builds a separate data layer for the caller and does not change XpoDefault.DataLayer.
        /// </summary>
        public static IDataLayer GetDataLayer(AutoCreateOption autoCreateOption)
        {
            return XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
        }
    }
} // namespace Belveza.Runtime.Wrappers.ELO.Xpo
