/*
 * Declares what the other objects in this library need from an ELO Index Server connection:
 * resolving object ids, users and masks, exporting keyword lists, creating and resolving
 * repository paths, storing documents, versions and attachments, building links, downloading files
 * and deleting notes. Several operations come as overload ladders in which each longer form adds
 * trailing parameters such as sort order, index, start parent or a transfer status. ELONote and
 * ELORepositoryNode hold a reference of this type, and ELONote turns a non-numeric parent object
 * id into a number through GetSordID.
 */
using System;
using System.Collections;
using System.IO;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// An ELO Index Server wrapper as the search builder, the mask cache, nodes and notes see it.
    /// </summary>
    public interface IELOIXWrapper
    {
        ELOUserProfile UserProfile { get; }
        ELODocVersion LastDocVersion { get; }
        bool IncludeDeleted { get; set; }
        string ActiveUserName { get; }
        ELODocMaskCache MaskCache { get; }

        /// <summary>
        /// ELONote.ParentID calls this when the note's stored object id does not parse as an
        /// integer, and returns its result as the parent id.
        /// </summary>
        int GetSordID(string objectId);
        string LookupUserID(int userID);
        ELODocMask ReadMask(string maskid);

        void ExportKeywordsCSV(string groupName, string fileName);
        void ExportKeywordsCSV(string groupName, string fileName, string separator);
        string GetFulltextContent(string guid, string docId);
        Hashtable GetKeywordingFormNames();
        Hashtable GetKeywordingFormNames(bool documentForms, bool structureForms);
        string CreateRepositoryPath(string arcPath, string delimiter);
        string CreateRepositoryPath(string arcPath, string delimiter, string sortOrder);
        string CreateRepositoryPath(string arcPath, string delimiter, string sortOrder, string arcIndex);
        string CreateRepositoryPath(string arcPath, string delimiter, string sortOrder, string arcIndex, string startParent);
        string LookupRepositoryPath(string arcPath, string delimiter);
        string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder);
        string LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder, string arcIndex, string startParent);
        void MoveObject(string guidObject, string guidParent);
        /// <summary>
        /// Same parameters as the next overload, plus a trailing ELOTransferStatus, as the second
        /// StoreDocumentVersion overload also takes.
        /// </summary>
        string StoreDocument(string docFileName, string sigFileName, string shortName, string memoText,
            DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes,
            string[] keywordingFormValues, string parentGuid, string aclItems, ELOTransferStatus transferStatus);
        string StoreDocument(string docFileName, string sigFileName, string shortName, string memoText,
            DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes,
            string[] keywordingFormValues, string parentGuid, string aclItems);
        ELOKeyword GetKeyword(string groupName);
        string StoreDocumentVersion(string guidObject, string docFileName, string sigFileName);
        string StoreDocumentVersion(string guidObject, string docFileName, string sigFileName, ELOTransferStatus transferStatus);
        void AddAttachment(string targetId, string fileName);
        void AddAttachment(string targetId, string fileName, string comment, string version);
        void AddAttachment(string targetId, string fileName, Stream inputStream);
        string CreateECDLink(ELORepositoryNode repNode);
        /// <summary>
        /// arcName has a default of null, so callers may pass only the GUID and the id.
        /// </summary>
        string CreateECDLink(string guid, int id, string arcName = null);
        int DownloadConfigFiles(ConfigFileType fileType, string dirName);
        string GetArcPath(string guidObject, string delimiter);
        ELOUserInfo[] GetGroupMembers(string groupName);
        ELOUserInfo[] GetGroupMembers(string groupName, bool recursive);
        void DownloadFile(string downloadURL, Stream docStream, ELOTransferStatus transferStatus);
        void DeleteNote(string noteId);
    }
}
