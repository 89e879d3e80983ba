/*
 * Tests folders and entries: creating, reading and writing nodes, the ids and paths that identify
 * them, moving and deleting, and references that give an entry a second parent. Every test builds
 * its own folders under the root "1" in the shared fixture. Most tests then check results both
 * through the wrapper and through raw SQL on the tables behind it. Writing a node is what persists
 * changes, so in-memory edits such as ChangeMask or IsDeleted take effect in storage only after
 * WriteNode.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Folders and entries, ids and paths, references.</summary>
    public class NodeTests : IClassFixture<Repository>
    {
        private readonly Repository repo;
        private ELOIXWrapperXpo IX => repo.IX;

        public NodeTests(Repository repo) => this.repo = repo;

        /// <summary>
        /// Creates and writes a folder under a parent given as a GUID or numeric id, and returns it
        /// with its ID and GUID set.
        /// </summary>
        private ELORepositoryNode NewFolder(string parent, string name)
        {
            ELORepositoryNode node = IX.CreateNode(parent);
            node.ShortName = name;
            IX.WriteNode(node);
            return node;
        }

        [Fact]
        public void CreateWriteAndReadNode()
        {
            ELORepositoryNode node = IX.CreateNode("1");
            node.ShortName = "Create " + Guid.NewGuid().ToString("N");
            node.Memo = "memo";
            node.ExternalDate = new DateTime(2020, 1, 2);
            node.Keys.SetValue("ELO_FNAME", "a.txt");
            IX.WriteNode(node);
            // The root folder has ID 1, so any newly written node must have a higher ID.
            Assert.True(node.ID > 1);

            ELORepositoryNode read = IX.ReadNode(node.GUID, ReadNodeFlags.None);
            Assert.Equal(node.ShortName, read.ShortName);
            Assert.Equal("memo", read.Memo);
            Assert.Equal(new DateTime(2020, 1, 2), read.ExternalDate);
            // InsertDate is set at write time, so only its date part is compared with today.
            Assert.Equal(DateTime.Today, read.InsertDate.Date);
            Assert.Equal(1, read.ParentID);
            // No mask was chosen, so the node gets "Folder".
            Assert.Equal("Folder", read.MaskName);
            Assert.Equal("a.txt", read.Keys.GetValue("ELO_FNAME"));

            read.ShortName = "Renamed";
            read.Keys.SetValue("ELO_FNAME", "b.txt");
            IX.WriteNode(read);
            Assert.True(IX.TryReadNode(node.ID.ToString(), out ELORepositoryNode again));
            Assert.Equal("Renamed", again.ShortName);
            Assert.Equal("b.txt", again.Keys.GetValue("ELO_FNAME"));
            // Rewriting ELO_FNAME updates the existing key row rather than adding a second one.
            Assert.Equal(1, repo.Database.Scalar($"select count(*) from objkeys where parentid = {node.ID}"));
            // Setting IsDeleted only changes the in-memory node, and Status follows it as 1.
            again.IsDeleted = true;
            Assert.Equal(1, again.Status);
        }

        [Fact]
        public void NumberLinesReadBackAsWrittenAndWriteBack()
        {
            var mask = new ELODocMask { Number = -1, Name = "Amounts", Flags = DocMaskFlags.DOCSORD | DocMaskFlags.SEARCHSORD };
            mask.Lines.Add(new ELODocMaskLine { Name = "AMOUNT", Type = LineType.Numeric, Max = 20 });
            mask.Lines.Add(new ELODocMaskLine { Name = "SIGNED", Type = LineType.Date, Max = 20 });
            IX.WriteMask(mask);
            ELORepositoryNode parent = NewFolder("1", "Amounts " + Guid.NewGuid().ToString("N"));
            // Each tuple holds the amount, the date as written and the date as it reads back.
            // Dates come back in the form yyyyMMddHHmmss: "2024-05-01" reads as "20240501000000"
            // and "2023-02-03 10:30" as "20230203103000".
            foreach (var (amount, signed, stored) in new[] { ("5000", "2024-05-01", "20240501000000"), ("12", "2023-02-03 10:30", "20230203103000") })
            {
                ELORepositoryNode node = IX.CreateNode(parent.GUID);
                node.ShortName = "Amount " + amount;
                node.MaskID = mask.Number;
                node.Keys.SetValue("AMOUNT", amount);
                node.Keys.SetValue("SIGNED", signed);
                IX.WriteNode(node);

                ELORepositoryNode read = IX.ReadNode(node.GUID);
                Assert.Equal(amount, read.Keys.GetValue("AMOUNT"));
                Assert.Equal(stored, read.Keys.GetValue("SIGNED"));
                read.ShortName = "Renamed " + amount;
                // Writing the read node back unchanged must not alter the stored number or date.
                IX.WriteNode(read);
                read = IX.ReadNode(node.GUID);
                Assert.Equal(amount, read.Keys.GetValue("AMOUNT"));
                Assert.Equal(stored, read.Keys.GetValue("SIGNED"));
            }
            // Context terms for AMOUNT under this parent come back in order, "12" before "5000".
            Assert.Equal(new[] { "12", "5000" }, IX.GetContextTerms(new ELOFindOptions { ParentID = parent.GUID }, "AMOUNT").Select(t => t.Term));

            // a mask with a table of its own (made at Init) holds the date there as a number
            var tabled = new ELODocMask { Number = -1, Name = "Tabled", Flags = mask.Flags, DataOrg = DocMaskDataOrg.Database };
            tabled.Lines.Add(new ELODocMaskLine { Name = "SIGNED", Type = LineType.Date, Max = 20 });
            IX.WriteMask(tabled);
            // A new wrapper is created and initialised after the tabled mask was written, because
            // that table is made at Init.
            using var ix = new ELOIXWrapperXpo(repo.NewConfig("Administrator", Repository.AdminPassword));
            ix.Init();
            ix.Login();
            ELORepositoryNode dated = ix.CreateNode(parent.GUID);
            dated.ShortName = "Signed";
            dated.MaskID = tabled.Number;
            dated.Keys.SetValue("SIGNED", "2024-05-01");
            ix.WriteNode(dated);
            // The date is stored as the number 20240501000000 in the mask's own keywording table.
            Assert.Equal(20240501000000, repo.Database.Scalar($"select signed from keywording_{tabled.Number}"));
        }

        [Fact]
        public void ReadNodeWithFlags()
        {
            ELORepositoryNode folder = NewFolder("1", "Flags");
            // StoreDocument returns the new document's GUID. The stream holds a single byte.
            string doc = IX.StoreDocument(new ELOStoreDocumentParameters
            {
                ParentGuid = folder.GUID, ShortName = "Doc", DocFileName = "d.txt",
                DocFileStream = new System.IO.MemoryStream(new byte[] { 65 }),
            });
            // Without ReturnDocuments the underlying Sord carries no document version.
            Assert.Null(((EloixClient.IndexServer.Sord)IX.ReadNode(doc, ReadNodeFlags.None)).docVersion);
            ELORepositoryNode node = IX.ReadNode(doc, ReadNodeFlags.ReturnDocuments | ReadNodeFlags.ReturnAspects);
            Assert.True(node.IsDocument);
            Assert.Equal(folder.ID, node.ParentID);
            Assert.True(((EloixClient.IndexServer.Sord)node).docVersion.id > 0);
        }

        [Fact]
        public void CollectChildListFiltersAndOrders()
        {
            ELORepositoryNode f = NewFolder("1", "List");
            NewFolder(f.GUID, "Z");
            NewFolder(f.GUID, "Y");
            ELORepositoryNode doc = IX.CreateNode(f.GUID);
            doc.ShortName = "M";
            // With Type 254, M is listed only when CollectChildList's third argument is true,
            // while the folders are listed only when the fourth is.
            doc.Type = 254;
            IX.WriteNode(doc);
            Assert.Equal(new[] { "Y", "Z" }, IX.CollectChildList(f.GUID, "name", false, true).Select(n => n.ShortName));
            // The order text "name desc" reverses the result of "name".
            Assert.Equal(new[] { "Z", "Y" }, IX.CollectChildList(f.GUID, "name desc", false, true).Select(n => n.ShortName));
            Assert.Equal(new[] { "M" }, IX.CollectChildList(f.GUID, null, true, false).Select(n => n.ShortName));
            // FindSordsByParent filters the parent's children by name and returns at most ten.
            Assert.Equal(new[] { "M" }, IX.FindSordsByParent(f.GUID, "M", 10, false, false).Select(s => s.name));
        }

        [Fact]
        public void MoveObjectAndChildCount()
        {
            ELORepositoryNode a = NewFolder("1", "A");
            ELORepositoryNode b = NewFolder("1", "B");
            ELORepositoryNode c = NewFolder(a.GUID, "C");
            IX.MoveObject(c.GUID, b.GUID);
            Assert.Equal(b.ID, IX.ReadNode(c.GUID, ReadNodeFlags.None).ParentID);
            Assert.Empty(IX.CollectChildList(a.GUID, null, true, true));
            Assert.Equal(new[] { "C" }, IX.CollectChildList(b.GUID, null, true, true).Select(n => n.ShortName));
            // After the move the old path no longer resolves.
            Assert.Null(IX.LookupRepositoryPath("/A/C", "/"));
            // The old parent's ChildCount drops to 0.
            Assert.Equal(0, IX.ReadNode(a.GUID, ReadNodeFlags.None).ChildCount);

            // Sets a wrong stored child count, so RefreshChildCount must recount b's real children
            // and give 1.
            repo.Database.Scalar($"update objekte set objchildcount = 5 where objid = {b.ID}");
            IX.RefreshChildCount(b.GUID);
            Assert.Equal(1, IX.ReadNode(b.GUID, ReadNodeFlags.None).ChildCount);
        }

        [Fact]
        public void DeleteObjects()
        {
            ELORepositoryNode a = NewFolder("1", "Del");
            ELORepositoryNode c = NewFolder(a.GUID, "C");
            ELORepositoryNode d = NewFolder(c.GUID, "D");
            // Without the second flag the folder and its child stay readable and are marked
            // deleted, and the deleted folder is no longer listed under its parent.
            IX.DeleteObjectRecursive(c.GUID);
            Assert.True(IX.ReadNode(d.GUID, ReadNodeFlags.None).IsDeleted);
            Assert.True(IX.ReadNode(c.GUID, ReadNodeFlags.None).IsDeleted);
            Assert.Empty(IX.CollectChildList(a.GUID, null, true, true));

            // With the second argument true, the folder stops existing as far as TestObject can
            // tell.
            IX.DeleteObject(a.GUID, true);
            Assert.False(IX.TestObject(a.GUID));

            ELORepositoryNode e = NewFolder("1", "Del2");
            ELORepositoryNode f = NewFolder(e.GUID, "F");
            IX.DeleteObjectRecursive(e.GUID, true);
            Assert.False(IX.TestObject(e.GUID));
            Assert.False(IX.TestObject(f.GUID));
            // The recursive removal also leaves no relation rows for the child.
            Assert.Equal(0, repo.Database.Scalar($"select count(*) from relation where objectid = {f.ID}"));
        }

        [Fact]
        public void ChangeMask()
        {
            ELORepositoryNode node = NewFolder("1", "Mask");
            // ChangeMask alters only the in-memory node, so WriteNode is needed to persist it.
            IX.ChangeMask(node, "Email");
            IX.WriteNode(node);
            Assert.Equal("Email", IX.ReadNode(node.GUID, ReadNodeFlags.None).MaskName);
            // An unknown mask name throws exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => IX.ChangeMask(node, "No such mask"));
        }

        [Fact]
        public void IdsNamesAndPaths()
        {
            ELORepositoryNode a = NewFolder("1", "P1");
            ELORepositoryNode b = NewFolder(a.GUID, "P2");
            // GetParentID returns a GUID by default, a numeric id with false, and null for an id
            // with no entry.
            Assert.Equal(a.GUID, IX.GetParentID(b.GUID));
            Assert.Equal(a.ID.ToString(), IX.GetParentID(b.GUID, false));
            Assert.Null(IX.GetParentID("999999"));
            Assert.Equal(b.ID, IX.GetSordID(b.GUID));
            Assert.Equal(b.GUID, IX.GetSordGuid(b.ID));
            Assert.Equal(b.ID.ToString(), IX.LookupObjectId(b.GUID));
            IX.SetShortDescription(b.GUID, "P3");
            Assert.Equal("P3", IX.GetShortDescription(b.ID.ToString()));
            // The path leaves out the root folder and follows the name changed just above.
            Assert.Equal("P1/P3", IX.GetArcPath(b.GUID, "/"));
            // With true, the id list starts with the separator.
            Assert.Equal("/" + a.ID + "/" + b.ID, IX.GetArcPathIdList(b.GUID, "/", true));
            Assert.Equal(b.GUID, IX.LookupRepositoryPath("/P1/P3", "/"));
            Assert.Null(IX.LookupRepositoryPath("/P1/None", "/"));
            // With the third argument true, the missing folders X and Y are created and the last
            // one's GUID is returned.
            string created = IX.LookupRepositoryPath("/P1/X/Y", "/", true, null);
            Assert.Equal("P1/X/Y", IX.GetArcPath(created, "/"));
        }

        [Fact]
        public void UnknownIds()
        {
            const string unknown = "(00000000-0000-0000-0000-000000000000)";
            Assert.False(IX.TestObject(unknown));
            Assert.False(IX.TryReadNode(unknown, out _));
            // ReadNode throws plain Exception for an id that TryReadNode and TestObject only
            // report as missing.
            Assert.Throws<Exception>(() => IX.ReadNode(unknown, ReadNodeFlags.None));
            Assert.Equal(-1, IX.GetSordID(unknown));
            Assert.Equal("", IX.GetSordGuid(99999));
            Assert.Throws<ArgumentException>(() => IX.LookupObjectId(unknown));
            Assert.Throws<ArgumentException>(() => IX.DeleteObject(unknown));
            Assert.Throws<ArgumentException>(() => IX.MoveObject(unknown, "1"));
            Assert.Throws<ArgumentException>(() => IX.SetShortDescription(unknown, "x"));
            Assert.Throws<ArgumentException>(() => IX.CreateReference(unknown, "1"));
            Assert.Empty(IX.GetReferencePaths(unknown));
            Assert.False(IX.TestReference(unknown, "1"));
            Assert.Equal("", IX.GetShortDescription(unknown));
            Assert.Throws<ArgumentException>(() => IX.LookupRepositoryPath("/A", "/", true, null, null, unknown));
            Assert.Throws<ArgumentException>(() => IX.DeleteReference("1", "(E10E1000-E100-E100-E100-E10E10E10E40)"));
        }

        [Fact]
        public void References()
        {
            ELORepositoryNode a = NewFolder("1", "R1");
            ELORepositoryNode b = NewFolder("1", "R2");
            ELORepositoryNode c = NewFolder("1", "R3");
            ELORepositoryNode e = NewFolder(a.GUID, "Entry");
            // The reference lists the entry under b as well, while a stays its parent.
            IX.CreateReference(e.GUID, b.GUID);
            Assert.True(IX.TestReference(e.GUID, b.GUID));
            Assert.Equal(new[] { "Entry" }, IX.CollectChildList(b.GUID, null, true, true).Select(n => n.ShortName));
            Assert.Equal(new[] { "¶R1", "¶R2" }, IX.GetReferencePaths(e.GUID).Select(p => p.pathAsString).OrderBy(s => s));
            // Moves the reference from b to c, and the stored relation takes ordinal 3.
            IX.MoveReference(e.GUID, b.GUID, c.GUID, 3);
            Assert.Equal(3, repo.Database.Scalar($"select ordinal from relation where objectid = {e.ID} and parentid = {c.ID}"));
            Assert.False(IX.TestReference(e.GUID, b.GUID));
            Assert.True(IX.TestReference(e.GUID, c.GUID));
            IX.DeleteReference(e.GUID, c.GUID);
            Assert.False(IX.TestReference(e.GUID, c.GUID));
            // Deleting the reference leaves only the path through the original parent R1.
            Assert.Equal(new[] { "¶R1" }, IX.GetReferencePaths(e.GUID).Select(p => p.pathAsString));
            Assert.Equal(a.ID, IX.ReadNode(e.GUID, ReadNodeFlags.None).ParentID);
        }
    }
}
