/*
 * Checks opening a repository through the shared fixture: what Init seeds and how Login sets the
 * active user with a password, with single sign-on and with a config handed to Login itself.
 * Further tests check that a second Init adds nothing, that archive names come from access manager
 * options, and that Logout ends admin rights. Several tests open their own wrappers on the
 * fixture's database and check rows directly with Database.Scalar.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Open a repository (Init, seed, Login).</summary>
    public class StartTests : IClassFixture<Repository>
    {
        private readonly Repository repo;

        public StartTests(Repository repo) => this.repo = repo;

        [Fact]
        public void InitSeedsAndLoginSetsTheActiveUser()
        {
            Assert.Equal("TestRepository", repo.IX.GetArcName());
            // TestObject is given a fixed id that Init is expected to have seeded.
            Assert.True(repo.IX.TestObject("(E10E1000-E100-E100-E100-E10E10E10E40)"));
            Assert.True(repo.IX.TestMask("Basic entry"));
            Assert.True(repo.IX.IsActiveUserAdmin());
            // A new node takes the active user's name, which shows that Login made the
            // administrator active.
            Assert.Equal("Administrator", repo.IX.CreateNode("1").UserName);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndLeavesNoUserActive()
        {
            using var ix = new ELOIXWrapperXpo(repo.NewConfig("Administrator", "wrong"));
            Assert.Throws<Exception>(() => ix.Login());
            // A refused Login leaves ActiveUserId at 0 and no admin rights.
            Assert.Equal(0, ix.ActiveUserId);
            Assert.False(ix.IsActiveUserAdmin());

            // With UseSSO and a null password, a known user name logs in, while an unknown name is
            // refused.
            var sso = repo.NewConfig("Administrator", null);
            sso.UseSSO = true;
            using var ssoIx = new ELOIXWrapperXpo(sso);
            ssoIx.Login();
            Assert.True(ssoIx.IsActiveUserAdmin());
            var unknown = repo.NewConfig("nobody", null);
            unknown.UseSSO = true;
            using (var unknownIx = new ELOIXWrapperXpo(unknown))
                Assert.Throws<Exception>(() => unknownIx.Login());

            // a wrapper made without a config takes the one Login is given
            using var later = new ELOIXWrapperXpo();
            later.Login(repo.NewConfig("Administrator", Repository.AdminPassword));
            Assert.Equal("Administrator", later.ActiveUserName);
        }

        [Fact]
        public void SeedOfAnotherAssemblyTakesItsDependentRowsAndListValues()
        {
            // GetEntries reads the seed resources of the test assembly, keyed by name; the flow
            // brings its node rows and the mask line brings its list of allowed mask ids.
            var entries = ELODatabaseResourceEntry.GetEntries(typeof(StartTests));
            ELOWorkflowDiagram flow = Assert.Single(entries["testFlows"].FilterObjects<ELOWorkflowDiagram>());
            Assert.Equal(new[] { "Start" }, flow.Nodes.Select(n => n.Name));
            Assert.Equal(new[] { "1", "2" }, Assert.Single(entries["testLines"].FilterObjects<ELODocMaskLine>()).AllowedMaskIdsForKeywordingRelation);
        }

        [Fact]
        public void SecondInitAddsNoSeedTwice()
        {
            // A second Init on the database the fixture already initialised must not duplicate the
            // administrator, the basic mask or the Administration folder.
            using (var ix = new ELOIXWrapperXpo(repo.NewConfig("Administrator", Repository.AdminPassword)))
                ix.Init();
            Assert.Equal(1, repo.Database.Scalar("select count(*) from userdata where username = 'Administrator'"));
            Assert.Equal(1, repo.Database.Scalar("select count(*) from docmasks where maskname = 'Basic entry'"));
            Assert.Equal(1, repo.Database.Scalar("select count(*) from objekte where objshort = 'Administration'"));
        }

        [Fact]
        public void ArchiveNamesComeFromTheAccessManagerAndLogoutEndsTheSession()
        {
            using var ix = new ELOIXWrapperXpo(repo.NewConfig("Administrator", Repository.AdminPassword));
            ix.Login();
            Assert.Empty(ix.GetArchiveNames());
            // "returning 1" gives Scalar a value to read; only the row at optid 3000 turns up as
            // an archive name.
            repo.Database.Scalar("insert into amoptions (instancename, optid, optval) values ('AM', 3000, 'Archive1'), ('AM', 3001, 'NotAName') returning 1");
            Assert.Equal(new[] { "Archive1" }, ix.GetArchiveNames());
            Assert.True(ix.IsActiveUserAdmin());
            ix.SetArcName("Other");
            // GetArcName reports the name last given to SetArcName.
            Assert.Equal("Other", ix.GetArcName());
            ix.SetArcName("TestRepository");
            ix.Logout();
            // After Logout the wrapper no longer reports admin rights.
            Assert.False(ix.IsActiveUserAdmin());
        }
    }
}
