/*
 * Exercises the wrapper's search calls against the shared Repository fixture: paged finds, finds
 * by index value, context terms, the filters of ELOFindOptions, rights-limited results and task
 * lists. xUnit builds a new instance per test but shares the fixture, so the constructor writes
 * the "Invoice" mask (CUSTOMER and CITY lines) only once. NewEntry and NewDocument fill the
 * repository, and Find runs one search, sorts the names ordinally and closes the result. All tests
 * share one database, so each test roots its entries under a fresh folder or a Unique value to
 * keep other tests' entries out of its results.
 */
using System;
using System.IO;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Search, and the search for tasks.</summary>
    public class SearchTests : IClassFixture<Repository>
    {
        private readonly Repository repo;
        private ELOIXWrapperXpo IX => repo.IX;

        public SearchTests(Repository repo)
        {
            this.repo = repo;
            // Later instances find the mask in MaskCache and reuse it instead of writing it again.
            if (IX.MaskCache["Invoice"] != null) return;
            var mask = new ELODocMask { Number = -1, Name = "Invoice", Flags = DocMaskFlags.DOCSORD | DocMaskFlags.SEARCHSORD };
            mask.Lines.Add(new ELODocMaskLine { Name = "CUSTOMER", Max = 20 });
            mask.Lines.Add(new ELODocMaskLine { Name = "CITY", Max = 20 });
            IX.WriteMask(mask);
        }

        /// <summary>
        /// Appends the first eight hex characters of a new GUID, so values made by different tests
        /// in the shared database do not collide.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        // An entry of the mask "Invoice" (when keys are given) under parent, with index values name, value, ...
        private ELORepositoryNode NewEntry(string parent, string name, params string[] keys)
        {
            // keys come in name, value pairs, so an even count is expected; each pair is set at
            // keys[i] and keys[i + 1].
            ELORepositoryNode node = IX.CreateNode(parent);
            node.ShortName = name;
            // Entries without keys keep the mask CreateNode gave them; the options test finds such
            // entries with the Folder mask.
            if (keys.Length > 0) node.MaskID = IX.MaskCache["Invoice"].Number;
            for (int i = 0; i < keys.Length; i += 2) node.Keys.SetValue(keys[i], keys[i + 1]);
            IX.WriteNode(node);
            return node;
        }

        /// <summary>
        /// Stores a one-byte document named d.txt, keyworded with the Invoice mask and only its
        /// CUSTOMER index; the returned string is the document's id, which the index search results
        /// are compared against.
        /// </summary>
        private string NewDocument(string parent, string name, string customer) => IX.StoreDocument(new ELOStoreDocumentParameters
        {
            ParentGuid = parent, ShortName = name, DocFileName = "d.txt", DocFileStream = new MemoryStream(new byte[] { 65 }),
            KeywordingFormName = "Invoice", KeywordingFormIndexes = new[] { "CUSTOMER" }, KeywordingFormValues = new[] { customer },
        });

        private string[] Find(ELOFindOptions fo)
        {
            // Only FindFirstSords is called, so the names come from the first page; FindClose is
            // called once they have been copied out.
            ELOFindResult fr = IX.FindFirstSords(fo);
            // Ordinal order puts uppercase before lowercase, which is why expected arrays list
            // "alphabet" after "Sub".
            string[] names = fr.Nodes.Select(n => n.ShortName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            IX.FindClose(fr);
            return names;
        }

        [Fact]
        public void FindFirstAndNextSordsPageThroughTheMatches()
        {
            string customer = Unique("ACME");
            ELORepositoryNode root = NewEntry("1", "Paging");
            // The first four entries get the unique customer and the fifth gets another value, so
            // the criteria match exactly four entries, Invoice 0 to 3.
            for (int i = 0; i < 5; i++) NewEntry(root.GUID, "Invoice " + i, "CUSTOMER", i < 4 ? customer : "Other");
            // FindStep 2 makes the first page two entries, and ordering by name keeps Invoice 0 to
            // 3 in a fixed order.
            var fo = new ELOFindOptions { FindStep = 2, OrderBy = "name" };
            fo.SetKeyCriteria("CUSTOMER", customer);
            ELOFindResult fr = IX.FindFirstSords(fo);
            Assert.Equal(new[] { "Invoice 0", "Invoice 1" }, fr.Nodes.Select(n => n.ShortName));
            // Two of the four matches have been read, so more remain.
            Assert.True(fr.MoreResults);
            // The arguments are a start index and a count: from index 2, two entries give Invoice
            // 2 and 3, and 2 + 2 reaches all 4 matches, so MoreResults turns false.
            fr = IX.FindNextSords(fr, 2, 2);
            Assert.Equal(new[] { "Invoice 2", "Invoice 3" }, fr.Nodes.Select(n => n.ShortName));
            Assert.False(fr.MoreResults);
            // a page read again, or the first page again, gives the same entries
            Assert.Equal(new[] { "Invoice 2", "Invoice 3" }, IX.FindNextSords(fr, 2, 2).Nodes.Select(n => n.ShortName));
            // Index 0 with count 1 gives only Invoice 0, and since 0 + 1 is below 4 more remain;
            // the assertion below reads fr itself, so the call updates the result it is given.
            Assert.Equal(new[] { "Invoice 0" }, IX.FindNextSords(fr, 0, 1).Nodes.Select(n => n.ShortName));
            Assert.True(fr.MoreResults);
            IX.FindClose(fr);
        }

        [Fact]
        public void FindFirstSordAndFindIdsByIndexFindFoldersDocumentsOrBoth()
        {
            string customer = Unique("Globex");
            // Two keyworded folders share the customer but differ in city, and the document under
            // the first folder carries only the customer, which gives three matches by customer.
            ELORepositoryNode folder = NewEntry("1", "Globex folder", "CUSTOMER", customer, "CITY", "Springfield");
            NewEntry("1", "Globex elsewhere", "CUSTOMER", customer, "CITY", "Shelbyville");
            string doc = NewDocument(folder.GUID, "Globex doc", customer);

            // FindFirstSord returns the GUID of a match, or an empty string when nothing matches.
            Assert.Equal(folder.GUID, IX.FindFirstSord("CITY", "Springfield", "Invoice"));
            Assert.Equal("", IX.FindFirstSord("CITY", "Nowhere", "Invoice"));
            string[] keys = { "CUSTOMER", "CITY" };
            // Several keys are combined, so customer plus Springfield matches only the first
            // folder.
            Assert.Equal(new[] { folder.GUID }, IX.FindIdsByIndex(keys, new[] { customer, "Springfield" }, "Invoice"));
            Assert.Equal(3, IX.FindIdsByIndex(new[] { "CUSTOMER" }, new[] { customer }, "Invoice").Length);
            // The two trailing flags choose folders and documents: false, true leaves only the
            // document; true, false leaves the two folders; both false is refused with an
            // exception.
            Assert.Equal(new[] { doc }, IX.FindIdsByIndex(new[] { "CUSTOMER" }, new[] { customer }, "Invoice", false, true));
            Assert.Equal(2, IX.FindIdsByIndex(new[] { "CUSTOMER" }, new[] { customer }, "Invoice", true, false).Length);
            // All the customer's entries carry the Invoice mask, so both searches come back empty.
            foreach (string mask in new[] { "0", "Basic entry" }) // mask 0 filters as any other mask
                Assert.Empty(IX.FindIdsByIndex(new[] { "CUSTOMER" }, new[] { customer }, mask));
            Assert.Throws<Exception>(() => IX.FindIdsByIndex(new[] { "CUSTOMER" }, new[] { customer }, "Invoice", false, false));
        }

        [Fact]
        public void GetContextTermsListsTheValuesOfAFieldWithTheirCounts()
        {
            ELORepositoryNode root = NewEntry("1", "Cities");
            // Under the root Berlin occurs 3 times, Paris 2 and Rome 1; Oslo sits outside the root
            // and must not be counted.
            foreach (string city in new[] { "Berlin", "Paris", "Berlin", "Rome", "Berlin", "Paris" })
                NewEntry(root.GUID, "In " + city, "CITY", city);
            NewEntry("1", "Elsewhere", "CITY", "Oslo");
            // The last argument keeps two terms, taken by falling count: Berlin 3 and Paris 2,
            // while Rome with 1 is cut off.
            ELOContextTerm[] terms = IX.GetContextTerms(new ELOFindOptions { ParentID = root.GUID }, "CITY", 2);
            Assert.Equal(new[] { "Berlin 3", "Paris 2" }, terms.Select(t => t.Term + " " + t.Count));
        }

        [Fact]
        public void OptionsFilterByNameMaskParentOwnerDatesAndState()
        {
            // Builds a tree in which root holds Sub, Alpha (Invoice, CITY Lille), alphabet and the
            // deleted Gone Alpha, and Sub holds Deep Alpha (CITY Lyon) and, by reference, Outside,
            // whose main parent is "1".
            ELORepositoryNode root = NewEntry("1", Unique("Options"));
            ELORepositoryNode sub = NewEntry(root.GUID, "Sub");
            NewEntry(sub.GUID, "Deep Alpha", "CITY", "Lyon");
            ELORepositoryNode alpha = NewEntry(root.GUID, "Alpha", "CITY", "Lille");
            NewEntry(root.GUID, "alphabet");
            ELORepositoryNode gone = NewEntry(root.GUID, "Gone Alpha");
            IX.DeleteObject(gone.GUID);
            // The reference puts Outside under Sub too, so it is found under Sub unless MainParent
            // limits the search to real parents.
            IX.CreateReference(NewEntry("1", "Outside").GUID, sub.GUID);
            ELOFindOptions Under(string parent) => new ELOFindOptions { ParentID = parent };

            // Only IncludeDeleted brings Gone Alpha back; every other search leaves the deleted
            // entry out.
            Assert.Equal(new[] { "Alpha", "Gone Alpha", "Sub", "alphabet" }, Find(new ELOFindOptions { ParentID = root.GUID, MainParent = true, IncludeDeleted = true }));
            Assert.Equal(new[] { "Alpha", "Sub", "alphabet" }, Find(Under(root.GUID)));
            Assert.Equal(new[] { "Deep Alpha", "Outside" }, Find(Under(sub.GUID)));
            Assert.Equal(new[] { "Deep Alpha" }, Find(new ELOFindOptions { ParentID = sub.GUID, MainParent = true }));
            // EndLevel 2 goes one level deeper and reaches Sub's children, the referenced Outside
            // among them; adding MainParent drops it again.
            Assert.Equal(new[] { "Alpha", "Deep Alpha", "Outside", "Sub", "alphabet" }, Find(new ELOFindOptions { ParentID = root.GUID, EndLevel = 2 }));
            Assert.Equal(new[] { "Alpha", "Deep Alpha", "Sub", "alphabet" }, Find(new ELOFindOptions { ParentID = root.GUID, EndLevel = 2, MainParent = true }));

            // Matching ignores case here, so ALPHA finds Alpha, while alphabet is not found.
            var fo = Under(root.GUID); fo.ShortName = "ALPHA"; fo.ExactShortName = true;
            Assert.Equal(new[] { "Alpha" }, Find(fo));
            // Without ExactShortName, "Alpha" finds Alpha and Deep Alpha, but still not alphabet.
            fo = new ELOFindOptions { ParentID = root.GUID, EndLevel = 2, ShortName = "Alpha" };
            Assert.Equal(new[] { "Alpha", "Deep Alpha" }, Find(fo));
            fo = new ELOFindOptions { ParentID = root.GUID, EndLevel = 2, MaskID = "Invoice" };
            // The wildcard L* matches both Lille and Lyon, and the mask given by name keeps the
            // search to Invoice entries.
            fo.SetKeyCriteria("CITY", "L*");
            Assert.Equal(new[] { "Alpha", "Deep Alpha" }, Find(fo));
            // A mask can be given by its number as a string or by its name, with the same result.
            Assert.Equal(new[] { "Sub", "alphabet" }, Find(new ELOFindOptions { ParentID = root.GUID, MaskID = IX.MaskCache["Folder"].Number.ToString() }));
            Assert.Equal(new[] { "Sub", "alphabet" }, Find(new ELOFindOptions { ParentID = root.GUID, MaskID = "Folder" }));
            // MaskIDList matches any mask in the list; no entry uses Email, so only the direct
            // Invoice child Alpha is returned.
            Assert.Equal(new[] { "Alpha" }, Find(new ELOFindOptions { ParentID = root.GUID, MaskIDList = new[] { "Invoice", "Email" } }));
            // the SQL builder reads the options alike: no deleted entries, masks by name, a wildcard value
            long SqlCount(ELOFindOptions o) => repo.Database.Scalar($"select count(*) from ({new ELOFindSQLBuilder(IX).BuildSQL(o)}) q");
            // The count is 3 (Sub, Alpha and alphabet), with the deleted entry left out.
            Assert.Equal(3, SqlCount(new ELOFindOptions { ParentID = root.GUID, MainParent = true }));
            fo = new ELOFindOptions { ParentID = root.GUID, MainParent = true, MaskIDList = new[] { "Invoice" } };
            fo.SetKeyCriteria("CITY", "L*");
            // The count is 1, because only Alpha is a direct Invoice child whose CITY starts with
            // L.
            Assert.Equal(1, SqlCount(fo));

            // All three live entries belong to owner 1, the administrator who wrote them.
            Assert.Equal(3, Find(new ELOFindOptions { ParentID = root.GUID, OwnerID = "1" }).Length);
            Assert.Empty(Find(new ELOFindOptions { ParentID = root.GUID, OwnerID = "2" }));
            // A window of one hour either side of now holds the insert dates, while an upper bound
            // of an hour ago excludes every entry.
            Assert.Equal(3, Find(new ELOFindOptions { ParentID = root.GUID, InsertDate1 = DateTime.Now.AddHours(-1), InsertDate2 = DateTime.Now.AddHours(1) }).Length);
            Assert.Empty(Find(new ELOFindOptions { ParentID = root.GUID, InsertDate2 = DateTime.Now.AddHours(-1) }));
            Assert.Equal(3, Find(new ELOFindOptions { ParentID = root.GUID, StartTimestamp = DateTime.Now.AddHours(-1), EndTimestamp = DateTime.Now.AddHours(1) }).Length);
            Assert.Empty(Find(new ELOFindOptions { ParentID = root.GUID, StartTimestamp = DateTime.Now.AddHours(1) }));
            // Descending order puts alphabet, Sub, Alpha, which is ordinal order reversed:
            // lowercase before uppercase.
            Assert.Equal(new[] { "alphabet", "Sub", "Alpha" }, IX.FindFirstSords(new ELOFindOptions { ParentID = root.GUID, OrderBy = "name desc" }).Nodes.Select(n => n.ShortName));
        }

        [Fact]
        public void AUserFindsOnlyWhatHeMayRead()
        {
            // The name is made unique so that it does not clash with other users in the shared
            // database.
            var dora = new ELOUserInfo { UserName = Unique("dora") };
            IX.WriteUser(dora, "pw");
            ELORepositoryNode root = NewEntry("1", Unique("Rights"));
            // Each child is named by its ACL: the first grants the new user read and list, the
            // second grants rights only to user 1.
            foreach (string acl in new[] { $"{dora.ID}RL", "1RWDEL" })
            {
                ELORepositoryNode node = IX.CreateNode(root.GUID);
                node.ShortName = acl;
                node.ACL = acl;
                IX.WriteNode(node);
            }
            // A second wrapper logs in as the new user on the same database, and its search drops
            // the entry that user may not read.
            using var ix = new ELOIXWrapperXpo(repo.NewConfig(dora.UserName, "pw"));
            ix.Login();
            Assert.Equal(new[] { $"{dora.ID}RL" }, ix.FindFirstSords(new ELOFindOptions { ParentID = root.GUID }).Nodes.Select(n => n.ShortName));
        }

        [Fact]
        public void FindFirstAndNextTasksListTheActiveUsersRemindersAndWorkflowTasks()
        {
            ELORepositoryNode entry = NewEntry("1", Unique("Task entry"));
            ELOReminder reminder = IX.CreateReminder(entry.GUID);
            reminder.ShortName = "Call back";
            IX.WriteReminder(reminder);
            // The template has a start node 0 and a Review node assigned to Administrator, joined
            // by one association from 0 to 1.
            var diagram = new ELOWorkflowDiagram { Name = Unique("Flow"), Type = WorkflowType.Template };
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 0, Name = "Start" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 1, Name = "Review", UserName = "Administrator" });
            diagram.InnerDiagram.matrix = new WFNodeMatrix { assocs = new[] { new WFNodeAssoc { nodeFrom = 0, nodeTo = 1 } } };
            IX.WriteWorkflowDiagram(diagram);
            // StartWorkflow returns the flow id that the Review task must carry.
            int flow = IX.StartWorkflow(entry.GUID, diagram.Name, "Review it");

            // FindStep 1 gives one task per page: the reminder comes first and the workflow task
            // follows.
            ELOFindResult fr = IX.FindFirstTasks(new ELOFindTaskOptions { FindStep = 1 });
            Assert.Equal(reminder.ID, Assert.Single(fr.Tasks).Reminder.ID);
            Assert.True(fr.MoreResults);
            // From index 1 with a count of up to 10, only the one workflow task remains, so there
            // are no more results.
            fr = IX.FindNextTasks(fr, 1, 10);
            ELOWorkflowNode node = Assert.Single(fr.Tasks).WorkflowNode;
            Assert.Equal((flow, "Review"), (node.FlowId, node.Name));
            Assert.False(fr.MoreResults);
        }
    }
}
