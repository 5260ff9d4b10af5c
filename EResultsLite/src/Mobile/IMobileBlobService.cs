/*
 * Competition and person register files in cloud storage, shared with the phones: listing,
 * downloading, sending and deleting them. Each call reports how it went as a BlobErrors value.
 */
using EResultsLite.Common.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Mobile
{
    public enum BlobErrors
    {
        None,
        Cancelled,
        FileNotFound,
        NoCourses,
        NoRastilippuKey,
        NotAuthorized,
        TooManyFiles,
        UnknownError
    }

    public interface IMobileBlobService
    {
        Task<(IEnumerable<BlobFileInfo>, BlobErrors)> ListBlobCompetitions(string blobSas, CancellationToken cancelToken);

        Task<BlobErrors> DownloadFile(string blobSas, string savePath, BlobFileInfo fileInfo, CancellationToken cancelToken);

        Task<BlobErrors> SendPersonRegister(string blobSas, CancellationToken cancelToken);

        Task<BlobErrors> SendCompetitionToBlob(string blobSas, string competitionFilePath, Competition competition, IEnumerable<Course> courses, CancellationToken cancelToken);

        Task<BlobErrors> DeleteBlobCompetition(string blobSas, BlobFileInfo fileInfo, CancellationToken cancelToken);
    }
}
