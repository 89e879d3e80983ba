/*
 * Tests links between entries, notes, reminders, locks, history and report rows against one shared
 * repository fixture. xUnit builds a single Repository per test class, so every test creates its
 * own uniquely named entries under the root folder "1" through NewEntry. The tests then check the
 * results through the wrapper and, where the wrapper has no reader for a value, through raw SQL on
 * the fixture's database.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Links, notes, reminders, locks, history.</summary>
    public class LinkNoteReminderTests : IClassFixture<Repository>
    {
        private readonly Repository repo;

        public LinkNoteReminderTests(Repository repo) => this.repo = repo;

        /// <summary>
        /// Creates and writes an entry under folder "1", so the returned node already has its ID
        /// and GUID assigned.
        /// </summary>
        private ELORepositoryNode NewEntry(string name)
        {
            ELORepositoryNode node = repo.IX.CreateNode("1");
            // Appends the first six hex characters of a new GUID, because the fixture is shared
            // across tests and repeated names such as "A" would otherwise collide.
            node.ShortName = name + Guid.NewGuid().ToString("N").Substring(0, 6);
            repo.IX.WriteNode(node);
            return node;
        }

        [Fact]
        public void LinkSordsLinksBothWaysAndUnlinkRemoves()
        {
            var a = NewEntry("A"); var b = NewEntry("B");
            repo.IX.LinkSords(a.GUID, new[] { b.GUID });
            Assert.Equal(b.GUID, repo.IX.GetLinksGoOut(a.GUID).Single().id);
            // The incoming lookup takes the numeric id as well as the GUID, and the link it
            // returns reports its target as a GUID.
            Assert.Equal(a.GUID, repo.IX.GetLinksComeIn(b.ID.ToString()).Single().id);
            // Unlinks with the arguments reversed from the LinkSords call, so removal must work in
            // either direction of the pair.
            repo.IX.UnlinkSords(b.GUID, new[] { a.GUID });
            Assert.Empty(repo.IX.GetLinksGoOut(a.GUID));
            Assert.Empty(repo.IX.GetLinksComeIn(b.GUID));
        }

        [Fact]
        public void PermanentLinkSurvivesUnlink()
        {
            var a = NewEntry("A"); var b = NewEntry("B");
            // The last argument marks the link as permanent, and the next two lines check that
            // UnlinkSords leaves such a link in place.
            repo.IX.LinkSords2(a.GUID, new[] { b.GUID }, LinkMode.LM_GENERAL, true);
            repo.IX.UnlinkSords(a.GUID, new[] { b.GUID });
            Assert.True(repo.IX.GetLinksGoOut(a.GUID).Single().permanent);
        }

        [Fact]
        public void CrossLinksJoinAllAndUnlinkDetachesOne()
        {
            // ordered by GUID: unlinking from the highest detaches the lowest (the pair's order must not matter)
            var e = new[] { NewEntry("A"), NewEntry("B"), NewEntry("C") }.OrderBy(n => n.GUID, StringComparer.OrdinalIgnoreCase).ToArray();
            // A cross link joins every pair of the three entries: (0,1), (0,2) and (1,2). That
            // gives e[1] two links, one to e[0] and one to e[2].
            repo.IX.LinkSords(e[0].GUID, new[] { e[1].GUID, e[2].GUID }, LinkMode.LM_CROSS);
            Assert.Equal(2, repo.IX.GetLinksGoOut(e[1].GUID).Length + repo.IX.GetLinksComeIn(e[1].GUID).Length);
            // Unlinking e[2] from e[0] in cross mode detaches e[0] from the whole group. Only the
            // (1,2) link is left, and it goes out from e[1].
            repo.IX.UnlinkSords(e[2].GUID, new[] { e[0].GUID }, LinkMode.LM_CROSS);
            Assert.Empty(repo.IX.GetLinksGoOut(e[0].GUID).Concat(repo.IX.GetLinksComeIn(e[0].GUID)));
            Assert.Equal(e[2].GUID, repo.IX.GetLinksGoOut(e[1].GUID).Single().id);
        }

        [Fact]
        public void AddLinkIsFoundByCollectLinksFromBothSides()
        {
            var a = NewEntry("A"); var b = NewEntry("B"); var c = NewEntry("C");
            repo.IX.AddLink(a.GUID, new[] { b.GUID, c.GUID });
            Assert.Equal(new[] { b.GUID, c.GUID }.OrderBy(x => x), repo.IX.CollectLinks(a.GUID).OrderBy(x => x));
            // With the second argument true, the lookup from b returns a as a numeric id string,
            // not as a GUID.
            Assert.Equal(new[] { a.ID.ToString() }, repo.IX.CollectLinks(b.ID.ToString(), true));
            // a multi-value line read and written back keeps all its values
            repo.IX.WriteNode(repo.IX.ReadNode(a.GUID, ReadNodeFlags.None));
            Assert.Equal(2, repo.IX.CollectLinks(a.GUID).Count());
            // An id that matches no entry is rejected with ArgumentException instead of being
            // written as a link.
            Assert.Throws<ArgumentException>(() => repo.IX.AddLink(a.GUID, "999999"));
        }

        [Fact]
        public void NotesAreWrittenReadAndDeleted()
        {
            var a = NewEntry("N");
            ELONote note = repo.IX.CreateNote(a.GUID);
            note.Text = "first note";
            repo.IX.WriteNote(note);
            // WriteNote assigns the new note's ID back onto the same object that was passed in.
            Assert.True(note.ID > 0);
            ELONote read = repo.IX.ReadNote(note.ID.ToString(), false);
            Assert.Equal("first note", read.Text);
            Assert.Equal(a.ID, read.ParentID);
            read.Text = "changed";
            repo.IX.WriteNote(read);
            // CreateNote also accepts the parent's numeric id.
            ELONote second = repo.IX.CreateNote(a.ID.ToString());
            second.Text = "second";
            repo.IX.WriteNote(second);
            // Notes come back in creation order, and the first note shows its rewritten text.
            Assert.Equal(new[] { "changed", "second" }, repo.IX.ReadNotes(a.GUID).Select(n => n.Text));
            repo.IX.DeleteNotes(new[] { note.ID.ToString() });
            Assert.Equal(new[] { "second" }, repo.IX.ReadNotes(a.GUID).Select(n => n.Text));
        }

        [Fact]
        public void RemindersAreWrittenAndListedForTheReceiver()
        {
            var a = NewEntry("R");
            ELOReminder reminder = repo.IX.CreateReminder(a.GUID);
            reminder.Description = "call back";
            reminder.DueDate = DateTime.Today.AddDays(3);
            repo.IX.WriteReminder(reminder);
            // ReadReminder is given the numeric reminder ID that WriteReminder assigned.
            ELOReminder read = repo.IX.ReadReminder(reminder.ID, true);
            Assert.Equal(a.GUID, read.ObjectGuid);
            Assert.Equal("call back", read.Description);
            // The receiver was never set, so it comes from the logged-in user, which is user 1,
            // "Administrator".
            Assert.Equal(1, read.ReceiverId);
            Assert.Equal("Administrator", read.ReceiverName);
            Assert.Equal(1, repo.Database.Scalar($"select wvlock from wiedervorlage where wvident = {reminder.ID}"));
            Assert.Contains(repo.IX.GetRemindersForUser(1), r => r.ID == reminder.ID);
            // Sets the status directly in the table. Scalar is used here only to run the
            // statement.
            repo.Database.Scalar($"update wiedervorlage set wvstatus = 1 where wvident = {reminder.ID}");
            // A reminder with status 1 is left out of the default listing. It is included again
            // when the second argument is true.
            Assert.DoesNotContain(repo.IX.GetRemindersForUser(1), r => r.ID == reminder.ID);
            Assert.Contains(repo.IX.GetRemindersForUser(1, true), r => r.ID == reminder.ID);
        }

        [Fact]
        public void LockAndUnlock()
        {
            var a = NewEntry("L");
            // GetLockedObjects returns untyped items, so they are cast to objekte rows to compare
            // ids.
            Assert.DoesNotContain(repo.IX.GetLockedObjects().Cast<objekte>(), o => o.objid == a.ID);
            repo.IX.LockSord(a.GUID);
            // The lock column holds the locking user's id, which is 1 for the administrator.
            Assert.Equal(1, repo.Database.Scalar($"select objlock from objekte where objid = {a.ID}"));
            Assert.Contains(repo.IX.GetLockedObjects().Cast<objekte>(), o => o.objid == a.ID);
            repo.IX.UnlockSord(a.GUID);
            Assert.DoesNotContain(repo.IX.GetLockedObjects().Cast<objekte>(), o => o.objid == a.ID);
            // Locking an id that matches no entry throws ArgumentException.
            Assert.Throws<ArgumentException>(() => repo.IX.LockSord("999999"));
        }

        [Fact]
        public void LockHeldByAnotherUserIsKeptUnlessForced()
        {
            var a = NewEntry("L");
            var other = new ELOUserInfo { UserName = "LockOwner" };
            repo.IX.WriteUser(other, "pw2");
            // A second wrapper logged in as the new user takes the lock. Init must run before
            // Login, and the using block disposes the wrapper.
            using (var ix2 = new ELOIXWrapperXpo(repo.NewConfig("LockOwner", "pw2")))
            {
                ix2.Init();
                ix2.Login();
                ix2.LockSord(a.GUID);
            }
            string objlock = $"select objlock from objekte where objid = {a.ID}";
            Assert.Equal(other.ID, repo.Database.Scalar(objlock));
            // With throwIfLockedByOtherUser set, a lock held by someone else throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => repo.IX.LockSord(a.GUID, throwIfLockedByOtherUser: true));
            // Without any flags, locking and unlocking pass quietly and leave the other user's id
            // in objlock.
            repo.IX.LockSord(a.GUID);
            repo.IX.UnlockSord(a.GUID);
            Assert.Equal(other.ID, repo.Database.Scalar(objlock));
            // force takes the lock over, so objlock becomes the administrator's id, 1.
            repo.IX.LockSord(a.GUID, force: true);
            Assert.Equal(1, repo.Database.Scalar(objlock));
        }

        [Fact]
        public void HistoryAndReport()
        {
            var a = NewEntry("H");
            a.ShortName += "x";
            // Writing the renamed entry back must produce exactly one history row, attributed to
            // the administrator.
            repo.IX.WriteNode(a);
            ELOSordHistory h = Assert.Single(repo.IX.GetSordHistory(a.GUID));
            Assert.Equal((a.GUID, "Administrator"), (h.ObjectGuid, h.UserName));
            // The report text is 300 characters long; the max length check below expects it stored
            // cut to 250.
            repo.IX.WriteReportEntry(77, a.ID, addText: new string('t', 300));
            repo.IX.WriteReportEntry(77, a.ID, addText: "audited");
            // Both report rows are expected under user 1, the logged-in administrator.
            Assert.Equal(2, repo.Database.Scalar($"select count(*) from report where actionno = 77 and docid = {a.ID} and userid = 1"));
            Assert.Equal(250, repo.Database.Scalar("select max(length(addtext)) from report where actionno = 77"));
        }
    }
}
