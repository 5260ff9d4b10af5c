/*
 * Reads and writes workplace files as XML through DataContractSerializer. Loading tries a whole
 * WorkplaceModel first and falls back to reading the same file as a plain course list when no
 * courses come back.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Common.Utilities;
using IO = System.IO;

namespace EResultsLite.Serializers.WorkplaceSerializer
{
	public class XmlWorkplaceSerializer : WorkplaceSerializerBase
	{
		public XmlWorkplaceSerializer(string filePath, ILogger logger) : base(filePath, logger)
		{
		}

		public override async Task<(Competition,List<Course>)> LoadWorkplaceAsync()
		{
			List<Course> courses = null;
			WorkplaceModel workplaceModel = null;

			// Opening and parsing happen on a worker thread; each read applies
			// ImmutableSurrogateSerializer.
			await Task.Run(() =>
			{
				using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Open, IO.FileAccess.Read))
				using (var reader = XmlDictionaryReader.CreateTextReader(fileStream, XmlDictionaryReaderQuotas.Max))
				{
					var dataContractSerializer = new DataContractSerializer(typeof(WorkplaceModel));
					dataContractSerializer.SetSerializationSurrogateProvider(new ImmutableSurrogateSerializer());
					
					// A file whose root is not a WorkplaceModel, such as a bare course list, is
					// left to the second pass below.
					if (dataContractSerializer.IsStartObject(reader))
					{
						workplaceModel = dataContractSerializer.ReadObject(reader) as WorkplaceModel;
					}

					Logger.Info($"{FilePath} loaded.");
				}

				// A null model or missing Courses triggers a second pass that reopens the file and
				// reads it as List<Course>.
				if (workplaceModel == null || workplaceModel.Courses == null)
				{
					using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Open, IO.FileAccess.Read))
					{
						var dataContractSerializer = new DataContractSerializer(typeof(List<Course>));
						dataContractSerializer.SetSerializationSurrogateProvider(new ImmutableSurrogateSerializer());
						courses = dataContractSerializer.ReadObject(fileStream) as List<Course>;
					}
				}

				Logger.Info($"{FilePath} loaded.");

			});

			// Courses from the fallback read come with a freshly constructed Competition.
			if (courses != null)
			{
				return (new Competition(), courses);
			}

			return (workplaceModel.CompetitionData, workplaceModel.Courses);
		}

		public override void SaveWorkplace(List<Course> workplaceData, Competition competitionData)
		{
			// FileMode.Create replaces any existing file content.
			using (var fileStream = new IO.FileStream(FilePath, IO.FileMode.Create))
			{
				var dataContractSerializer = new DataContractSerializer(typeof(WorkplaceModel));
				dataContractSerializer.WriteObject(fileStream, new WorkplaceModel
				{
					Courses = workplaceData,
					CompetitionData = competitionData
				});

				Logger.Info($"{FilePath} saved.");
			}
		}
	}
}
