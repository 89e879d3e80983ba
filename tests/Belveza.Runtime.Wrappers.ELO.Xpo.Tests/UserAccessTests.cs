/*
 * Tests users, groups, access rights and profiles through the fixture's administrator wrapper,
 * opening extra wrappers to see the repository as a given user. NewUser writes a user or group
 * with an optional password and group names, and NewFolder writes a top-level folder with an ACL
 * string of user ids and right letters. Users written here stay in the shared database for the
 * whole class, so each test uses names no other test uses.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Users and groups, access rights, user profiles.</summary>
    public class UserAccessTests : IClassFixture<Repository>
    {
        private readonly Repository repo;

        public UserAccessTests(Repository repo) => this.repo = repo;

        private ELOUserInfo NewUser(string name, string password = null, bool isGroup = false, params string[] groups)
        {
            // GroupListString takes group names, not ids; WriteUser sets the ID on the given
            // object, which callers read afterwards.
            var user = new ELOUserInfo { UserName = name, IsGroup = isGroup, GroupListString = groups };
            repo.IX.WriteUser(user, password);
            return user;
        }

        private string NewFolder(string name, string acl)
        {
            ELORepositoryNode folder = repo.IX.CreateNode("1");
            folder.ShortName = name;
            folder.ACL = acl;
            repo.IX.WriteNode(folder);
            return folder.GUID;
        }

        [Fact]
        public void MemberOfAGroupLogsInAndHasAccessFollowsTheAcl()
        {
            ELOUserInfo group = NewUser("Sales", isGroup: true);
            ELOUserInfo anna = NewUser("anna", "pw-anna", false, "Sales");
            ELOUserInfo bert = NewUser("bert", "pw-bert");
            // All three got distinct ids above 1, the id that belongs to Administrator.
            Assert.Equal(3, new[] { group.ID, anna.ID, bert.ID }.Where(id => id > 1).Distinct().Count());
            Assert.Equal("Administrator", repo.IX.LookupUserID(1));

            // The group gets read and list and user 1 gets every right; a '+' joins the two
            // entries.
            string salesFolder = NewFolder("Sales folder", $"{group.ID}RL+1RWDEL");
            string bertFolder = NewFolder("Bert folder", $"{bert.ID}RWL");

            using var ix = new ELOIXWrapperXpo(repo.NewConfig("anna", "pw-anna"));
            ix.Login();
            Assert.False(ix.IsActiveUserAdmin());
            // The member's group ids are the Sales group's id and 9999; Order makes the comparison
            // independent of the order they come in.
            Assert.Equal(new[] { group.ID, 9999 }.Order(), ix.GetActiveUserGroupIds().Order());

            // Rights come through group membership: read and list are granted by the group's
            // entry, and nothing more.
            ELOAccessResult own = ix.HasAccess(ix.GetUserInfo("anna"), salesFolder);
            Assert.True(own.ReadAccess && own.ListAccess);
            Assert.False(own.WriteAccess || own.DeleteAccess || own.EditDocAccess);

            // The array form returns one result per user, in input order: the member gets nothing
            // on the other folder, while the user named in its ACL gets read and write but not
            // delete.
            ELOAccessResult[] both = ix.HasAccess(new[] { ix.GetUserInfo("anna"), ix.GetUserInfo("bert") }, bertFolder);
            Assert.False(both[0].ReadAccess || both[0].ListAccess);
            Assert.True(both[1].ReadAccess && both[1].WriteAccess && !both[1].DeleteAccess);

            // ACL ids are read straight from the objekte table so they can be checked against
            // GetReadableAclIdsForActiveUser.
            long salesAcl = repo.Database.Scalar($"select aclid from objekte where objguid = '{salesFolder}'");
            long bertAcl = repo.Database.Scalar($"select aclid from objekte where objguid = '{bertFolder}'");
            int[] readable = ix.GetReadableAclIdsForActiveUser();
            Assert.Contains((int)salesAcl, readable);
            Assert.DoesNotContain((int)bertAcl, readable);

            ELOUserInfo support = NewUser("Support", isGroup: true);
            anna.GroupListString = new[] { "Support" };
            repo.IX.WriteUser(anna);
            // The cache is invalidated so that the open session sees the new group list, after
            // which the Sales folder is no longer readable.
            ix.InvalidateUserCache();
            Assert.Equal(new[] { support.ID, 9999 }.Order(), ix.GetActiveUserGroupIds().Order());
            Assert.False(ix.HasAccess(ix.GetUserInfo("anna"), salesFolder).ReadAccess);
        }

        [Fact]
        public void UsersAreWrittenFoundAndGetANewPassword()
        {
            ELOUserInfo carl = NewUser("carl", "first");
            Assert.True(carl.ID > 1);
            Assert.True(repo.IX.TestUser("carl") && repo.IX.TestUser(carl.Guid));
            // Lookup by name ignores case, so "Carl" finds the user stored as carl.
            Assert.Equal(carl.ID, repo.IX.LookupUserName("Carl"));
            Assert.Equal("carl", repo.IX.LookupUserID(carl.ID));
            // GetUserInfo also accepts the id written as a string.
            Assert.Equal("carl", repo.IX.GetUserInfo(carl.ID.ToString()).UserName);

            ELOUserInfo read = repo.IX.GetUserInfo("carl");
            read.Email = "carl@example.org";
            read.Postbox = "carl-box";
            repo.IX.WriteUser(read);
            // A freshly read user written back unchanged keeps the email and postbox, and still
            // occupies a single userdata row.
            repo.IX.WriteUser(repo.IX.GetUserInfo("carl")); // written back as read, nothing is lost
            Assert.Equal(("carl@example.org", "carl-box"), (repo.IX.GetUserInfo("carl").Email, repo.IX.GetUserInfo("carl").Postbox));
            Assert.Equal(1, repo.Database.Scalar("select count(*) from userdata where username = 'carl'"));

            Assert.Contains(repo.IX.GetUserInfos(), u => u.UserName == "Administrator");
            // Unknown names are left out of the result instead of causing a failure.
            Assert.Equal(new[] { "carl" }, repo.IX.GetUserInfos(new[] { "carl", "nobody" }, true).Select(u => u.UserName));

            // After the change only the new password logs in.
            repo.IX.SetUserPassword("carl", "second");
            using (var ix = new ELOIXWrapperXpo(repo.NewConfig("carl", "second")))
                ix.Login();
            using (var ix = new ELOIXWrapperXpo(repo.NewConfig("carl", "first")))
                Assert.Throws<Exception>(() => ix.Login());

            using (var ix = new ELOIXWrapperXpo(repo.NewConfig("carl", "second")))
            {
                ix.Login();
                // TryActivateUser switches the session to Administrator, which then has admin
                // rights.
                Assert.True(ix.TryActivateUser("Administrator"));
                Assert.True(ix.IsActiveUserAdmin());
            }
        }

        [Fact]
        public void AnUnknownUserIsNotFound()
        {
            // Each lookup reports an unknown user its own way: null, false, -1, an empty string or
            // an empty list; the password change throws Exception and the profile calls throw
            // ArgumentException.
            Assert.Null(repo.IX.GetUserInfo("nobody"));
            Assert.False(repo.IX.TestUser("nobody"));
            Assert.Equal(-1, repo.IX.LookupUserName("nobody"));
            Assert.Equal(string.Empty, repo.IX.LookupUserID(4711));
            Assert.Empty(repo.IX.GetUserInfos(new[] { "nobody" }));
            Assert.Throws<Exception>(() => repo.IX.SetUserPassword("nobody", "x"));
            Assert.Throws<ArgumentException>(() => repo.IX.DeleteUserProfile("nobody", true));
            Assert.Throws<ArgumentException>(() => repo.IX.DeleteUserProfile("nobody"));
            Assert.Throws<ArgumentException>(() => repo.IX.ReadUserProfile("nobody"));
        }

        [Fact]
        public void GroupMembersAreListedDirectlyOrThroughSubGroups()
        {
            ELOUserInfo outer = NewUser("Outer", isGroup: true);
            // Inner is itself a member of Outer, so Outer's direct members are Inner and one user,
            // and the recursive call adds Inner's own member.
            ELOUserInfo inner = NewUser("Inner", null, true, "Outer");
            NewUser("olga", "pw", false, "Outer");
            NewUser("ingo", "pw", false, "Inner");

            Assert.Equal(new[] { "Inner", "olga" }, repo.IX.GetGroupMembers("Outer").Select(u => u.UserName).OrderBy(n => n));
            // Ordinal order is needed here: it puts "Inner" before "ingo", which a culture
            // comparison would reverse.
            Assert.Equal(new[] { "Inner", "ingo", "olga" },
                repo.IX.GetGroupMembers(new[] { outer.ID.ToString() }, true).Select(u => u.UserName).OrderBy(n => n, StringComparer.Ordinal));
            // A group can also be named by its Guid.
            Assert.Equal(new[] { "ingo" }, repo.IX.GetGroupMembers(inner.Guid).Select(u => u.UserName));
        }

        [Fact]
        public void ProfilesAreWrittenReadAndDeleted()
        {
            NewUser("paula", "pw");
            repo.IX.WriteUserProfile(new ELOUserProfile(new UserProfile
            {
                userId = "paula",
                options = new[] { new KeyValue("Theme", "dark"), new KeyValue("Lang", "de") }
            }));
            ELOUserProfile profile = repo.IX.ReadUserProfile("paula");
            // The options come back as Lang then Theme, not in the order they were written.
            Assert.Equal(new[] { "Lang=de", "Theme=dark" }, profile.Options.Select(o => o.Key + "=" + o.Value));

            repo.IX.DeleteUserProfile("paula", true);
            // After the delete, reading still returns a profile, now with an empty option list.
            Assert.Empty(repo.IX.ReadUserProfile("paula").Options);

            // The wrapper's own UserProfile belongs to the logged-in administrator; the value
            // changed there is stored by the parameterless WriteUserProfile, after which the
            // administrator's profile holds only Theme=light.
            repo.IX.UserProfile.ChangedValues["Theme"] = new KeyValue("Theme", "light");
            repo.IX.WriteUserProfile();
            Assert.Equal("Theme=light", string.Join(";", repo.IX.ReadUserProfile("Administrator").Options.Select(o => o.Key + "=" + o.Value)));
        }
    }
}
