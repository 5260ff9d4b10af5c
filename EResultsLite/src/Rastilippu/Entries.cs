/*
 * Defines a registration entry read from the service, together with an equality comparer that
 * treats entries with the same first name, last name and registration time as duplicates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EResultsLite.Rastilippu
{
	internal class DistinctSPRegistrationComparer : IEqualityComparer<SPRegistration>
	{
		public bool Equals(SPRegistration x, SPRegistration y)
		{
			return x.FirstName == y.FirstName && x.LastName == y.LastName && x.RegistrationTime == y.RegistrationTime;
		}

		/// <summary>
		/// XOR of the three hashes. FirstName and LastName must not be null, or hashing throws.
		/// </summary>
		public int GetHashCode(SPRegistration obj)
		{
			return obj.FirstName.GetHashCode() ^ obj.LastName.GetHashCode() ^ obj.RegistrationTime.GetHashCode();
		}
	}


	public class SPRegistration
	{
		/// <summary>
		/// Pattern with day and month without leading zeros, a 24-hour hour and dots between every
		/// part.
		/// </summary>
		public const string RegistrationTimeFormat = "d.M.yyyy H.mm.ss";

		public string EmitNumber { get; set; }
		public string UserCurrentEmitNumber { get; set; }
		public string UserSslId { get; set; }
		public bool RentalEmit { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }

		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime RegistrationTime { get; set; }
		public string PaymentType { get; set; }
		public string PaymentStatus { get; set; }
		public double PaymentAmount { get; set; }

	}
}
