/*
 * Lazily creates one HttpClient for the base URL that accepts JSON. Each GetClient call replaces
 * its X-Authorization-rs header with the current key from RastilippuUtils. Dispose drops the
 * client, and a later GetClient builds a new one.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using EResultsLite.Common;

namespace EResultsLite.Rastilippu
{
	public class Connection : IDisposable
	{
		/// <summary>
		/// The lock is static, so all Connection instances share it.
		/// </summary>
		private static Object _lockObject = new Object();
		private HttpClient _httpClient;

		public string BaseUrl { get; private set; }

		public Connection(string baseUrl)
		{
			BaseUrl = baseUrl;
		}

		public HttpClient GetClient()
		{
			lock (_lockObject)
			{
				if (_httpClient == null)
				{
					_httpClient = new HttpClient { BaseAddress = new Uri(BaseUrl) };
					_httpClient.DefaultRequestHeaders.Accept.Clear();
					_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				}

				// Add appends a value rather than replacing one, so the old value is removed
				// first.
				_httpClient.DefaultRequestHeaders.Remove("X-Authorization-rs");
				_httpClient.DefaultRequestHeaders.Add("X-Authorization-rs", RastilippuUtils.GetAuthorizationKey());
				return _httpClient;
			}
		}

		public void Dispose()
		{
			lock (_lockObject)
			{
				if (_httpClient != null)
				{
					_httpClient.Dispose();
					_httpClient = null;
				}
			}
		}
	}
}
