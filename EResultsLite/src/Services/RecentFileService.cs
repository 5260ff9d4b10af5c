/*
 * Keeps up to four recently used file paths in the settings slots MRU1 to MRU4, most recent first.
 * Opening or creating a file moves its path to the front, drops any case-insensitive duplicate,
 * writes the list back to the slots and persists the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services
{
	public class RecentFileService : IRecentFileService
	{
		/// <summary>
		/// Yields a path only for slots that are not blank, in slot order, so gaps are skipped
		/// rather than returned as entries.
		/// </summary>
		public IEnumerable<RecentFile> GetFiles()
		{
			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.MRU1))
			{
				yield return new RecentFile(Properties.Settings.Default.MRU1);
			}

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.MRU2))
			{
				yield return new RecentFile(Properties.Settings.Default.MRU2);
			}

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.MRU3))
			{
				yield return new RecentFile(Properties.Settings.Default.MRU3);
			}

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.MRU4))
			{
				yield return new RecentFile(Properties.Settings.Default.MRU4);
			}
		}

		public void FileOpened(string filePath)
		{
			var current = GetFiles().ToList();

			var existing = current.FirstOrDefault(f => f.FilePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase));
			if (existing != null)
			{
				current.Remove(existing);
			}

			// With A, B, C, D stored, opening E gives E, A, B, C, and Save writes only the first
			// four, so D drops off.
			current.Insert(0, new RecentFile(filePath));

			Save(current);
		}

		public void NewFile(string filePath)
		{
			FileOpened(filePath);
		}

		/// <summary>
		/// Slots beyond the list's length are not written and keep their previous value.
		/// </summary>
		private static void Save(IList<RecentFile> files)
		{
			if (files.Count >= 1)
				Properties.Settings.Default.MRU1 = files[0].FilePath;

			if (files.Count >= 2)
				Properties.Settings.Default.MRU2 = files[1].FilePath;

			if (files.Count >= 3)
				Properties.Settings.Default.MRU3 = files[2].FilePath;

			if (files.Count >= 4)
				Properties.Settings.Default.MRU4 = files[3].FilePath;

			Properties.Settings.Default.Save();
		}
	}
}
