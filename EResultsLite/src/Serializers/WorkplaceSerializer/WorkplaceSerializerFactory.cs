/*
 * Picks the JSON or XML workplace serializer from the file extension.
 */
using System;
using EResultsLite.Common.Logger;
using IO = System.IO;

namespace EResultsLite.Serializers.WorkplaceSerializer
{
	/// <summary>
	/// Factory of WorkplaceSerializer.
	/// </summary>
	public static class WorkplaceSerializerFactory
	{
		/// <summary>
		/// Return the correct serializer for the file.
		/// </summary>
		public static IWorkplaceSerializer Create(string filePath, ILogger logger)
		{
			var extension = IO.Path.GetExtension(filePath);

			// The comparison ignores case, so a file ending in .JSON also gets the JSON
			// serializer.
			if (extension != null && extension.Equals(".json", StringComparison.InvariantCultureIgnoreCase))
			{
				return new JsonWorkplaceSerializer(filePath, logger);
			}

			if (extension != null && extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
			{
				return new XmlWorkplaceSerializer(filePath, logger);
			}


			// Any other extension, including none, throws ArgumentException.
			throw new ArgumentException("File type not supported.");
		}
	}
}
