/*
 * Plain data holders for document content, storage areas, store requests, public downloads, sort
 * types and entry history, with only three small pieces of logic. ELODocPath resolves its full
 * text and preview paths against its base Path through one shared helper. ELOSordType matches a
 * file extension against its list while ignoring case, dots and surrounding spaces.
 * ELOPublicDownload and ELOPublicDownloadOptions each carry an object from the Index Server client
 * library next to their own separate properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// One stored version of a document.
    /// </summary>
    public class ELODocVersion
    {
        public int DocumentID { get; set; }
        public string GUID { get; set; }
        public string Version { get; set; }
        public string Comment { get; set; }
        public string DocumentMD5 { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public int UserID { get; set; }
        public int OwnerId { get; set; }
        public string OwnerName { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public bool IsWorkVersion { get; set; }
        public bool IsDeleted { get; set; }
        public bool Milestone { get; set; }
        public string Timestamp { get; set; }
        public string TimestampSync { get; set; }
        public string PhysicalPath { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// A storage area for document files.
    /// </summary>
    public class ELODocPath
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string FullTextPath { get; set; }
        public string PreviewPath { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ScatterInfo { get; set; }

        /// <summary>The full text path; a relative one is taken below <see cref="Path"/>.</summary>
        public string GetFullFullTextPath()
        {
            // Example: Path "D:\store" and FullTextPath "ft" give "D:\store\ft"; a rooted
            // FullTextPath is returned as given.
            return GetFullPath(FullTextPath);
        }

        /// <summary>The preview path; a relative one is taken below <see cref="Path"/>.</summary>
        public string GetFullPreviewPath()
        {
            return GetFullPath(PreviewPath);
        }

        private string GetFullPath(string subPath)
        {
            // The sub path comes back unchanged when it is null or empty (so null stays null),
            // when it is already rooted, or when there is no base Path to put in front of it.
            if (string.IsNullOrEmpty(subPath) || System.IO.Path.IsPathRooted(subPath) || string.IsNullOrEmpty(Path))
                return subPath;
            return System.IO.Path.Combine(Path, subPath);
        }
    }

    public class ELOStoreDocumentParameters
    {
        public string DocFileName { get; set; }
        public Stream DocFileStream { get; set; }
        public string ShortName { get; set; }
        public string MemoText { get; set; }
        public DateTime InsertDate { get; set; }
        public DateTime ExternalDate { get; set; }
        public string KeywordingFormName { get; set; }
        public string[] KeywordingFormIndexes { get; set; }
        public string[] KeywordingFormValues { get; set; }
        public IDictionary<string, string> Metadata { get; set; }
        public string ParentGuid { get; set; }
        public string VersionNumber { get; set; }
        public string VersionComment { get; set; }
    }

    public class ELOStoreDocumentOptions
    {
        public string ObjectID { get; set; }
        public string FileName { get; set; }
        public Stream FileStream { get; set; }
        public string Version { get; set; }
        public string Comment { get; set; }
    }

    public class ELOPublicDownload
    {
        /// <summary>
        /// Builds an empty PublicDownload, so InnerDownload is not null after this constructor.
        /// </summary>
        public ELOPublicDownload()
            : this(new PublicDownload())
        {
        }

        /// <summary>
        /// The given object is stored without a null check. The other properties are separate
        /// fields and are neither filled from it nor written back to it.
        /// </summary>
        public ELOPublicDownload(PublicDownload download)
        {
            InnerDownload = download;
        }

        public PublicDownload InnerDownload { get; private set; }
        public int ObjId { get; set; }
        public int DocId { get; set; }
        public string AttachmentCode { get; set; }
        public string GUID { get; set; }
        public string Expiration { get; set; }
        public string FileName { get; set; }
        public int UserId { get; set; }
    }

    public class ELOPublicDownloadOptions
    {
        /// <summary>
        /// Starts as a new PublicDownloadOptions but can be replaced, or set to null, through the
        /// setter. ObjId and DocId are strings here, while ELOPublicDownload keeps them as int.
        /// </summary>
        public PublicDownloadOptions InnerOptions { get; set; } = new PublicDownloadOptions();
        public string ObjId { get; set; }
        public string DocId { get; set; }
        public int Remaining { get; set; }
        public bool ContentDispositionAttachment { get; set; }
        public bool FileNameFromSordName { get; set; }
    }

    /// <summary>
    /// A sord type: the kind of a folder or document, with the file extensions that belong to it.
    /// </summary>
    public class ELOSordType
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string NameTranslationKey { get; set; }
        public string PackageName { get; set; }
        public SordTypeEnum Type { get; set; }
        public string[] Extensions { get; set; }

        /// <summary>True if the extension (with or without leading dot) belongs to this type.</summary>
        public bool HasExtension(string extension)
        {
            // An empty or null extension, or no extension list at all, gives false.
            if (string.IsNullOrEmpty(extension) || Extensions == null)
                return false;
            // TrimStart removes every leading dot, so ".pdf" and "..pdf" both become "pdf". Spaces
            // on the argument are not trimmed.
            string ext = extension.TrimStart('.');
            // Each listed extension is made null-safe and has its spaces and leading dots removed
            // before an ordinal, case-insensitive compare. Example: the list { " .PDF" } with the
            // argument "pdf" gives true.
            return Extensions.Any(i => string.Equals((i ?? string.Empty).Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One state of an entry from its history (objhistory).</summary>
    public class ELOSordHistory
    {
        public string GUID { get; set; }
        public string ObjectGuid { get; set; }
        public string TimeStamp { get; set; }
        public int Status { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
