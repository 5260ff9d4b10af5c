/*
 * The cloud storage calls that the mobile classes make with a cancellation token, and the
 * synchronous blob listing, handed on to the storage package's fuller overloads.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Mobile
{
    /// <summary>
    /// Thin overloads that add a cancellation token to storage and queue calls, passing null for
    /// request options and operation context so that the client's defaults apply. ListBlobs is the
    /// exception: it gathers a whole listing synchronously, page by page.
    /// </summary>
    public static class StorageExtensions
    {
        public static IEnumerable<IListBlobItem> ListBlobs(this CloudBlobContainer container, string prefix, bool useFlatBlobListing)
        {
            var items = new List<IListBlobItem>();
            // A null token asks for the first segment.
            BlobContinuationToken token = null;
            do
            {
                // This blocks the calling thread and passes no cancellation token, so a listing
                // cannot be stopped partway. A null maxResults lets the service choose the page
                // size. GetResult rethrows the storage exception itself rather than an
                // AggregateException.
                var segment = container.ListBlobsSegmentedAsync(prefix, useFlatBlobListing, BlobListingDetails.None, null, token, null, null)
                    .GetAwaiter().GetResult();
                items.AddRange(segment.Results);
                // A listing of three pages takes three calls; the last page returns a null token,
                // and that ends the loop.
                token = segment.ContinuationToken;
            } while (token != null);
            return items;
        }

        public static Task<bool> ExistsAsync(this CloudBlob blob, CancellationToken cancelToken)
        {
            return blob.ExistsAsync(null, null, cancelToken);
        }

        public static Task FetchAttributesAsync(this CloudBlob blob, CancellationToken cancelToken)
        {
            return blob.FetchAttributesAsync(null, null, null, cancelToken);
        }

        public static Task SetMetadataAsync(this CloudBlob blob, CancellationToken cancelToken)
        {
            return blob.SetMetadataAsync(null, null, null, cancelToken);
        }

        /// <summary>
        /// If the blob is already gone, this returns false instead of failing.
        /// </summary>
        public static Task<bool> DeleteIfExistsAsync(this CloudBlob blob, CancellationToken cancelToken)
        {
            return blob.DeleteIfExistsAsync(DeleteSnapshotsOption.None, null, null, null, cancelToken);
        }

        /// <summary>
        /// The caller's FileMode decides clashes: Create overwrites an existing file, while
        /// CreateNew fails if one exists.
        /// </summary>
        public static Task DownloadToFileAsync(this CloudBlob blob, string path, FileMode mode, CancellationToken cancelToken)
        {
            return blob.DownloadToFileAsync(path, mode, null, null, null, cancelToken);
        }

        public static Task UploadFromFileAsync(this CloudBlockBlob blob, string path, CancellationToken cancelToken)
        {
            return blob.UploadFromFileAsync(path, null, null, null, cancelToken);
        }

        /// <summary>
        /// Yields null when the queue is empty; a fetched message stays hidden for the default
        /// visibility timeout until it is deleted.
        /// </summary>
        public static Task<CloudQueueMessage> GetMessageAsync(this CloudQueue queue, CancellationToken cancelToken)
        {
            return queue.GetMessageAsync(null, null, null, cancelToken);
        }

        public static Task DeleteMessageAsync(this CloudQueue queue, CloudQueueMessage message, CancellationToken cancelToken)
        {
            // Needs the PopReceipt from the fetch that returned this message, so the message must
            // not be null.
            return queue.DeleteMessageAsync(message.Id, message.PopReceipt, null, null, cancelToken);
        }
    }
}
