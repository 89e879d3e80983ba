/*
 * Sets up the shared fixture for the test classes: a fresh test database, a config whose archive
 * and access manager connection strings and document base path all point at it, and a wrapper that
 * runs Init and then Login as the administrator. NewConfig lets tests open further wrappers on the
 * same database as other users, and Dispose releases the wrapper before the database.
 */
using System;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>A new repository in a fresh database, opened as a caller does: Init, then Login as the seeded administrator.</summary>
    public sealed class Repository : IDisposable
    {
        public const string AdminPassword = "elo";
        public TestDatabase Database { get; } = new TestDatabase();
        public ELOIXConfigXpo Config { get; }
        public ELOIXWrapperXpo IX { get; }

        public Repository()
        {
            Config = NewConfig("Administrator", AdminPassword);
            IX = new ELOIXWrapperXpo(Config);
            // Init comes first because Login checks the administrator that Init seeds.
            IX.Init();
            IX.Login();
        }

        public ELOIXConfigXpo NewConfig(string userName, string password) => new ELOIXConfigXpo
        {
            ConnectionStringArchive = Database.ConnectionString,
            ConnectionStringAccessManager = Database.ConnectionString,
            ArcName = "TestRepository",
            DocBasePath = Database.DocBasePath,
            UserName = userName,
            Password = password,
        };

        public void Dispose()
        {
            IX.Dispose();
            Database.Dispose();
        }
    }
}
