/*
 * Moves competitions and the person register between this machine and an Azure blob container,
 * reached through the shared access signature URL that every public method receives. Competition
 * files are zipped before upload and carry their descriptive data in blob metadata.
 * ListBlobCompetitions reads that metadata back into BlobFileInfo records for display, and
 * DownloadFile and DeleteBlobCompetition use the blob name and type kept in those records. The
 * person register is uploaded unzipped together with a zipped SQLite companion that the listing
 * hides and deletion removes with it. Each public method returns a BlobErrors value instead of
 * throwing: cancellation gives Cancelled, a 403 storage error gives NotAuthorized, and other
 * exceptions are logged and give UnknownError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResults.UtilityClasses;
using EResultsLite.Rastilippu;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace EResultsLite.Mobile
{
    /// <summary>
    /// Competition record extended with what the listing reads from a blob. The FileType codes are
    /// the values written to each blob's fileType metadata entry, and the two file names are the
    /// blob names used for the register and its SQLite companion.
    /// </summary>
    public class BlobFileInfo : Competition
    {
        public const string FileTypeRegister = "0";
        public const string FileTypeRegisterSqlite = "sqlite_register";

        public const string FileTypeJsonCompetition = "1";
        public const string FileTypeXmlCompetition = "2";

        public const string FileNameRegister = "register";
        /// <summary>
        /// DeleteBlobCompetition removes the companion by this name, while SendPersonRegister
        /// writes it under this name.
        /// </summary>
        public const string FileNameRegisterSqlite = "register.sqlite.zip";

        /// <summary>
        /// Blob modification time as local-time text, empty when the service returned none.
        /// </summary>
        public string LastModified { get; set; }
        public string FileType { get; set; }
        /// <summary>
        /// Actual blob name, used to download and delete; for a competition it is the competition
        /// id in N format.
        /// </summary>
        public string FileNameInServer { get; set; }
    }

    public class BlobService : IMobileBlobService
    {
        private readonly IReadonlySettingsService _settings;
        private readonly ILogger _logger;

        public BlobService(IReadonlySettingsService settings, ILogger logger)
        {
            _settings = settings;
            _logger = logger;
        }

        public async Task<(IEnumerable<BlobFileInfo>, BlobErrors)> ListBlobCompetitions(string blobSas, CancellationToken cancelToken)
        {
            // The whole scan runs inside Task.Run because ListBlobs is a blocking call that pages
            // through the container.
            return await Task.Run(async () =>
            {
                try
                {

                    var blobFileInfos = new List<BlobFileInfo>();

                    var container = new CloudBlobContainer(new Uri(blobSas));

                    // A non-flat listing with no prefix returns only top-level items, and the
                    // exact type check drops virtual directories and other blob kinds.
                    foreach (IListBlobItem item in container.ListBlobs(null, false).Where(b => b.GetType() == typeof(CloudBlockBlob)))
                    {
                        var blob = (CloudBlockBlob)item;
                        BlobFileInfo blobFileInfo = new BlobFileInfo();

                        // The listing itself does not bring metadata or properties, so each blob
                        // costs one extra request; cancellation during it ends the whole listing
                        // as Cancelled.
                        await blob.FetchAttributesAsync(cancelToken);
                        var metadata = blob.Metadata;

                        blobFileInfo.FileNameInServer = blob.Name;
                        blobFileInfo.FileType = GetMetadataValue("fileType", metadata);
                        if (blobFileInfo.FileType == BlobFileInfo.FileTypeRegisterSqlite)
                        {
                            // skip companion files for people register
                            continue;
                        }
                        // TimeHelper supplies the display pattern; a blob without a last-modified
                        // value shows an empty string.
                        blobFileInfo.LastModified =
                            blob.Properties.LastModified.HasValue
                            ? blob.Properties.LastModified.Value.ToLocalTime()
                                .ToString(TimeHelper.GetDateTimePattern(""))
                            : string.Empty;

                        // Register entries and unrecognised types get fixed display text with
                        // dashes. Competition entries read their fields back from metadata, where
                        // SendCompetitionToBlob stored name, date and location Base64 encoded.
                        switch (blobFileInfo.FileType)
                        {
                            case BlobFileInfo.FileTypeRegister:
                                blobFileInfo.Name = "<< " + Properties.Resources.MobileTab_PersonRegister + " >>";
                                blobFileInfo.Location = "-";
                                blobFileInfo.Date = "-";
                                break;
                            case BlobFileInfo.FileTypeJsonCompetition:
                            case BlobFileInfo.FileTypeXmlCompetition:
                                // A missing or malformed competitionId makes Guid.Parse throw, and
                                // the general catch then returns UnknownError with no list at all.
                                blobFileInfo.CompetitionId = Guid.Parse(GetMetadataValue("competitionId", metadata));
                                blobFileInfo.Date = GetMetadataValue("competitionDate", metadata).FromBase64();
                                blobFileInfo.Location = GetMetadataValue("competitionLocation", metadata).FromBase64();
                                blobFileInfo.Name = GetMetadataValue("competitionName", metadata).FromBase64();
                                // Id carries the service event id, which is a dash when the
                                // competition had none at upload.
                                blobFileInfo.Id = GetMetadataValue("rastilippuEventId", metadata);
                                break;
                            default:
                                blobFileInfo.Name = Properties.Resources.MobileTab_CorruptFile;
                                blobFileInfo.Location = "-";
                                blobFileInfo.Date = "-";
                                break;
                        }
                        blobFileInfos.Add(blobFileInfo);
                    }

                    // Descending order on the type code puts XML competitions (2) before JSON ones
                    // (1) and the register (0), then sorts by name within each type.
                    return (blobFileInfos.OrderByDescending(f => f.FileType)
                        .ThenBy(f => f.Name), BlobErrors.None);
                }
                catch (OperationCanceledException)
                {
                    return (null, BlobErrors.Cancelled);
                }
                catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 403)
                {
                    return (null, BlobErrors.NotAuthorized);
                }
                catch (Exception e)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                    return (null, BlobErrors.UnknownError);
                }
            });
        }

        /// <summary>
        /// The existence check turns a missing blob into FileNotFound before any download. The
        /// register is written straight to savePath. A competition blob is a zip that goes to
        /// tmpblob.zip beside the executable and is then unpacked into savePath.
        /// </summary>
        public async Task<BlobErrors> DownloadFile(string blobSas, string savePath, BlobFileInfo fileInfo, CancellationToken cancelToken)
        {
            try
            {
                var container = new CloudBlobContainer(new Uri(blobSas));
                var blob = container.GetBlockBlobReference(fileInfo.FileNameInServer);
                if (!await blob.ExistsAsync(cancelToken))
                {
                    return BlobErrors.FileNotFound;
                }

                if (fileInfo.FileType == BlobFileInfo.FileTypeRegister)
                {
                    // register is not zipped
                    await blob.DownloadToFileAsync(savePath, FileMode.Create, cancelToken);
                }
                else
                {
                    string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string zipDownloadPath = Path.Combine(exeDir, "tmpblob.zip");
                    await blob.DownloadToFileAsync(zipDownloadPath, FileMode.Create, cancelToken);
                    // Extraction problems other than the final copy throw and end as UnknownError
                    // through the general catch; a failed copy returns false and gives
                    // UnknownError here.
                    if (!UnzipCompetitionFile(zipDownloadPath, savePath))
                    {
                        return BlobErrors.UnknownError;
                    }
                }
                return BlobErrors.None;
            }
            catch (OperationCanceledException)
            {
                return BlobErrors.Cancelled;
            }
            catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 403)
            {
                return BlobErrors.NotAuthorized;
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                return BlobErrors.UnknownError;
            }
        }

        /// <summary>
        /// Uploads PersonRegister.db from the executable's folder as the blob named register, then
        /// tries to publish a zipped SQLite export of it. The method returns None once the first
        /// upload and its metadata succeed, even if the SQLite part fails.
        /// </summary>
        public async Task<BlobErrors> SendPersonRegister(string blobSas, CancellationToken cancelToken)
        {
            try
            {
                string exeDir =
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string personRegisterFile = Path.Combine(exeDir, "PersonRegister.db");
                if (!File.Exists(personRegisterFile))
                {
                    return BlobErrors.FileNotFound;
                }

                // upload person register
                var container = new CloudBlobContainer(new Uri(blobSas));
                var blob = container.GetBlockBlobReference(BlobFileInfo.FileNameRegister);
                await blob.UploadFromFileAsync(personRegisterFile, cancelToken);
                // Clearing before SetMetadataAsync makes the blob's stored metadata exactly these
                // two entries, since setting metadata replaces the whole set.
                blob.Metadata.Clear();
                blob.Metadata["fileType"] = BlobFileInfo.FileTypeRegister;
                // The s format gives a sortable UTC timestamp without a time zone suffix.
                blob.Metadata["lastUpdated"] = DateTime.UtcNow.ToString("s");
                await blob.SetMetadataAsync(cancelToken);

                // send sqlite version of person register
                try
                {
                    // Any exception in this block, cancellation included, is caught below and only
                    // logged, so it never changes the returned result.
                    string sqlitePath = Path.Combine(exeDir, "register.sqlite");
                    // The export is written next to the executable, then zipped to a temp file;
                    // both local files are removed after the upload.
                    SqliteExporter.ExportRegister(personRegisterFile, sqlitePath);

                    string sqliteZipPath = CreateZippedTempFile(sqlitePath);
                    var blobSqlite = container.GetBlockBlobReference(BlobFileInfo.FileNameRegisterSqlite);
                    await blobSqlite.UploadFromFileAsync(sqliteZipPath, cancelToken);
                    blobSqlite.Metadata.Clear();
                    blobSqlite.Metadata["fileType"] = BlobFileInfo.FileTypeRegisterSqlite;
                    blobSqlite.Metadata["lastUpdated"] = DateTime.UtcNow.ToString("s");
                    await blobSqlite.SetMetadataAsync(cancelToken);

                    File.Delete(sqlitePath);
                    File.Delete(sqliteZipPath);
                }
                catch (Exception e)
                {
                    // mobile application can also use "old" version of person register
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                }
                return BlobErrors.None;
            }
            catch (OperationCanceledException)
            {
                return BlobErrors.Cancelled;
            }
            catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 403)
            {
                return BlobErrors.NotAuthorized;
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                return BlobErrors.UnknownError;
            }
        }

        /// <summary>
        /// Uploads a zipped competition file named after the competition id and attaches the
        /// metadata that the listing reads back. Checks run in this order: at least one editable
        /// course, room in the container for a new blob, a stored key when an event id is set, and
        /// a known file extension. Each failing check returns before anything is uploaded.
        /// </summary>
        public async Task<BlobErrors> SendCompetitionToBlob(string blobSas, string competitionFilePath, Competition competition, IEnumerable<Course> courses, CancellationToken cancelToken)
        {
            try
            {
                if (!courses.Any(c => c.Editable))
                {
                    return BlobErrors.NoCourses;
                }

                var container = new CloudBlobContainer(new Uri(blobSas));
                // N format is the 32 hex digits without hyphens, so sending the same competition
                // again overwrites its earlier blob. If CompetitionId has no value, Value throws
                // and the result is UnknownError.
                var blob = container.GetBlockBlobReference("" + competition.CompetitionId.Value.ToString("N"));
                // The file count limit applies only to new blobs, so updating an existing
                // competition is never refused for space.
                if (!await blob.ExistsAsync(cancelToken))
                {
                    // if file is new (ie. not update) check amount of files in container
                    int competitionFileCount = 0;
                    int allFileCount = 0;
                    foreach (IListBlobItem item in container.ListBlobs(null, false).Where(b => b.GetType() == typeof(CloudBlockBlob)))
                    {
                        var b = (CloudBlockBlob)item;

                        await b.FetchAttributesAsync(cancelToken);
                        var metadata = b.Metadata;

                        var ft = GetMetadataValue("fileType", metadata);
                        // Every blob that is not one of the two register types counts as a
                        // competition, untyped ones included.
                        if (ft != BlobFileInfo.FileTypeRegister && ft != BlobFileInfo.FileTypeRegisterSqlite)
                        {
                            competitionFileCount++;
                        }
                        allFileCount++;
                    }

                    // Rejects a new upload when five competitions already exist or more than seven
                    // blobs are present. For example, four competitions plus the register and its
                    // companion make six blobs and pass, while a fifth existing competition blocks
                    // a sixth.
                    if (competitionFileCount >= 5 || allFileCount > 7)
                    {
                        return BlobErrors.TooManyFiles;
                    }
                }

                // A dash marks a missing event id in metadata, and a missing key gets the same
                // dash. A missing key is an error only when an event id is set, so a competition
                // not linked to the service uploads with both set to a dash.
                string rastilippuEventId = string.IsNullOrWhiteSpace(competition.Id) ? "-" : competition.Id;

                string rastilippuKey = RastilippuUtils.GetAuthorizationKey();
                rastilippuKey = string.IsNullOrWhiteSpace(rastilippuKey) ? "-" : rastilippuKey;
                if (rastilippuKey == "-" && rastilippuEventId != "-")
                {
                    return BlobErrors.NoRastilippuKey;
                }

                // GetFileType runs before zipping, so an unsupported extension throws before any
                // upload and is logged and returned as UnknownError.
                string fileType = GetFileType(competitionFilePath);
                string zipFile = CreateZippedTempFile(competitionFilePath);

                await blob.UploadFromFileAsync(zipFile, cancelToken);

                File.Delete(zipFile);

                // Metadata
                blob.Metadata.Clear();
                // Course names go under course1, course2 and so on in the order of the editable
                // courses. Like the other text fields they are Base64 encoded, because blob
                // metadata values must be plain ASCII header text.
                int i = 1;
                foreach (Course c in courses.Where(c => c.Editable))
                {
                    blob.Metadata["course" + i] = c.Name.ToBase64();
                    i++;
                }
                blob.Metadata["competitionId"] = competition.CompetitionId.Value.ToString();
                // A blank name, date or location is stored as a placeholder, Base64 encoded like
                // the real values so that the listing can read it back.
                blob.Metadata["competitionName"] = (string.IsNullOrWhiteSpace(competition.Name) ? "???" : competition.Name).ToBase64();
                blob.Metadata["competitionDate"] = (string.IsNullOrWhiteSpace(competition.Date) ? "?.?.????" : competition.Date).ToBase64();
                blob.Metadata["competitionLocation"] =
                    (string.IsNullOrWhiteSpace(competition.Location) ? "???" : competition.Location).ToBase64();
                blob.Metadata["rastilippuEventId"] = rastilippuEventId;
                // The stored service key goes into the blob metadata together with the base URL
                // from settings.
                blob.Metadata["rastilippuKey"] = rastilippuKey;
                blob.Metadata["rastilippuBaseUrl"] = _settings.GetSuunnistajanPalveluBaseUrl();
                blob.Metadata["fileType"] = fileType;
                blob.Metadata["lastUpdated"] = DateTime.UtcNow.ToString("s");
                await blob.SetMetadataAsync(cancelToken);

                return BlobErrors.None;
            }
            catch (OperationCanceledException)
            {
                return BlobErrors.Cancelled;
            }
            catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 403)
            {
                return BlobErrors.NotAuthorized;
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                return BlobErrors.UnknownError;
            }
        }

        /// <summary>
        /// DeleteIfExists means a blob that is already gone is not an error, and the result is None
        /// either way. For the register its SQLite companion is removed too, since the listing
        /// hides that companion.
        /// </summary>
        public async Task<BlobErrors> DeleteBlobCompetition(string blobSas, BlobFileInfo fileInfo, CancellationToken cancelToken)
        {
            try
            {
                var container = new CloudBlobContainer(new Uri(blobSas));
                var blob = container.GetBlockBlobReference(fileInfo.FileNameInServer);
                await blob.DeleteIfExistsAsync(cancelToken);

                // if register then also delete sqlite version of it that is stored as custom filename "register.sqlite.zip"
                if (fileInfo.FileType == BlobFileInfo.FileTypeRegister)
                {
                    var blobRegisterSqlite = container.GetBlockBlobReference(BlobFileInfo.FileNameRegisterSqlite);
                    await blobRegisterSqlite.DeleteIfExistsAsync(cancelToken);
                }

                return BlobErrors.None;
            }
            catch (OperationCanceledException)
            {
                return BlobErrors.Cancelled;
            }
            catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 403)
            {
                return BlobErrors.NotAuthorized;
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                return BlobErrors.UnknownError;
            }
        }

        /// <summary>
        /// Creates a zip with a fresh GUID name in the system temp folder, holding one entry named
        /// after the source file without its folder; the caller deletes the zip.
        /// </summary>
        private string CreateZippedTempFile(string filePath)
        {
            string saveFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");

            // create zip file and add competition file
            using (var archive = ZipFile.Open(saveFile, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
            }
            return saveFile;
        }

        /// <summary>
        /// Unpacks a downloaded competition zip through a tempdir folder beside the executable. The
        /// folder is wiped first, so leftovers from an earlier run can't be picked up.
        /// </summary>
        private bool UnzipCompetitionFile(string zipFile, string toFilePath)
        {
            bool success = true;

            // create temporary folder for archive
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string extractToDirPath = Path.Combine(exeDir, "tempdir");
            if (Directory.Exists(extractToDirPath))
            {
                Directory.Delete(extractToDirPath, true);
            }
            Directory.CreateDirectory(extractToDirPath);

            // extract
            ZipFile.ExtractToDirectory(zipFile, extractToDirPath);

            // Single requires the archive to hold exactly one top-level file; zero or several
            // throw, which reaches DownloadFile's general catch as UnknownError.
            string competitionFile = Directory.EnumerateFiles(extractToDirPath).Single();
            try
            {
                // Overwrites any existing file at the target. Only a copy failure turns into
                // false, and the temporary folder is removed in both cases.
                File.Copy(competitionFile, toFilePath, true);
            }
            catch
            {
                success = false;
            }

            Directory.Delete(extractToDirPath, true);

            return success;
        }

        /// <summary>
        /// A missing key gives an empty string rather than an exception; the listing shows such a
        /// blob as corrupt.
        /// </summary>
        private string GetMetadataValue(string key, IDictionary<string, string> metadata)
        {
            if (metadata.ContainsKey(key))
                return metadata[key];
            return string.Empty;
        }

        /// <summary>
        /// Contains is case-sensitive, so .JSON or .XML match neither test and throw. JSON is
        /// checked first, so an extension containing both counts as JSON.
        /// </summary>
        private string GetFileType(string competitionFilePath)
        {
            string ext = Path.GetExtension(competitionFilePath);
            if (ext.Contains("json")) // json can be ".json" or for example ".json-m8-2018"
            {
                return BlobFileInfo.FileTypeJsonCompetition;
            }

            if (ext.Contains("xml"))
            {
                return BlobFileInfo.FileTypeXmlCompetition;
            }
            throw new ArgumentException("unknown file type");
        }
    }
}
