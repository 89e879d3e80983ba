/*
 * Tests map domains and their key/value data, the export and re-import of translations through
 * JSON, and configuration rows. Map tests declare a domain and call EnsureAdditionalTables before
 * any WriteMap. The translation test exports from the shared fixture into a file, then imports
 * that file into a second, emptied Repository, so the counts it asserts come only from the export.
 */
using System;
using System.IO;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Maps, translations, configuration entries.</summary>
    public class MapTranslationTests : IClassFixture<Repository>
    {
        private readonly Repository repo;

        public MapTranslationTests(Repository repo) => this.repo = repo;

        [Fact]
        public void MapIsWrittenAndReadBack()
        {
            // WriteMapDomain returns true only when it creates the domain, so the second call with
            // the same arguments returns false.
            Assert.True(repo.IX.WriteMapDomain("invoices", 5));
            Assert.False(repo.IX.WriteMapDomain("invoices", 5));
            repo.IX.EnsureAdditionalTables();

            var map = new ELOMapData("invoices", "42");
            map.SetValue("TOTAL", "17.50", null, false);
            // The second value carries bytes together with a content type, and the last argument
            // marks it as binary.
            map.SetValue("SCAN", new byte[] { 1, 2, 3 }, "application/octet-stream", true);
            // WriteMap assigns the map's GUID onto the passed object.
            repo.IX.WriteMap(map);
            Assert.False(string.IsNullOrEmpty(map.GUID));
            map.SetValue("TOTAL", "18.00", null, false);
            // Writes TOTAL again, and the read below must show "18.00", so the later value
            // replaces the earlier one.
            repo.IX.WriteMap(map, null);

            ELOMapData read = repo.IX.GetMapData("42", new ELOMapName { MapName = "invoices" }, new[] { "TOTAL" });
            Assert.Equal(2, read.KeyValues.Count);
            Assert.Equal("18.00", read.KeyValues.Find(i => i.Key == "TOTAL").Value);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.KeyValues.Find(i => i.Key == "SCAN").ByteValue);
            // An id with nothing stored returns a map with no values instead of null.
            Assert.Empty(repo.IX.ReadMap("invoices", "43").KeyValues);
            // The id "x" is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => repo.IX.WriteMap(new ELOMapData("invoices", "x")));
        }

        [Fact]
        public void TranslationsTravelThroughJsonIntoAFreshRepository()
        {
            // the confidentiality seed wrote its translations in German, English and Chinese
            Assert.Equal("Vertraulich", repo.IX.GetTranslations(new[] { "ELO.CONFIDENTIAL.LEVEL.CONFIDENTIAL" }, "de")["ELO.CONFIDENTIAL.LEVEL.CONFIDENTIAL"]);
            string file = Path.Combine(repo.Database.DocBasePath, "translations.json");
            repo.IX.ExportTranslationsToJsonFile(file);

            // A second Repository gives an independent database, and the using declaration
            // disposes it when the test ends.
            using var fresh = new Repository();
            // The returning clause gives Scalar a value to read while the table is being emptied.
            fresh.Database.Scalar("delete from translations returning 1");
            // The returned number counts the translation rows inserted from the file: five here.
            Assert.Equal(5, fresh.IX.ImportTranslationsFromJsonFile(file));
            var values = fresh.IX.GetTranslations(new[] { "ELO.CONFIDENTIAL.LEVEL.PUBLIC" }, "en");
            Assert.Equal("Public", values["ELO.CONFIDENTIAL.LEVEL.PUBLIC"]);

            string changed = File.ReadAllText(file).Replace("\"Public\"", "\"Open\"");
            // With overwriteExisting false, the changed value is skipped: nothing is counted and
            // "Public" stays.
            Assert.Equal(0, fresh.IX.ImportTranslationsFromJson(changed, overwriteExisting: false));
            Assert.Equal("Public", fresh.IX.GetTranslations(new[] { "ELO.CONFIDENTIAL.LEVEL.PUBLIC" }, "en")["ELO.CONFIDENTIAL.LEVEL.PUBLIC"]);
            // By default import overwrites, and only the one changed value is counted.
            Assert.Equal(1, fresh.IX.ImportTranslationsFromJson(changed));
            Assert.Equal("Open", fresh.IX.GetTranslations(new[] { "ELO.CONFIDENTIAL.LEVEL.PUBLIC" }, "en")["ELO.CONFIDENTIAL.LEVEL.PUBLIC"]);

            // Blank input throws ArgumentException, while malformed JSON may fail with any
            // exception type.
            Assert.Throws<ArgumentException>(() => fresh.IX.ImportTranslationsFromJson(" "));
            Assert.ThrowsAny<Exception>(() => fresh.IX.ImportTranslationsFromJson("{ not json"));
        }

        [Fact]
        public void ConfigurationEntryIsStoredUnderItsComponent()
        {
            // The arguments are the configuration id, the package and the component, matching the
            // columns checked below.
            repo.IX.WriteConfiguration(4711, "mypackage", "flows");
            Assert.Equal(1, repo.Database.Scalar("select count(*) from configurations where cfgid = 4711 and cfgcomponent = 'flows' and cfgpackage = 'mypackage'"));
        }
    }
}
