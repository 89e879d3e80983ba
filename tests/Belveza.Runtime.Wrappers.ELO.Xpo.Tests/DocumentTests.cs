/*
 * xUnit tests that drive the ELO wrapper's document API end to end against one shared Repository
 * fixture: storing and versioning documents, downloading by version, MD5 lookup, public downloads,
 * sord types, attachments and signatures, rendition paths, extra document paths, postbox delivery
 * and error cases. Because every test in the class works on the same repository, each one makes
 * its own GUID-named folders and scratch directories and measures counts relative to a value read
 * first. Scratch, StoreText and Download are the shared helpers that most tests build on, and
 * results are sometimes checked directly in the database through repo.Database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Documents and versions, reading them back, document paths, public downloads and postbox.</summary>
    public class DocumentTests : IClassFixture<Repository>
    {
        /// <summary>
        /// xUnit creates one Repository for the whole class and hands it to every test, so data
        /// left by one test is visible to the others.
        /// </summary>
        private readonly Repository repo;
        private ELOIXWrapperXpo IX => repo.IX;

        public DocumentTests(Repository repo) => this.repo = repo;

        /// <summary>
        /// Each call makes a fresh directory named by a new GUID, so two files of the same name in
        /// one test (doc.sig at 715 and 720) never collide. With text null only the path is
        /// returned and no file exists, which suits download targets (680) and the missing-file
        /// case (809).
        /// </summary>
        private string Scratch(string name, string text = null)
        {
            string dir = Path.Combine(repo.Config.DocBasePath, "caller", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            if (text != null) File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Each stored document gets its own new folder under node "1", and its name and extension
        /// form the file name; for example, "typed" with ".pdf" is stored as typed.pdf, as version
        /// "1" with the comment "first". The returned string is used as the document's GUID by the
        /// callers.
        /// </summary>
        private string StoreText(string name, string text, string extension = ".txt")
        {
            ELORepositoryNode folder = IX.CreateNode("1");
            folder.ShortName = "Docs " + Guid.NewGuid().ToString("N");
            // The folder is written before the store because StoreDocument refers to it by
            // folder.GUID.
            IX.WriteNode(folder);
            return IX.StoreDocument(new ELOStoreDocumentParameters
            {
                ParentGuid = folder.GUID, ShortName = name, DocFileName = name + extension,
                DocFileStream = new MemoryStream(Encoding.UTF8.GetBytes(text)), VersionNumber = "1", VersionComment = "first",
            });
        }

        /// <summary>
        /// Extension and MD5 come back by ref and are dropped here. The default docId 0 is expected
        /// to give the work version: at 679 it returns "version two".
        /// </summary>
        private string Download(string guid, int docId = 0)
        {
            var stm = new MemoryStream();
            string ext = null, md5 = null;
            IX.DownloadDocument(guid, stm, ref ext, new ELOTransferStatus(), ref docId, ref md5);
            return Encoding.UTF8.GetString(stm.ToArray());
        }

        /// <summary>
        /// Convert.ToHexString gives uppercase hex. FindMD5Entries gets lowercase at 687 and
        /// uppercase at 712, so its lookup is expected to ignore case.
        /// </summary>
        private static string Md5(string text) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));

        [Fact]
        public void CallerStoresTwoVersionsDownloadsEachFindsItByMd5AndPublishesIt()
        {
            // Read first so that the final check is relative to documents stored by other tests;
            // the +1 at 676 implies that StoreText's document counts under "Basic entry".
            int before = IX.CountDocumentsByMask("Basic entry");
            string guid = StoreText("test", "version one");
            string v2File = Scratch("test.txt", "version two");
            IX.StoreDocumentVersion(new ELOStoreDocumentOptions { ObjectID = guid, FileName = v2File, Version = "2", Comment = "second" }, null);

            // Ordering by DocumentID makes versions[0] the first stored version, provided new
            // versions get higher IDs.
            ELODocVersion[] versions = IX.GetDocumentVersions(guid).OrderBy(v => v.DocumentID).ToArray();
            Assert.Equal(new[] { "1", "2" }, versions.Select(v => v.Version));
            Assert.Equal(new[] { "first", "second" }, versions.Select(v => v.Comment));
            Assert.Equal(new[] { Md5("version one"), Md5("version two") }, versions.Select(v => v.DocumentMD5));
            Assert.All(versions, v => Assert.Equal("Administrator", v.OwnerName));
            // The second version is both the work version and the last document ID handed out.
            Assert.Equal(versions[1].DocumentID, IX.GetDocumentWorkVersion(guid).DocumentID);
            Assert.Equal(versions[1].DocumentID, IX.GetLastDocId());
            Assert.Equal(before + 1, IX.CountDocumentsByMask("Basic entry"));

            Assert.Equal("version one", Download(guid, versions[0].DocumentID));
            Assert.Equal("version two", Download(guid));
            // The target has no extension and no file yet; DownloadDocument rewrites it through
            // ref, appending ".txt".
            string target = Scratch("copy");
            IX.DownloadDocument(guid, ref target, new ELOTransferStatus());
            Assert.Equal(".txt", Path.GetExtension(target));
            Assert.Equal("version two", File.ReadAllText(target));
            IX.DownloadDocument(guid, ref target, new ELOTransferStatus()); // the name already has the extension
            Assert.Equal("version two", File.ReadAllText(target));

            ELOFindMD5Entry hit = Assert.Single(IX.FindMD5Entries(Md5("version one").ToLower()));
            // The MD5 hit identifies both the sord and the exact version (the first one), not only
            // the object.
            Assert.Equal((IX.GetSordID(guid), versions[0].DocumentID), (hit.SordId, hit.DocId));

            // With the file name taken from the sord name, "test" plus the stored extension gives
            // "test.txt". The download points at the work version, versions[1].
            ELOPublicDownload pd = IX.RegisterPublicDownload(new ELOPublicDownloadOptions { ObjId = guid, FileNameFromSordName = true, ContentDispositionAttachment = true });
            // A predicate is used because other tests may have registered public downloads too.
            ELOPublicDownload listed = Assert.Single(IX.GetPublicDownloads(), d => d.GUID == pd.GUID);
            Assert.Equal(("test.txt", versions[1].DocumentID, "attachment"), (listed.FileName, listed.DocId, listed.AttachmentCode));
        }

        [Fact]
        public void StoredDocumentsTakeTheSordTypeOfTheirExtension()
        {
            IList<ELOSordType> types = IX.GetSordTypes();
            // Returning the existing count implies that types already present are not added again.
            Assert.Equal(types.Count, IX.EnsureSordTypes());
            // HasExtension is expected to accept an extension with or without its dot.
            ELOSordType pdf = Assert.Single(types, t => t.HasExtension(".pdf")), txt = Assert.Single(types, t => t.HasExtension("txt"));
            Assert.Contains(types, t => t.ID < 254);
            // The display name follows the current UI language, so the expected text depends on
            // the machine running the test.
            Assert.Equal(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "PDF-Dokument" : "PDF document", pdf.DisplayName);
            // Both documents are named "typed", and the test expects the node type to follow the
            // stored extension.
            Assert.Equal(pdf.ID, IX.ReadNode(StoreText("typed", "%PDF", ".pdf")).Type);
            Assert.Equal(txt.ID, IX.ReadNode(StoreText("typed", "text")).Type);
        }

        [Fact]
        public void AttachmentTakesItsStreamAndSignatureJoinsTheWorkVersion()
        {
            string guid = StoreText("signed", "content");
            IX.AddAttachment(guid, "note.txt", new MemoryStream(Encoding.UTF8.GetBytes("attached")));
            // AddAttachment's own result is not used; the attachment's doc ID is found through the
            // MD5 of its content instead.
            int attachId = Assert.Single(IX.FindMD5Entries(Md5("attached"))).DocId;
            Assert.Equal("attached", Download(guid, attachId));

            IX.AddSignature(guid, Scratch("doc.sig", "signature"));
            // The signature is linked from the dochistory row of the work version, so its doc ID
            // is read straight from the database.
            int sigId = (int)repo.Database.Scalar($"select docsignature from dochistory where documentid = {IX.GetDocumentWorkVersion(guid).DocumentID}");
            Assert.Equal("signature", Download(guid, sigId));
            Assert.Throws<ArgumentException>(() => IX.AddSignature("(00000000-0000-0000-0000-000000000000)", Scratch("x.sig", "x")));

            // This overload takes a content file and a signature file by path, under the "Basic
            // entry" mask, with "1" as the version.
            string stored = IX.StoreDocument(Scratch("doc.txt", "signed content"), Scratch("doc.sig", "its signature"), "stored signed", null,
                DateTime.Now, DateTime.Now, "Basic entry", null, null, "1", null);
            // Storing with a signature still makes only one version, and the signature hangs on
            // that version (723).
            int workId = Assert.Single(IX.GetDocumentVersions(stored)).DocumentID;
            sigId = (int)repo.Database.Scalar($"select docsignature from dochistory where documentid = {workId}");
            Assert.Equal("its signature", Download(stored, sigId));
        }

        [Fact]
        public void DocumentPathsFulltextAndFlags()
        {
            string guid = StoreText("paths", "some words");
            int docId = IX.GetDocumentWorkVersion(guid).DocumentID;
            // ObjectId means the first argument is a GUID, and MustExist makes a missing file give
            // null (738, 817) instead of a path.
            string file = IX.GetDocumentPath(guid, GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.MustExist);
            Assert.StartsWith(Path.Combine(repo.Config.DocBasePath, "basis", "data"), file);
            // DocumentId means the first argument is a document ID; both ways must resolve to the
            // same file.
            Assert.Equal(file, IX.GetDocumentPath(docId.ToString(), GetDocumentPathFlags.DocumentId));
            Assert.True(IX.TryResolveDocumentFile(guid, out ELOResolvedDocumentFileInfo resolved));
            Assert.Equal((docId, file), (resolved.DocId, resolved.FilePath));
            // A new document without renditions is listed for preview, thumbnail and full-text
            // creation.
            Assert.Contains(IX.FindDocsForPreviewThumbFulltextCreation("SizeEmpty").Cast<elodmdocs>(), d => d.docid == docId);
            Assert.Null(IX.GetDocumentPath(guid, GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.FullText | GetDocumentPathFlags.MustExist));
            // A missing full text gives an empty string, not null.
            Assert.Equal(string.Empty, IX.GetFulltextContent(guid, docId.ToString()));

            // The "ft" prefix plus the doc ID, written against that doc ID, stores the full-text
            // rendition rather than new content. The MD5 and download at 745 and 746 show the
            // original is untouched.
            IX.WriteDocument("ft" + docId + ".txt", "1", null, new MemoryStream(Encoding.UTF8.GetBytes("SOME WORDS")), docId);
            Assert.Equal("SOME WORDS", IX.GetFulltextContent(guid, docId.ToString()));
            string ext = null, md5 = null;
            IX.DownloadDocument(guid, new MemoryStream(), ref ext, new ELOTransferStatus(), ref docId, ref md5);
            Assert.Equal(Md5("some words"), md5);
            Assert.Equal("some words", Download(guid));
            // Once a full text exists, the document drops out of the creation list.
            Assert.DoesNotContain(IX.FindDocsForPreviewThumbFulltextCreation("SizeEmpty").Cast<elodmdocs>(), d => d.docid == docId);
            IX.SetFulltextFlag(guid);
            // SetFulltextFlag sets bit 64 of objflags by default and clears it when given false.
            Assert.Equal(64, repo.Database.Scalar($"select objflags & 64 from objekte where objguid = '{guid}'"));
            IX.SetFulltextFlag(guid, false);
            Assert.Equal(0, repo.Database.Scalar($"select objflags & 64 from objekte where objguid = '{guid}'"));

            var rendition = GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.MustExist;
            Assert.Null(IX.GetDocumentPath(guid, rendition | GetDocumentPathFlags.Preview));
            // "p" and "t" prefixes store the preview and the thumbnail renditions of the same doc
            // ID.
            IX.WriteDocument("p" + docId + ".txt", "1", null, new MemoryStream(new byte[] { 1 }), docId);
            IX.WriteDocument("t" + docId + ".png", "1", null, new MemoryStream(new byte[] { 2 }), docId);
            // The preview file lies three directory levels below basis/preview.
            Assert.Equal(Path.Combine(repo.Config.DocBasePath, "basis", "preview"), Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(IX.GetDocumentPath(guid, rendition | GetDocumentPathFlags.Preview)))));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(IX.GetDocumentPath(guid, rendition | GetDocumentPathFlags.Thumbnail)));
            Assert.Equal("some words", Download(guid));
        }

        [Fact]
        public void WrittenDocumentPathTakesDocuments()
        {
            string dir = Path.GetDirectoryName(Scratch("x"));
            // The path name is not known before it is written.
            Assert.False(IX.TestDocumentPath(new ELODocPath { Name = "extra" }));
            IX.WriteDocumentPath("extra", dir);
            // The path is found by name whatever its case.
            Assert.True(IX.TestDocumentPath(new ELODocPath { Name = "EXTRA" }));
            elodmdocs doc = IX.WriteDocument(Scratch("a.txt", "abc"), "extra");
            string stored = IX.GetDocumentPath(doc.docid.ToString(), GetDocumentPathFlags.DocumentId | GetDocumentPathFlags.MustExist);
            Assert.StartsWith(dir, stored);
            Assert.Equal("abc", File.ReadAllText(stored));
            // The explicit doc ID decides what is downloaded; "1" stands in the object position.
            Assert.Equal("abc", Download("1", doc.docid));

            IX.WriteDocumentPath(new ELODocPath { Name = "extra", Path = dir, PreviewPath = "prev", ScatterInfo = 3 });
            // A count of exactly 1 shows that rewriting "extra" updated its row rather than adding
            // one. A relative PreviewPath is stored joined to Path.
            Assert.Equal(1, repo.Database.Scalar($"select count(*) from elodmpath where pathname = 'extra' and previewpath = '{Path.Combine(dir, "prev")}'"));

            // scattered by MD5: the same content written again over its file
            IX.WriteDocumentPath(new ELODocPath { Name = "md5", Path = dir, ScatterInfo = 4 });
            elodmdocs md5Doc = IX.WriteDocument(Scratch("m.txt", "same"), "md5");
            // mayOverWrite lets the same content be written again under the existing doc ID.
            IX.WriteDocument(Scratch("m.txt", "same"), "md5", docId: md5Doc.docid, mayOverWrite: true);
            Assert.Equal("same", Download("1", md5Doc.docid));
        }

        [Fact]
        public void SendToPostboxPutsFilesIntoTheUsersPostbox()
        {
            string box = Path.GetDirectoryName(Scratch("x"));
            var user = new ELOUserInfo { UserName = "Postie", Postbox = box, Password = "pw" };
            IX.WriteUser(user);
            // Delivery works by user name and by ID; the second overload also renames the file.
            IX.SendToPostbox("Postie", Scratch("a.txt", "A"));
            IX.SendToPostbox(user.ID, Scratch("b.txt", "B"), "renamed.txt");
            string moved = Scratch("c.txt", "C");
            // With the last argument true the source is moved, so it is gone afterwards (799).
            IX.SendToPostbox(user.ID, moved, null, true);
            var when = new DateTime(2020, 5, 1, 12, 0, 0);
            // With a stream, the given time becomes the file's last write time (800).
            IX.SendToPostbox(user.ID, "d.txt", when, new MemoryStream(Encoding.UTF8.GetBytes("D")));

            Assert.Equal(new[] { "A", "B", "C", "D" }, new[] { "a.txt", "renamed.txt", "c.txt", "d.txt" }.Select(f => File.ReadAllText(Path.Combine(box, f))));
            Assert.False(File.Exists(moved));
            Assert.Equal(when, File.GetLastWriteTime(Path.Combine(box, "d.txt")));
            Assert.Throws<ArgumentException>(() => IX.SendToPostbox("Nobody", Scratch("e.txt", "E")));
            // Administrator is expected to fail like an unknown user, unlike Postie, whose Postbox
            // was set at 789.
            Assert.Throws<ArgumentException>(() => IX.SendToPostbox("Administrator", Scratch("f.txt", "F")));
        }

        [Fact]
        public void UnknownDocumentsAndMissingFilesAreReported()
        {
            string guid = StoreText("gone", "soon missing");
            // A version from a file that does not exist fails with FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => IX.StoreDocumentVersion(guid, Scratch("missing.txt"), null));
            // Assert.Throws demands exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => IX.GetDocumentPath("99999", GetDocumentPathFlags.DocumentId));
            Assert.Throws<Exception>(() => Download(guid, 99999));
            Assert.Throws<ArgumentException>(() => IX.AddAttachment("(00000000-0000-0000-0000-000000000000)", "a.txt", new MemoryStream()));
            Assert.Throws<ArgumentException>(() => IX.FindMD5Entries(""));
            Assert.Throws<ArgumentException>(() => IX.CountDocumentsByMask("No such mask"));

            // Without flags the path is returned whether or not the file exists, which lets the
            // test delete it.
            File.Delete(IX.GetDocumentPath(guid));
            Assert.Null(IX.GetDocumentPath(guid, GetDocumentPathFlags.ObjectId | GetDocumentPathFlags.MustExist));
            Assert.False(IX.TryResolveDocumentFile(guid, out _));
            // With the file gone, resolving gives null or false, but downloading throws.
            Assert.Throws<FileNotFoundException>(() => Download(guid));
            // ThrowsAny accepts any exception type, because only a failure is expected here.
            Assert.ThrowsAny<Exception>(() => ELOSharedFolderHelper.CreateSharedFolder(repo.Config.DocBasePath, "elo")); // no share here: said, not hidden
        }
    }
}
