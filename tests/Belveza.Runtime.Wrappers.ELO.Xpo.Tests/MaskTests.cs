/*
 * Tests masks, aspects, keyword lists, document types, counters, colours and the icon bitmap
 * through the shared fixture's wrapper. New masks are written with Number -1 and come back with an
 * assigned number and GUID. They can then be read by name, number or GUID, and the mask cache
 * returns one instance for all three keys. Several tests depend on the built-in "Folder", "Basic
 * entry" and "Email" masks that come with the fixture's database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Masks, aspects, keyword lists, sord types, colours, counters, icons.</summary>
    public class MaskTests : IClassFixture<Repository>
    {
        private readonly Repository repo;
        /// <summary>
        /// Shorthand for the fixture's logged-in wrapper.
        /// </summary>
        private ELOIXWrapperXpo IX => repo.IX;

        public MaskTests(Repository repo) => this.repo = repo;

        private ELODocMask WriteInvoiceMask(string name)
        {
            // Number -1 makes WriteMask create a new mask, and the number it assigns is written
            // back onto the object.
            var mask = new ELODocMask { Number = -1, Name = name, Flags = DocMaskFlags.DOCSORD, ACL = "R" };
            mask.Lines.Add(new ELODocMaskLine { Name = "INVNO", Caption = "Invoice number", Max = 20, DefaultValue = "0" });
            mask.Lines.Add(new ELODocMaskLine { Name = "INVDATE", Caption = "Invoice date", Type = LineType.Date, Max = 10 });
            IX.WriteMask(mask);
            return mask;
        }

        [Fact]
        public void WriteMaskAndReadItBackByNameIdAndGuid()
        {
            ELODocMask mask = WriteInvoiceMask("Invoice");
            Assert.True(mask.Number > 0);
            // Reads the mask by name, then by number, then by GUID, and each key form must resolve
            // to the same data.
            foreach (string key in new[] { "Invoice", mask.Number.ToString(), mask.GUID })
            {
                ELODocMask read = IX.ReadMask(key);
                Assert.Equal("Invoice", read.Name);
                Assert.Equal(new[] { "INVNO", "INVDATE" }, read.Lines.Select(i => i.Name));
                Assert.Equal(LineType.Date, read.Lines[1].Type);
                Assert.Equal("Invoice number", read.Lines["INVNO"].Caption);
                // The cache keyed by name or GUID holds the same instance as the entry keyed by
                // number.
                Assert.Same(IX.MaskCache[mask.Number.ToString()], IX.MaskCache[key]);
            }
            Assert.Equal(mask.Number, IX.LookupMaskName("Invoice"));
            Assert.Equal("Invoice", IX.LookupMaskNumber(mask.Number));
            Assert.True(IX.TestMask(mask.GUID));
            // Writing the mask also stores one template row for each line key.
            Assert.Equal(1, repo.Database.Scalar("select count(*) from docmasklinetemplate where linekey = 'INVDATE'"));
            EloixClient.IndexServer.DocMask compat = IX.TryGetDocMaskCompat(mask.GUID);
            Assert.Equal(("Invoice", (int)DocMaskFlags.DOCSORD, 2), (compat.name, compat.DKind, compat.lines.Length));
            Assert.Contains(IX.GetMaskNamesCompat(), i => i.name == "Invoice" && i.documentMask && !i.folderMask);

            // a mask read, changed and written back keeps what was not changed
            ELODocMask again = IX.ReadMask("Invoice");
            // Drops INVDATE from the read copy so the write below changes only the line list.
            again.Lines.RemoveAt(1);
            IX.WriteMask(again);
            // The cache reflects the new write: one line is left, and its default value, flags and
            // ACL are kept.
            ELODocMask reread = IX.MaskCache["Invoice"];
            Assert.Equal("0", reread.Lines.Single().DefaultValue);
            Assert.Equal((DocMaskFlags.DOCSORD, "R"), (reread.Flags, reread.ACL));
            // Writing a template for a key that already exists leaves a single row for that key.
            IX.WriteMaskLineTemplate(new ELODocMaskLine { Name = "INVDATE", Caption = "Date" });
            Assert.Equal(1, repo.Database.Scalar("select count(*) from docmasklinetemplate where linekey = 'INVDATE'"));
        }

        [Fact]
        public void KeywordingFormNamesFollowTheMaskFlags()
        {
            // "Folder" and "Basic entry" are built-in masks, used here as a folder-only mask and a
            // mask for both kinds.
            int doc = WriteInvoiceMask("Delivery note").Number, folder = IX.LookupMaskName("Folder"), both = IX.LookupMaskName("Basic entry");
            Assert.Equal("Delivery note", IX.GetKeywordingFormNames()[doc]);
            // The first argument selects document masks and the second selects folder masks.
            var docs = IX.GetKeywordingFormNames(true, false);
            Assert.True(docs.ContainsKey(doc) && docs.ContainsKey(both) && !docs.ContainsKey(folder));
            var folders = IX.GetKeywordingFormNames(false, true);
            Assert.True(!folders.ContainsKey(doc) && folders.ContainsKey(both) && folders.ContainsKey(folder));
            Assert.Contains(IX.GetKeywordingFormNames2(), i => i.Name == "Email" && i.DocumentMask && !i.FolderMask && i.SearchMask);
        }

        [Fact]
        public void UnknownMaskAndAspect()
        {
            Assert.Null(IX.ReadMask("No such mask"));
            Assert.Null(IX.MaskCache["(11111111-2222-3333-4444-555555555555)"]);
            Assert.Equal(-1, IX.LookupMaskName("No such mask"));
            Assert.Equal(string.Empty, IX.LookupMaskNumber(999));
            Assert.False(IX.TestMask("999"));
            Assert.Null(IX.TryGetDocMaskCompat("No such mask"));
            Assert.Throws<ArgumentException>(() => IX.ReadAspect("No such aspect"));
            Assert.Null(IX.ReadAspect("No such aspect", throwError: false));
        }

        [Fact]
        public void WriteAndReadAspect()
        {
            var aspect = new ELOAspect { Name = "Address" };
            // The cast gives a type value that has no named member. MaxTextLength is checked when
            // the aspect is read by name below.
            aspect.Lines["STREET"] = new ELOAspectLine("STREET") { Type = (AspectLineType)3000, MaxTextLength = 80 };
            aspect.Lines["ZIP"] = new ELOAspectLine("ZIP") { Type = AspectLineType.ALTNUMBER };
            aspect.Lines["NOTE"] = new ELOAspectLine("NOTE") { Type = AspectLineType.ESALPLAINTEXT };
            IX.WriteAspect(aspect);
            // WriteAspect assigns the new aspect's Id onto the object.
            Assert.True(aspect.Id > 0);
            ELOAspect read = IX.ReadAspect(aspect.Guid);
            Assert.Equal("Address", read.Name);
            Assert.Equal(new[] { "NOTE", "STREET", "ZIP" }, read.Lines.Keys.OrderBy(i => i));
            Assert.Equal(AspectLineType.ALTNUMBER, read.Lines["ZIP"].Type);
            Assert.Equal(80, IX.ReadAspect("Address").Lines["STREET"].MaxTextLength);

            // an entry of a mask with the aspect keeps its text and number values
            var mask = new ELODocMask { Number = -1, Name = "Addressed", Flags = DocMaskFlags.DOCSORD | DocMaskFlags.SEARCHSORD };
            // The association is stored under the name "home", and on reading the aspect data it
            // comes back under "HOME".
            mask.AspectAssocs["home"] = new AspectAssoc { aspectId = aspect.Id };
            IX.WriteMask(mask);
            ELORepositoryNode node = IX.CreateNode("1");
            node.ShortName = "Addressed";
            node.MaskID = mask.Number;
            var values = new Dictionary<string, IndexValue> { ["NOTE"] = new IndexValue(), ["ZIP"] = new IndexValue() };
            values["NOTE"].SetIndexValue("back door");
            values["ZIP"].SetIndexValue(12345);
            ((Sord)node).aspects = new Dictionary<string, IList<IDictionary<string, IndexValue>>> { ["home"] = new List<IDictionary<string, IndexValue>> { values } };
            IX.WriteNode(node);
            var row = ((Sord)IX.ReadNode(node.GUID, ReadNodeFlags.ReturnAspects)).aspects["HOME"].Single();
            // The number 12345 comes back as the string "12345".
            Assert.Equal(("back door", "12345"), (row["NOTE"].stringValue, row["ZIP"].stringValue));
            mask.AspectAssocs.Clear(); // the last association removed
            IX.WriteMask(mask);
            // Writing a mask with no associations removes every association row for that mask.
            Assert.Equal(0, repo.Database.Scalar($"select count(*) from aspectassoc where maskid = {mask.Number}"));

            var update = new ELOAspect { Id = aspect.Id, Name = "Address" };
            update.Lines["CITY"] = new ELOAspectLine("CITY") { Type = (AspectLineType)3000 };
            // With mergeLines true the CITY line is added to the existing three lines. With false,
            // the next write replaces them all with CITY.
            IX.WriteAspect(update, mergeLines: true);
            Assert.Equal(new[] { "CITY", "NOTE", "STREET", "ZIP" }, IX.ReadAspect(aspect.Id.ToString()).Lines.Keys.OrderBy(i => i));
            IX.WriteAspect(update, mergeLines: false);
            Assert.Equal(new[] { "CITY" }, IX.ReadAspect(aspect.Id.ToString()).Lines.Keys);
        }

        [Fact]
        public void WriteAndGetKeywordList()
        {
            var list = new ELOKeyword { GroupName = "COLORS" };
            var warm = new ELOKeyword { ID = "A", Text = "warm" };
            warm.Children.Add(new ELOKeyword { ID = "AA", Text = "red" });
            list.Children.Add(warm);
            list.Children.Add(new ELOKeyword { ID = "B", Text = "cold" });
            // Writes the group with a two-level tree: warm with its child red, then cold.
            IX.WriteKeyword(list);
            ELOKeyword read = IX.GetKeyword("COLORS");
            Assert.Equal(new[] { "warm", "cold" }, read.Children.Select(i => i.Text));
            Assert.Equal("red", read.Children[0].Children.Single().Text);
            // A group that was never written gives an empty child list, not null.
            Assert.Empty(IX.GetKeyword("NOLIST").Children);
            // Writing a group again replaces all of its old entries.
            IX.WriteKeyword(new ELOKeyword { GroupName = "COLORS", Children = { new ELOKeyword { Text = "grey" } } });
            Assert.Equal(new[] { "grey" }, IX.GetKeyword("COLORS").Children.Select(i => i.Text));

            var many = new ELOKeyword { GroupName = "NUMBERS" };
            // 120 entries check that a long list is written and read back complete and in order.
            for (int i = 0; i < 120; i++) many.Children.Add(new ELOKeyword { Text = "n" + i });
            IX.WriteKeyword(many);
            Assert.Equal(many.Children.Select(i => i.Text), IX.GetKeyword("NUMBERS").Children.Select(i => i.Text));
        }

        [Fact]
        public void WriteSordTypeAndGetSordTypes()
        {
            IList<ELOSordType> builtIn = IX.GetSordTypes();
            IX.WriteSordType(new ELOSordType { ID = 9001, Name = "Drawing", Type = (SordTypeEnum)2, Extensions = new[] { "dwg", "dxf" } });
            // The new type is listed after every built-in type, in the same order as before.
            Assert.Equal(builtIn.Select(i => i.ID).Append(9001), IX.GetSordTypes().Select(i => i.ID));
            ELOSordType read = IX.GetSordTypes().Single(i => i.ID == 9001);
            Assert.Equal("Drawing", read.Name);
            // The extension was stored as "dxf", and HasExtension matches it given with a leading
            // dot.
            Assert.True(read.HasExtension(".dxf"));
            Assert.False(string.IsNullOrEmpty(read.GUID));
        }

        [Fact]
        public void CountersColorsAndIcons()
        {
            // With true, the counter is raised and its new value returned: 1, then 2. With false
            // it is only read, giving 2 again.
            Assert.Equal(1, IX.GetCounter("INVOICE", true));
            Assert.Equal(2, IX.GetCounter("INVOICE", true));
            Assert.Equal(2, IX.GetCounter("INVOICE", false));
            Assert.Contains("INVOICE", IX.GetCounterNames());
            // Row 6 has status 1, and only "Red" is expected from GetColorList, so that row must
            // be left out.
            repo.Database.Scalar("insert into elocolor (colorno, colorname, colorid, colorstatus) values (5, 'Red', 255, 0), (6, 'Gone', 1, 1) returning 1");
            Assert.Equal(new[] { "Red" }, IX.GetColorList().Select(i => i.Name));
            // The bitmap is disposed by the using declaration.
            using var bitmap = IX.GetIconBitmap();
            Assert.True(bitmap.Width > 0);
        }
    }
}
