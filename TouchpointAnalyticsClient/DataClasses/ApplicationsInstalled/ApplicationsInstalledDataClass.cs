/*
 * Describes one detected installed application as a record whose properties serialise to JSON
 * under keys "1" to "10", with the install date written through the client's own date converter.
 * Equality compares eight of the fields and GetHashCode combines the same eight, so records that
 * compare equal also hash alike.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled
{
	[DataClassKey("7.25")]
	public class ApplicationsInstalledDataClass : DataClass, IDetectable
	{
		public override string ClassVersion => "2.0";
		public override DateTime DateTime { get; set; }

		/// <summary>
		/// ID simply mirrors Name, so two records for the same application name share an ID even
		/// when their versions differ.
		/// </summary>
		public string ID => Name;

		[JsonProperty("1")]
		public string Detected { get; set; } = "detected";

		[JsonProperty("2")]
		public string Name { get; set; }

		[JsonProperty("3"), JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
		public DateTime? InstallDate { get; set; }

		[JsonProperty("4")]
		public int InstallState { get; set; }

		[JsonProperty("5")]
		public string InstallFolder { get; set; }

		[JsonProperty("6")]
		public string Version { get; set; }

		[JsonProperty("7")]
		public string Vendor { get; set; }

		[JsonProperty("8")]
		public double? Size { get; set; }

		[JsonProperty("9")]
		public string AppType { get; set; }

		[JsonProperty("10")]
		public string InstallContext { get; set; }
		
		protected bool Equals(ApplicationsInstalledDataClass other) =>
			string.Equals(Detected, other.Detected) &&
			string.Equals(Name, other.Name) &&
			InstallDate.Equals(other.InstallDate) &&
			InstallState == other.InstallState &&
			string.Equals(InstallFolder, other.InstallFolder) &&
			string.Equals(Version, other.Version) &&
			string.Equals(Vendor, other.Vendor) &&
			Size == other.Size;

		/// <summary>
		/// Comparing GetType rather than using a type test keeps the comparison symmetric when a
		/// derived instance is involved.
		/// </summary>
		public override bool Equals(object obj) =>
			!ReferenceEquals(null, obj) && (ReferenceEquals(this, obj) ||
			                                obj.GetType() == GetType() && Equals((ApplicationsInstalledDataClass) obj));

		/// <summary>
		/// Multiplies the running value by 397 and XORs in each next field's hash, with null
		/// strings and a missing Size adding 0; AppType and InstallContext are left out, as in
		/// Equals.
		/// </summary>
		public override int GetHashCode() =>
			(((((((((Detected.GetHashCode() * 397) ^ (Name != null ? Name.GetHashCode() : 0)) * 397) ^ InstallDate.GetHashCode()) * 397) ^
			InstallState) * 397 ^
			(InstallFolder != null ? InstallFolder.GetHashCode() : 0)) * 397 ^
			(Version != null ? Version.GetHashCode() : 0)) * 397 ^
			(Vendor != null ? Vendor.GetHashCode() : 0)) * 397 ^
			(Size.HasValue ? Size.GetHashCode() : 0);
	}
}
