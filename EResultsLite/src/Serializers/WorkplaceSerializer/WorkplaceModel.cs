/*
 * Data-contract root of a workplace file, pairing the competition data with its courses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EResultsLite.Common.Model;

namespace EResultsLite.Serializers.WorkplaceSerializer
{
	[DataContract]
	public class WorkplaceModel
	{
		[DataMember]
		public Competition CompetitionData { get; set; }
		[DataMember]
		public List<Course> Courses { get; set; }
	}
}
