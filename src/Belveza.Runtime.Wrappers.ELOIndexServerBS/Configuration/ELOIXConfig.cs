using System;
using System.Collections.Generic;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration
{
    /// <summary>
    /// How a wrapper reaches a repository and who logs in.
    /// </summary>
    public interface IELOIXConfig
    {
        /// <summary>The Index Server's URL; a wrapper that reads the database directly takes it as the user database's connection string.</summary>
        string IndexServerURL { get; }
        string UserName { get; }
        string Password { get; }
        /// <summary>User to act for after logging in; empty for none.</summary>
        string RunAs { get; }
        /// <summary>Log in with the operating system's account: no password check.</summary>
        bool UseSSO { get; }
        /// <summary>Further options by name (e.g. SeedBehaviour, KeyStrictMode, EmptValueObjKeysRows).</summary>
        IDictionary<string, string> OtherParameters { get; }
    }

    public class ELOIXConfig : IELOIXConfig
    {
        public string IndexServerURL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string RunAs { get; set; }
        public bool UseSSO { get; set; }
        public IDictionary<string, string> OtherParameters { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Configuration of the XPO wrapper, which reads and writes the ELO databases directly.
    /// </summary>
    public class ELOIXConfigXpo : ELOIXConfig
    {
        /// <summary>XPO connection string of the repository database.</summary>
        public string ConnectionStringArchive { get; set; }
        /// <summary>XPO connection string of the access manager (users) database; may name the same database.</summary>
        public string ConnectionStringAccessManager { get; set; }
        public SchemaUpdateMode SchemaUpdate { get; set; } = SchemaUpdateMode.None;
        /// <summary>Name a new repository gets.</summary>
        public string ArcName { get; set; }
        /// <summary>Folder below which the default document paths are made when <see cref="DocPaths"/> is empty.</summary>
        public string DocBasePath { get; set; }
        /// <summary>Document paths (storage areas) the repository must have.</summary>
        public List<ELODocPath> DocPaths { get; set; } = new List<ELODocPath>();
    }
}
