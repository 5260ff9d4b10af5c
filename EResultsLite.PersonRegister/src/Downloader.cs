/*
 * Downloads a batch of files from URLs to local paths at the same time and reports one success
 * flag. Each DownloadProperties pairs a source URL with its target file, and any failure becomes
 * false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.PersonRegister
{
    public class DownloadProperties
    {
        public string DownloadUrl { get; set; }
        public string SaveFilepath { get; set; }

        public DownloadProperties(string downloadUrl, string saveFilepath)
        {
            DownloadUrl = downloadUrl;
            SaveFilepath = saveFilepath;
        }
    }

    public static class Downloader 
    {
        /// <summary>
        /// Starts every download at once and waits for all of them. A single false result makes the
        /// whole call false, and an empty list yields true.
        /// </summary>
        public static async Task<bool> DownloadMultipleFilesAsync(List<DownloadProperties> doclist, CancellationToken cancellationToken)
        {
            //returns false if any of the downloads failed
            if ((await Task.WhenAll(doclist.Select(doc => DownloadFileAsync(doc, cancellationToken)))).Any(b => !b))
            {
                return false;
            }

            return true;
        }

        private static async Task<bool> DownloadFileAsync(DownloadProperties doc, CancellationToken cancellationToken)
        {
            bool retval = false;
            try
            {
                using (var webClient = new WebClient())
                {
                    Uri downloadUri = new Uri(doc.DownloadUrl);
                    // Cancelling the token aborts the running transfer, so the await throws and
                    // the method returns false.
                    cancellationToken.Register(() => webClient.CancelAsync());
                    webClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                    await webClient.DownloadFileTaskAsync(downloadUri, doc.SaveFilepath);
                    retval = true;
                }
            }
            catch (Exception)
            {
            }

            return retval;
        }
    }
}
