/*
 * Implements IELOIXWrapper for the XPO-backed wrapper, mostly by forwarding explicit interface
 * members unchanged to the ELOIXWrapperBase members of the same name. A few members work on the
 * archive database directly through XPO. LookupObjectId turns a GUID or numeric parent reference
 * into a numeric object id, and DeleteUserProfile removes profile option rows for a user found via
 * getUser or given as a numeric id. Two static helpers map ELO version and keywording-form objects
 * onto IndexServer EI.DocVersion and EI.DocMask, turning null strings into empty ones. Nested
 * private types hold seeded translation texts and describe the JSON shapes of translation exports
 * and sord-type entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Collections.Concurrent;
using XCriteria = DevExpress.Data.Filtering;
using Npgsql;




using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EI = EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public partial class ELOIXWrapperXpo : ELOIXWrapperBase, IELOIXWrapper, IDisposable
    {
        /// <summary>
        /// Builds an IndexServer version record field by field from the ELO version; each nullable
        /// text field falls back to an empty string, so consumers of the result need no null checks
        /// for those fields.
        /// </summary>
        private static EI.DocVersion ConvertToDocVersion(ELODocVersion version)
        {
            // An UpdateDate with Year 1 (a default-constructed DateTime) is treated as unset and
            // gives an empty updateDateIso, while CreateDate is formatted unconditionally.
            return new EI.DocVersion
            {
                id = version.DocumentID,
                guid = version.GUID ?? string.Empty,
                md5 = version.DocumentMD5 ?? string.Empty,
                ext = version.Extension ?? string.Empty,
                size = version.Size,
                ownerId = version.UserID,
                createDateIso = ELOTools.GetISODate(version.CreateDate),
                updateDateIso = version.UpdateDate.Year > 1 ? ELOTools.GetISODate(version.UpdateDate) : string.Empty,
                version = version.Version ?? string.Empty,
                comment = version.Comment ?? string.Empty,
                workVersion = version.IsWorkVersion,
                physPath = version.PhysicalPath ?? string.Empty,
                url = version.URL ?? string.Empty,
            };
        }

        /// <summary>
        /// Maps a keywording form and its lines onto the IndexServer EI.DocMask shape; enum values
        /// such as Flags and DataOrg are passed as their integer values and null strings become
        /// empty strings.
        /// </summary>
        private static EI.DocMask ConvertToDocMask(ELODocMask mask)
        {
            // Receives the parsed DocumentPath; a null or non-numeric path makes TryParse return
            // false, and DPath becomes 0.
            int parsedPath;

            // Line ids are positional, not taken from the source: the first line gets id 1, the
            // second 2, and so on, each carrying the mask number as maskId. A line's display name
            // prefers Caption over Name, while key uses Name alone. Allowed mask ids are parsed
            // and only positive numbers are kept, so entries "12", "abc" and "0" become the single
            // id 12.
            return new EI.DocMask
            {
                id = mask.Number,
                name = mask.Name ?? string.Empty,
                guid = mask.GUID ?? string.Empty,
                index = mask.Index ?? string.Empty,
                barcode = mask.Barcode ?? string.Empty,
                flowId = mask.FlowID,
                flowId2 = mask.FlowID2,
                DAcl = mask.DocumentACL ?? string.Empty,
                DKind = (int)mask.Flags,
                DPath = int.TryParse(mask.DocumentPath, out parsedPath) ? parsedPath : 0,
                acl = mask.ACL ?? string.Empty,
                dataOrganisation = (int)mask.DataOrg,
                sordType = mask.SordType,
                nameTranslationKey = mask.NameTranslationKey ?? string.Empty,
                TStamp = mask.Timestamp ?? string.Empty,
                lines = mask.Lines.Cast<ELODocMaskLine>().Select((ELODocMaskLine line, int index) =>
                    new EI.DocMaskLine
                    {
                        id = index + 1,
                        maskId = mask.Number,
                        name = line.Caption ?? line.Name ?? string.Empty,
                        key = line.Name ?? string.Empty,
                        min = line.Min,
                        max = line.Max,
                        defaultValue = line.DefaultValue ?? string.Empty,
                        type = (int)line.Type,
                        serverScriptName = line.ServerScriptName ?? string.Empty,
                        acl = line.ACL ?? string.Empty,
                        validateExpression = line.ValidateExpression ?? string.Empty,
                        nameTranslationKey = line.CaptionTranslationKey ?? string.Empty,
                        commentTranslationKey = line.NameTranslationKey ?? string.Empty,
                        allowedMaskIdsForKeywordingRelation = line.AllowedMaskIdsForKeywordingRelation
                            .Select(value => int.TryParse(value, out var parsedId) ? parsedId : 0)
                            .Where(value => value > 0)
                            .ToArray()
                    }).ToArray()
            };
        }
        #region Member functions

        /// <summary>
        /// Resolves a parent reference to a numeric object id returned as a string. A GUID is
        /// looked up with getObjById and its objid returned; a numeric string is normalized by
        /// round-tripping through int, so "0042" becomes "42". Null or empty input throws, an
        /// unknown GUID throws ArgumentException, and any other text returns null.
        /// </summary>
        public string LookupObjectId(string parentId)
        {
            // Stays null when parentId is neither a GUID nor numeric, and that null is what the
            // caller then receives.
            string containerId = null;

            if (string.IsNullOrEmpty(parentId))
                throw new ArgumentNullException("parentId is empty");

            if (ELOTools.IsGUID(parentId))
            {
                // A GUID that matches no object is rejected rather than passed through as text.
                objekte container = getObjById(parentId);

                if (container == null)
                    throw new ArgumentException("Invalid archive GUID " + parentId);

                containerId = container.objid.ToString();
            }
            else if (ELOTools.IsNumeric(parentId))
            {
                // Convert.ToInt32 throws OverflowException for digits beyond the int range, so
                // very long numeric strings fail here instead of returning.
                containerId = Convert.ToInt32(parentId).ToString();
            }

            return containerId;
        }

        /// <summary>
        /// Deletes a USER from ELO user database. ATTENTION: NO CHECK WHETHER USER IS
        /// IN USE. Use with caution!
        /// </summary>
        /// <param name="userId">User id or external user name.</param>
        /// <param name="userMustExist">
        /// If true, a null return from GetUserById will cause an exception. If false,
        /// a null return will not cause an exception, and the userId passed in will be
        /// used to delete the profile. Therefore if userMustExist is set to false,
        /// userId must be a valid integer user ID.
        /// </param>
        public void DeleteUserProfile(string userId, bool userMustExist = false)
        {
            // Attempt to get user object from user database
            eloam.userdata user = getUser(new IdNameGuid(userId));

            // Deal with the possbility that the user record does not exists
            int id = -1;

            // A found user's own id wins even when userId is a name or GUID; userMustExist matters
            // only when no user is found.
            if (user is not null)
            {
                id = user.userid;
            }
            else
            {
                // Throw exception if this user has to exist,
                if (userMustExist)
                    throw new ArgumentException("User " + userId + " does not exist in user database");

                // Otherwise try to convert the supplied string to an integer
                if (!int.TryParse(userId, out id))
                {
                    // Without a user record the raw string must itself be an integer id, otherwise
                    // there is nothing to delete by.
                    throw new ArgumentException("User " + userId +
                        " is not numeric, and user does not exist in database");
                }
            }

            // Deletes every profileopts row whose compound key userid matches, using the wrapper's
            // shared archive connection and session; this code removes profile options only and
            // leaves the user record in place.
            XCriteria.CriteriaOperator criteria = XCriteria.CriteriaOperator.Parse("CompoundKey1.userid = ?", id);
            m_arcDbConnection.Connection.Delete<profileopts>(criteria, m_arcDbConnection.Session);
        }

        #region Public functions implementing interface IELOIXWrapper

        /// <summary>
        /// Gets the active user profile.
        /// </summary>
        ELOUserProfile IELOIXWrapper.UserProfile
        { get { return base.UserProfile; } }

        /// <summary>
        /// Read-only passthrough of the version held by base.LastDocVersion.
        /// </summary>
        ELODocVersion IELOIXWrapper.LastDocVersion
        { get { return base.LastDocVersion; } }

        /// <summary> Sets IncludeDeleted flag to true or false </summary>
        bool IELOIXWrapper.IncludeDeleted
        {
            // Both accessors use base state, so a value set through the interface changes what
            // base operations see as IncludeDeleted.
            get { return base.IncludeDeleted; }
            set { base.IncludeDeleted = value; }
        }

        /// <summary>
        /// Returns the name of the current EloBS user
        /// </summary>
        string IELOIXWrapper.ActiveUserName
        { get { return base.ActiveUserName; } }

        /// <summary>
        /// Exports all the tags in the specified tag group as a CSV file.
        /// </summary>
        /// <param name="groupName">Keyword name of the tag group to export</param>
        /// <param name="fileName">Target file name for export file</param>
        /// <returns>No return value.</returns>
        void IELOIXWrapper.ExportKeywordsCSV(string groupName, string fileName)
        { base.ExportKeywordsCSV(groupName, fileName); }

        /// <summary>
        /// Exports all the tags in the specified tag group as a CSV file,
        /// using a specified separator.
        /// </summary>
        /// <param name="groupName">Keyword name of the tag group to export</param>
        /// <param name="fileName">Target file name for export file</param>
        /// <param name="separator">Separator character to be used</param>
        /// <returns>No return value.</returns>
        void IELOIXWrapper.ExportKeywordsCSV(string groupName, string fileName, string separator)
        { base.ExportKeywordsCSV(groupName, fileName, separator); }

        /// <summary>
        /// From here on each explicit member forwards its arguments unchanged to the base method of
        /// the same name, so its behavior and exceptions are those of the base; being explicit,
        /// these members are callable only through an IELOIXWrapper reference.
        /// </summary>
        string IELOIXWrapper.GetFulltextContent(string guid, string docId)
        { return base.GetFulltextContent(guid, docId); }

        Hashtable IELOIXWrapper.GetKeywordingFormNames()
        { return base.GetKeywordingFormNames(); }

        Hashtable IELOIXWrapper.GetKeywordingFormNames(bool documentForms, bool structureForms)
        { return base.GetKeywordingFormNames(documentForms, structureForms); }

        string IELOIXWrapper.CreateRepositoryPath(string arcPath, string delimiter)
        { return base.CreateRepositoryPath(arcPath, delimiter); }

        string IELOIXWrapper.CreateRepositoryPath(string arcPath, string delimiter, string sortOrder)
        { return base.CreateRepositoryPath(arcPath, delimiter, sortOrder); }

        string IELOIXWrapper.CreateRepositoryPath(string arcPath, string delimiter, string sortOrder, string arcIndex)
        { return base.CreateRepositoryPath(arcPath, delimiter, sortOrder, arcIndex); }

        string IELOIXWrapper.CreateRepositoryPath(string arcPath, string delimiter, string sortOrder, string arcIndex, string startParent)
        { return base.CreateRepositoryPath(arcPath, delimiter, sortOrder, arcIndex, startParent); }

        string IELOIXWrapper.LookupRepositoryPath(string arcPath, string delimiter)
        { return base.LookupRepositoryPath(arcPath, delimiter); }

        string IELOIXWrapper.LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder)
        { return base.LookupRepositoryPath(arcPath, delimiter, create, sortOrder); }

        string IELOIXWrapper.LookupRepositoryPath(string arcPath, string delimiter, bool create, string sortOrder, string arcIndex, string startParent)
        { return base.LookupRepositoryPath(arcPath, delimiter, create, sortOrder, arcIndex, startParent); }

        void IELOIXWrapper.MoveObject(string guidObject, string guidParent)
        { base.MoveObject(guidObject, guidParent); }

        /// <summary>
        /// This overload passes a transfer status object on to the base; the one below omits it.
        /// </summary>
        string IELOIXWrapper.StoreDocument(string docFileName, string sigFileName, string shortName, string memoText,
            DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes,
            string[] keywordingFormValues, string parentGuid, string aclItems, ELOTransferStatus transferStatus)
        {
            return base.StoreDocument(docFileName, sigFileName, shortName, memoText, insertDate, externalDate,
                keywordingFormName, keywordingFormIndexes, keywordingFormValues, parentGuid,
                aclItems, transferStatus);
        }

        string IELOIXWrapper.StoreDocument(string docFileName, string sigFileName, string shortName, string memoText,
            DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes,
            string[] keywordingFormValues, string parentGuid, string aclItems)
        {
            return base.StoreDocument(docFileName, sigFileName, shortName, memoText, insertDate, externalDate,
                keywordingFormName, keywordingFormIndexes, keywordingFormValues, parentGuid,
                aclItems);
        }

        ELOKeyword IELOIXWrapper.GetKeyword(string groupName)
        { return base.GetKeyword(groupName); }

        string IELOIXWrapper.StoreDocumentVersion(string guidObject, string docFileName, string sigFileName)
        { return base.StoreDocumentVersion(guidObject, docFileName, sigFileName); }

        string IELOIXWrapper.StoreDocumentVersion(string guidObject, string docFileName, string sigFileName, ELOTransferStatus transferStatus)
        { return base.StoreDocumentVersion(guidObject, docFileName, sigFileName, transferStatus); }

        void IELOIXWrapper.AddAttachment(string targetId, string fileName)
        { base.AddAttachment(targetId, fileName); }

        void IELOIXWrapper.AddAttachment(string targetId, string fileName, string comment, string version)
        { base.AddAttachment(targetId, fileName, comment, version); }

        void IELOIXWrapper.AddAttachment(string targetId, string fileName, Stream inputStream)
        { base.AddAttachment(targetId, fileName, inputStream); }

        string IELOIXWrapper.CreateECDLink(ELORepositoryNode repNode)
        { return base.CreateECDLink(repNode); }

        string IELOIXWrapper.CreateECDLink(string guid, int id, string arcName = null)
        { return base.CreateECDLink(guid, id, arcName); }

        /// <summary>
        /// Gets the config files of the specified type.
        /// </summary>
        int IELOIXWrapper.DownloadConfigFiles(ConfigFileType fileType, string dirName)
        { return base.DownloadConfigFiles(fileType, dirName); }

        string IELOIXWrapper.GetArcPath(string guidObject, string delimiter)
        { return base.GetArcPath(guidObject, delimiter); }

        ELOUserInfo[] IELOIXWrapper.GetGroupMembers(string groupName)
        { return base.GetGroupMembers(groupName); }

        ELOUserInfo[] IELOIXWrapper.GetGroupMembers(string groupName, bool recursive)
        { return base.GetGroupMembers(groupName, recursive); }

        void IELOIXWrapper.DownloadFile(string downloadURL, Stream docStream, ELOTransferStatus transferStatus)
        { base.DownloadFile(downloadURL, docStream, transferStatus); }

        /** @override IELOIXWrapper, void */
        void IELOIXWrapper.DeleteNote(string noteId)
        { base.DeleteNote(noteId); }
        #endregion
        #endregion

        /// <summary>
        /// Immutable record of one seed entry: order id, entry text, translation key and GUID, and
        /// its German, English and Chinese texts, all set once in the constructor.
        /// </summary>
        private sealed class ConfidentialitySeedEntry
        {
            public ConfidentialitySeedEntry(string orderId, string entryText, string translationKey, string translationGuid,
                string deText, string enText, string zhText)
            {
                OrderId = orderId;
                EntryText = entryText;
                TranslationKey = translationKey;
                TranslationGuid = translationGuid;
                German = deText;
                English = enText;
                Chinese = zhText;
            }

            public string OrderId { get; }

            public string EntryText { get; }

            public string TranslationKey { get; }

            public string TranslationGuid { get; }

            public string German { get; }

            public string English { get; }

            public string Chinese { get; }

            /// <summary>
            /// Maps a language index to text: 0 gives German, 1 through 19 give English, 20 gives
            /// Chinese, and anything else, including negatives, gives an empty string; index 5, for
            /// example, returns the English text.
            /// </summary>
            public string GetLanguageValue(int languageIndex)
            {
                if (languageIndex == 0)
                    return German;

                if (languageIndex >= 1 && languageIndex <= 19)
                    return English;

                if (languageIndex == 20)
                    return Chinese;

                return string.Empty;
            }
        }

        /// <summary>
        /// Top-level shape of a translation export in JSON; Entries starts as an empty list, so a
        /// document without an entries property still deserializes to a usable list.
        /// </summary>
        private sealed class TranslationJsonRoot
        {
            [JsonProperty("exportedAtUtc")]
            public DateTime ExportedAtUtc { get; set; }

            [JsonProperty("languages")]
            public string[] Languages { get; set; }

            [JsonProperty("entries")]
            public List<TranslationJsonEntry> Entries { get; set; } = new List<TranslationJsonEntry>();
        }

        /// <summary>
        /// One translation record identified by guid and key, with its per-language texts held in
        /// Values.
        /// </summary>
        private sealed class TranslationJsonEntry
        {
            [JsonProperty("guid")]
            public string Guid { get; set; }

            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("package")]
            public string Package { get; set; }

            [JsonProperty("level")]
            public int Level { get; set; }

            [JsonProperty("status")]
            public int Status { get; set; }

            /// <summary>
            /// Values starts with a case-insensitive comparer, so on this instance lookups with
            /// "DE" and "de" find the same text.
            /// </summary>
            [JsonProperty("values")]
            public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// JSON shape of one sord type; the lowercase property names mirror the JSON keys given in
        /// the attributes.
        /// </summary>
        private sealed class InternalSordTypeJsonEntry
        {
            [JsonProperty("id")]
            public int id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("extensions")]
            public string[] extensions { get; set; }

            [JsonProperty("packagename")]
            public string packagename { get; set; }

            [JsonProperty("guid")]
            public string guid { get; set; }

            [JsonProperty("sf_type")]
            public int sf_type { get; set; }

            [JsonProperty("nameTranslationKey")]
            public string nameTranslationKey { get; set; }

            /// <summary>
            /// Picks a caption in a fixed order: the requested language, then "en", then "de",
            /// skipping blank values, and finally name. With captions holding only a German entry
            /// and language "fr", the result is the German text; with no captions at all, name is
            /// returned.
            /// </summary>
            public string ResolveCaption(string language)
            {
                if (captions == null || captions.Count == 0)
                    return name;

                string caption;
                if (!string.IsNullOrWhiteSpace(language) && captions.TryGetValue(language, out caption) && !string.IsNullOrWhiteSpace(caption))
                    return caption;

                string english;
                if (captions.TryGetValue("en", out english) && !string.IsNullOrWhiteSpace(english))
                    return english;

                string german;
                if (captions.TryGetValue("de", out german) && !string.IsNullOrWhiteSpace(german))
                    return german;

                return name;
            }

            /// <summary>
            /// Initialized with a case-insensitive comparer, so ResolveCaption finds "en" even when
            /// the key is stored as "EN".
            /// </summary>
            [JsonProperty("captions")]
            public Dictionary<string, string> captions { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
