using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using EloixClient.IndexServer;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// Base of the ELO Index Server wrappers: holds the active user and gives the short overloads of the
    /// operations, which a wrapper implements in their full forms.
    /// </summary>
    public abstract class ELOIXWrapperBase
    {
        protected int m_activeUserId = 0;
        protected string m_activeUserName = null;
        protected ELOUserProfile m_userProfile = null;

        #region Operations a wrapper implements

        public abstract string GetArcName();
        public abstract string GetArcPath(string guidObject, string delimiter, bool includeLast);
        public abstract string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder, string arcIndex, string startParent, bool folderCheck);
        public abstract void MoveObject(string guidObject, string guidParent, int manSortIndex);
        public abstract string StoreDocument(ELOStoreDocumentParameters parameters);
        public abstract string StoreDocumentVersion(ELOStoreDocumentOptions options, ELOTransferStatus transferStatus);
        public abstract void AddAttachment(string targetId, string fileName, Stream inputStream, string comment, string version);
        public abstract void AddSignature(string targetId, string fileName);
        public abstract string GetFulltextContent(string guid, string docId, ref EditInfo einfo);
        public abstract Hashtable GetKeywordingFormNames(bool documentForms, bool structureForms, bool searchForms);
        public abstract ELOKeyword GetKeyword(string groupName, bool useCache);
        public abstract ELOUserProfile ReadUserProfile(string userId);
        public abstract ELOUserInfo[] GetGroupMembers(string[] groupNames, bool recursive);
        public abstract void DeleteNotes(string[] noteIds);

        #endregion

        #region Properties

        /// <summary>The profile of the active user, read on first use and again when another user is active.</summary>
        public ELOUserProfile UserProfile
        {
            get
            {
                if (m_userProfile == null || m_userProfile.UserId != m_activeUserId.ToString())
                    m_userProfile = ReadUserProfile(m_activeUserId.ToString());
                return m_userProfile;
            }
        }

        /// <summary>The document version a wrapper stored or read last, if it keeps one.</summary>
        public ELODocVersion LastDocVersion { get; protected set; }

        public bool IncludeDeleted { get; set; }

        /// <summary>Name of the active user; looked up by its id if the wrapper has not set it.</summary>
        public string ActiveUserName
        {
            get { return m_activeUserName ?? (m_activeUserId > 0 ? ResolveUserName(m_activeUserId) : null); }
        }

        #endregion

        #region Short forms

        public string GetArcPath(string guidObject, string delimiter)
        {
            return GetArcPath(guidObject, delimiter, true);
        }

        public string LookupRepositoryPath(string arcPath, string delimiter)
        {
            return LookupRepositoryPath(arcPath, delimiter, false, null);
        }

        public string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder)
        {
            return LookupRepositoryPath(arcPath, delimiter, create, sortOrder, null, null);
        }

        public string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder, string arcIndex, string startParent)
        {
            return LookupRepositoryPath(arcPath, delimiter, create, sortOrder, arcIndex, startParent, false);
        }

        public string CreateRepositoryPath(string arcPath, string delimiter, string sortOrder = null, string arcIndex = null, string startParent = null)
        {
            return LookupRepositoryPath(arcPath, delimiter, true, sortOrder, arcIndex, startParent);
        }

        public void MoveObject(string guidObject, string guidParent)
        {
            MoveObject(guidObject, guidParent, 0);
        }

        public string GetFulltextContent(string guid, string docId)
        {
            EditInfo einfo = null;
            return GetFulltextContent(guid, docId, ref einfo);
        }

        public Hashtable GetKeywordingFormNames()
        {
            return GetKeywordingFormNames(true, true, true);
        }

        public Hashtable GetKeywordingFormNames(bool documentForms, bool structureForms)
        {
            return GetKeywordingFormNames(documentForms, structureForms, false);
        }

        public ELOKeyword GetKeyword(string groupName)
        {
            return GetKeyword(groupName, true);
        }

        public ELOUserInfo[] GetGroupMembers(string groupName, bool recursive = false)
        {
            return GetGroupMembers(new[] { groupName }, recursive);
        }

        public void DeleteNote(string noteId)
        {
            DeleteNotes(new[] { noteId });
        }

        /// <summary>
        /// Stores a document below the parent; a signature file is added as the document's signature.
        /// The stored entry takes its ACL from its parent (StoreDocument has no place for aclItems).
        /// </summary>
        public string StoreDocument(string docFileName, string sigFileName, string shortName, string memoText,
            DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes,
            string[] keywordingFormValues, string parentGuid, string aclItems, ELOTransferStatus transferStatus = null)
        {
            var parameters = new ELOStoreDocumentParameters
            {
                DocFileName = docFileName,
                ShortName = shortName,
                MemoText = memoText,
                InsertDate = insertDate,
                ExternalDate = externalDate,
                KeywordingFormName = keywordingFormName,
                KeywordingFormIndexes = keywordingFormIndexes,
                KeywordingFormValues = keywordingFormValues,
                ParentGuid = parentGuid
            };

            StartTransfer(transferStatus, docFileName);
            string guid = StoreDocument(parameters);
            EndTransfer(transferStatus);

            if (!string.IsNullOrEmpty(sigFileName))
                AddSignature(guid, sigFileName);
            return guid;
        }

        /// <summary>
        /// Stores a new work version of a document; a signature file is added as its signature.
        /// </summary>
        public string StoreDocumentVersion(string guidObject, string docFileName, string sigFileName, ELOTransferStatus transferStatus = null)
        {
            StartTransfer(transferStatus, docFileName);
            string guid = StoreDocumentVersion(new ELOStoreDocumentOptions { ObjectID = guidObject, FileName = docFileName }, transferStatus);
            EndTransfer(transferStatus);

            if (!string.IsNullOrEmpty(sigFileName))
                AddSignature(guid, sigFileName);
            return guid;
        }

        public void AddAttachment(string targetId, string fileName)
        {
            AddAttachment(targetId, fileName, null, null, null);
        }

        public void AddAttachment(string targetId, string fileName, string comment, string version)
        {
            AddAttachment(targetId, fileName, null, comment, version);
        }

        public void AddAttachment(string targetId, string fileName, Stream inputStream)
        {
            AddAttachment(targetId, fileName, inputStream, null, null);
        }

        private static void StartTransfer(ELOTransferStatus transferStatus, string fileName)
        {
            if (transferStatus == null)
                return;
            transferStatus.TotalBytes = File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
            transferStatus.BytesTransferred = 0;
        }

        private static void EndTransfer(ELOTransferStatus transferStatus)
        {
            if (transferStatus != null)
                transferStatus.BytesTransferred = transferStatus.TotalBytes;
        }

        #endregion

        #region Helpers

        public void ExportKeywordsCSV(string groupName, string fileName)
        {
            ExportKeywordsCSV(groupName, fileName, ";");
        }

        /// <summary>
        /// Writes the keyword list of the group as CSV: one line per entry with its id and text.
        /// </summary>
        public void ExportKeywordsCSV(string groupName, string fileName, string separator)
        {
            var lines = new List<string>();
            void collect(ELOKeyword keyword)
            {
                foreach (ELOKeyword child in keyword.Children)
                {
                    lines.Add(CsvField(child.ID, separator) + separator + CsvField(child.Text, separator));
                    collect(child);
                }
            }
            collect(GetKeyword(groupName, false));
            File.WriteAllLines(fileName, lines, Encoding.UTF8);
        }

        private static string CsvField(string value, string separator)
        {
            value = value ?? string.Empty;
            if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        public string CreateECDLink(ELORepositoryNode repNode)
        {
            return CreateECDLink(repNode.GUID, repNode.ID);
        }

        /// <summary>
        /// The content of an ELO link file (.ecd) that points to the entry in the repository.
        /// </summary>
        public string CreateECDLink(string guid, int id, string arcName = null)
        {
            if (string.IsNullOrEmpty(arcName))
                arcName = GetArcName();
            return "[ELO]\r\nARCHIVE=" + arcName + "\r\nOBJID=" + id + "\r\nGUID=" + guid + "\r\n";
        }

        /// <summary>
        /// Copies the file behind a URL (http, https, file or a local path) into the stream.
        /// </summary>
        public void DownloadFile(string downloadURL, Stream docStream, ELOTransferStatus transferStatus)
        {
            Uri uri;
            if (Uri.TryCreate(downloadURL, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using (var client = new HttpClient())
                using (var response = client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult().EnsureSuccessStatusCode())
                using (var source = response.Content.ReadAsStream())
                    CopyStream(source, response.Content.Headers.ContentLength ?? 0, docStream, transferStatus);
            }
            else
            {
                using (var source = File.OpenRead(uri != null && uri.IsFile ? uri.LocalPath : downloadURL))
                    CopyStream(source, source.Length, docStream, transferStatus);
            }
        }

        private static void CopyStream(Stream source, long length, Stream target, ELOTransferStatus transferStatus)
        {
            if (transferStatus != null)
                transferStatus.TotalBytes = length;

            var buffer = new byte[65536];
            int read;
            while ((transferStatus == null || !transferStatus.Cancel) && (read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
                if (transferStatus != null)
                    transferStatus.BytesTransferred += read;
            }
        }

        /// <summary>
        /// Writes the config files of a kind into a directory. The wrappers over the ELO databases keep no config files.
        /// </summary>
        public int DownloadConfigFiles(ConfigFileType fileType, string dirName)
        {
            throw new NotSupportedException("Config files of type " + fileType + " are not kept by " + GetType().Name + ".");
        }

        /// <summary>Name of a user, or null if the wrapper does not know it.</summary>
        protected string ResolveUserName(int userId)
        {
            string name = (this as IELOIXWrapper)?.LookupUserID(userId);
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>Name of a group, or null if the wrapper does not know it. Groups are kept with the users.</summary>
        protected string ResolveGroupName(int groupId)
        {
            return ResolveUserName(groupId);
        }

        /// <summary>Name of a user or group; its id if it has none.</summary>
        protected string ResolveMemberName(int memberId)
        {
            return ResolveUserName(memberId) ?? memberId.ToString();
        }

        /// <summary>
        /// Adds a mask to the list by id; a mask already in it keeps its name and takes in the kinds (document, folder, search, barcode) of the new one.
        /// </summary>
        protected static void AddMergedMask(int id, string name, string guid, bool documentMask, bool folderMask, bool searchMask,
            int dataOrganisation, string packageName, bool barcodeMask, bool region, ref Dictionary<int, MaskName> mergedMasks)
        {
            MaskName mask;
            if (!mergedMasks.TryGetValue(id, out mask))
            {
                mask = new MaskName { id = id, name = name, guid = guid, dataOrganisation = dataOrganisation, packageName = packageName, region = region };
                mergedMasks[id] = mask;
            }

            if (string.IsNullOrEmpty(mask.name)) mask.name = name;
            if (string.IsNullOrEmpty(mask.guid)) mask.guid = guid;
            if (string.IsNullOrEmpty(mask.packageName)) mask.packageName = packageName;
            mask.documentMask |= documentMask;
            mask.folderMask |= folderMask;
            mask.searchMask |= searchMask;
            mask.barcodeMask |= barcodeMask;
            mask.region |= region;
        }

        #endregion
    }
}
