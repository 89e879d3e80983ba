/*
 * Tests the XPO layer on PostgreSQL directly. XpoHelper opens sessions on the test database, and
 * each persistent type from ConnectionHelper is expected to have its table. objekte rows and their
 * relation rows are saved and read back through a second session, and criteria strings must select
 * the expected rows. Sequence values must keep growing. Each test instance opens one session
 * handle and disposes it afterwards, and NewObject is the shared way to create a saved object with
 * an optional parent link.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Npgsql;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>The XPO replacement on PostgreSQL, reached through XpoHelper and the project's persistent classes.</summary>
    public sealed class XpoTests : IClassFixture<TestDatabase>, IDisposable
    {
        readonly TestDatabase db;
        readonly XpoSessionHandle handle;

        public XpoTests(TestDatabase db)
        {
            this.db = db;
            // SchemaUpdateMode.None: no restriction, the schema is updated (as ELOIXWrapperXpo does by default)
            handle = XpoHelper.GetSessionHandle(db.ConnectionString, ConnectionHelper.GetPersistentTypes(), SchemaUpdateMode.None);
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test opens and disposes its own
        /// handle.
        /// </summary>
        public void Dispose() => handle.Dispose();

        /// <summary>
        /// The object is saved first so it has an objid; with a parent, a relation row follows
        /// whose ordinal copies that objid.
        /// </summary>
        objekte NewObject(string shortName, objekte parent)
        {
            var obj = new objekte(handle.Session) { objshort = shortName, objparent = parent, objtype = 254 };
            obj.Save();
            if (parent != null)
                new relation(handle.Session) { CompoundKey1 = new relation.CompoundKey1Struct { parentid = parent, objectid = obj }, ordinal = obj.objid }.Save();
            return obj;
        }

        [Fact]
        public void TablesOfThePersistentTypesAreCreated()
        {
            // Npgsql does not accept the XpoProvider key, so it is cut from the connection string
            // before a plain connection is opened.
            using var conn = new NpgsqlConnection(System.Text.RegularExpressions.Regex.Replace(db.ConnectionString, @"XpoProvider=[^;]*;?", ""));
            conn.Open();
            foreach (Type type in ConnectionHelper.GetPersistentTypes())
            {
                // Table names come from XPO's class info, so the check follows any table mapping
                // on the persistent classes.
                string table = handle.Session.GetClassInfo(type).TableName;
                using var cmd = new NpgsqlCommand("select count(*) from information_schema.tables where table_name = @t", conn);
                cmd.Parameters.AddWithValue("t", table);
                Assert.True(Convert.ToInt32(cmd.ExecuteScalar()) == 1, "missing table " + table);
            }
            // Count() runs a real query against the docmasks table and expects it to be empty.
            Assert.Equal(0, handle.Session.Evaluate(typeof(docmasks), CriteriaOperator.Parse("Count()"), null));
        }

        [Fact]
        public void SavedObjectsAreFoundAgain()
        {
            objekte parent = NewObject("Parent", null);
            objekte a = NewObject("A", parent), b = NewObject("B", parent);

            // A second handle reads from the database rather than from the first session's cache,
            // so the find shows the rows were really written.
            using var other = XpoHelper.GetSessionHandle(db.ConnectionString, ConnectionHelper.GetPersistentTypes());
            objekte found = other.Session.FindObject<objekte>(CriteriaOperator.Parse("objguid = ?", a.objguid));
            Assert.Equal(a.objid, found.objid);
            Assert.Equal("A", found.objshort);
            Assert.Equal(parent.objid, found.objparent.objid);

            // Descending ordinal puts b before a, since b was saved later and its ordinal is its
            // higher objid.
            var relations = new XPCollection<relation>(other.Session, CriteriaOperator.Parse("CompoundKey1.parentid = ? And relstatus = 0", parent.objid),
                new SortProperty("ordinal", SortingDirection.Descending));
            Assert.Equal(new[] { b.objid, a.objid }, relations.Select(r => r.CompoundKey1.objectid.objid));

            found.objshort = "A2";
            found.Save();
            // Reload pulls the change made through the other session into a.
            a.Reload();
            Assert.Equal("A2", a.objshort);
        }

        [Fact]
        public void CriteriaSelectWhatTheyShould()
        {
            objekte p = NewObject("P", null), q = NewObject("Q", null);
            objekte c1 = NewObject("Child One", p), c2 = NewObject("child two", p), d = NewObject("Child Three", q);
            Session s = handle.Session;
            int[] Ids(string criteria, params object[] args) =>
                new XPCollection<objekte>(s, CriteriaOperator.Parse(criteria, args)).Select(o => o.objid).OrderBy(i => i).ToArray();
            int[] children = { c1.objid, c2.objid };

            // The join form finds objekte with a relation row under p, and the objparent form must
            // give the same two children.
            Assert.Equal(children, Ids("[<relation>][^.objid = CompoundKey1.objectid And CompoundKey1.parentid = ?]", p.objid));
            Assert.Equal(children, Ids("objparent.objid = ?", p.objid));
            // lower() matches only "child two". Like with "Child%" is expected to be
            // case-sensitive, so "child two" is left out of the next result.
            Assert.Equal(new[] { c2.objid }, Ids("lower(objshort) = ?", "child two"));
            Assert.Equal(new[] { c1.objid, d.objid }, Ids("objshort Like ?", "Child%"));
            Assert.Equal(new[] { p.objid, d.objid }, Ids("objshort In (?)", new[] { "P", "Child Three" }));
            // The In list also holds q, which the objparent = p condition then removes.
            Assert.Equal(children, new XPCollection<objekte>(s, CriteriaOperator.And(new InOperator("objid", new[] { c1.objid, c2.objid, q.objid }),
                CriteriaOperator.Parse("objparent = ?", p))).Select(o => o.objid).OrderBy(i => i));
        }

        [Fact]
        public void SequenceValuesIncrease()
        {
            objekte obj = NewObject("S", null);
            // Both values are expected to be above the id just saved, and the second to be above
            // the first.
            int first = XpoHelper.GetNextSequenceValue(handle.Session, typeof(objekte));
            int second = XpoHelper.GetNextSequenceValue(handle.Session, typeof(objekte));
            Assert.True(first > obj.objid && second > first, $"{obj.objid} < {first} < {second}");
        }
    }
}
