/*
 * Reads and writes workplace files as JSON through DataContractJsonSerializer. Loading first reads
 * a full WorkplaceModel and, when that yields no courses, reads the same file again as a bare
 * course list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using IO = System.IO;
using EResultsLite.Common.Utilities;

namespace EResultsLite.Serializers.WorkplaceSerializer
{
	public class JsonWorkplaceSerializer : WorkplaceSerializerBase
	{
		public JsonWorkplaceSerializer(string filePath, ILogger logger) : base(filePath, logger)
		{
		}

		public override async Task<(Competition,List<Course>)> LoadWorkplaceAsync()
		{
			List<Course> courses = null;
			WorkplaceModel workplaceModel = null;

			// File access and parsing run inside Task.Run, so they stay off the caller's thread;
			// both reads use ImmutableSurrogateSerializer.
			await Task.Run(() =>
			{
				using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Open, IO.FileAccess.Read))
				{
					var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(WorkplaceModel));
					dataContractJsonSerializer.SetSerializationSurrogateProvider(new ImmutableSurrogateSerializer());
						
					workplaceModel = dataContractJsonSerializer.ReadObject(fileStream) as WorkplaceModel;
				}

				// When the model read gives null or no Courses, the file is reopened from the
				// start and read as List<Course>.
				if (workplaceModel == null || workplaceModel.Courses == null)
				{
					using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Open, IO.FileAccess.Read))
					{
						var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(List<Course>));
						dataContractJsonSerializer.SetSerializationSurrogateProvider(new ImmutableSurrogateSerializer());
						courses = dataContractJsonSerializer.ReadObject(fileStream) as List<Course>;
					}
				}


				Logger.Info($"{FilePath} loaded.");
			});

			// A bare course list is paired with a new, default Competition.
			if (courses != null)
			{
				return (new Competition(), courses);
			}

			return (workplaceModel.CompetitionData, workplaceModel.Courses);

		}

		public override void SaveWorkplace(List<Course> workplaceData, Competition competitionData)
		{
			// FileMode.Create truncates an existing file before the model is written.
			using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Create))
			{
				var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(WorkplaceModel));
				dataContractJsonSerializer.WriteObject(fileStream, new WorkplaceModel
				{
					Courses = workplaceData,
					CompetitionData = competitionData
				});

				Logger.Info($"{FilePath} saved.");
			}
		}
	}
}
