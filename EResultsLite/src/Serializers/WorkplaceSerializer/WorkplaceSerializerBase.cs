/*
 * Shared base for workplace serializers: it holds the file path and logger, runs the concrete
 * synchronous save on a worker thread, and keeps a backup copy of the file under the application
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using IO = System.IO;
using EResultsLite.Properties;

namespace EResultsLite.Serializers.WorkplaceSerializer
{
	public abstract class WorkplaceSerializerBase : IWorkplaceSerializer
	{
		protected readonly ILogger Logger;
		protected readonly string FilePath;
		/// <summary>
		/// Computed on the first backup attempt whose directory exists or is created, and reused
		/// afterwards.
		/// </summary>
		private string _backupFilePath;

		private int _backupFailCounter;
		private readonly int _backupMaxRetryCount;

		protected WorkplaceSerializerBase(string filePath, ILogger logger)
		{
			FilePath = filePath;
			Logger = logger;
			_backupMaxRetryCount = Settings.Default.AutosaverBackupRetryTimes;
		}

		public void BackupCurrentFile()
		{
			try
			{
				if (!IO.File.Exists(FilePath))
				{
					return;
				}

				// Once failures exceed the limit read from settings, backups stop for this
				// instance, because the counter only resets on success.
				if (_backupFailCounter > _backupMaxRetryCount)
				{
					return;
				}

				if (string.IsNullOrWhiteSpace(_backupFilePath))
				{
					var fileName = IO.Path.GetFileName(FilePath);
					var backupDirectory = AppDomain.CurrentDomain.BaseDirectory;

					if (!backupDirectory.EndsWith("\\"))
					{
						backupDirectory += "\\";
					}
					
					backupDirectory += "backups\\autosaver\\";

					if (!IO.Directory.Exists(backupDirectory))
					{
						IO.Directory.CreateDirectory(backupDirectory);
					}

					// Result: base directory, then backups\autosaver\, then the file name plus
					// .bak.
					_backupFilePath = backupDirectory + fileName + ".bak";
				}

				// Overwrites the previous backup.
				IO.File.Copy(FilePath, _backupFilePath, true);
				Logger.Info($"Backup {_backupFilePath} of {FilePath} created.");

				_backupFailCounter = 0;

			}
			catch (Exception ex)
			{
				Logger.Error(MethodBase.GetCurrentMethod(), ex);
				_backupFailCounter++;
				if (_backupFailCounter > _backupMaxRetryCount)
				{
					Logger.Info($"Backup failed {_backupMaxRetryCount} times, I give up");
				}
			}
		}

		/// <summary>
		/// Returns an empty string until a backup file exists at the cached path.
		/// </summary>
		public string GetBackupFileName()
		{
			return (string.IsNullOrWhiteSpace(_backupFilePath) || !IO.File.Exists(_backupFilePath)) ? string.Empty : _backupFilePath;
		}

		public abstract void SaveWorkplace(List<Course> workplaceData, Competition competitionData);
		public abstract Task<(Competition, List<Course>)> LoadWorkplaceAsync();

		/// <summary>
		/// Runs SaveWorkplace on the thread pool; its exceptions surface when the task is awaited.
		/// </summary>
		public async Task SaveWorkplaceAsync(List<Course> workplaceData, Competition competitionData)
		{
			await Task.Run(() => SaveWorkplace(workplaceData, competitionData));
		}
	}
}
