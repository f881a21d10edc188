using System;

namespace com.garrarel.snowstorm.core.module.versioning.messaging
{
	/// <summary>
	/// Version data.
	/// </summary>
	public class VersionData
	{
		/// <summary>
		/// Cache Lock State.
		/// </summary>
		public int cacheLockState;
		
		/// <summary>
		/// Server Path for the CDN.
		/// </summary>
		public string cdnPath;

		/// <summary>
		/// Version.
		/// </summary>
		public int version;

		/// <summary>
		/// Soft version data should be referred to via the [CensusName] whenever possible.
		/// </summary>
		public string censusName;

		/// <summary>
		/// Constructor.
		/// </summary>
		public VersionData()
		{
		}
		
		#region Conversion
		public override string ToString()
		{
			// The int is cast through byte before the enum conversion, so values above 255 wrap
			// around. For example, 257 shows as the member for 1.
			return string.Format(
				"[VersionData cacheLockState='{0}', cdnPath='{1}', version='{2}', censusName='{3}']",
				(VersioningModule.ServerCacheLockState)(byte)this.cacheLockState, 
			    this.cdnPath, this.version, this.censusName);
		}
		#endregion
	} //VersionData
} //namespace
