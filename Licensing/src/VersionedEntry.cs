/*
 * Pairs a ResultCode with a System.Version through plain read-write properties that do no checks.
 */
using System;

namespace Licensing
{
	
	internal class VersionedEntry
	{
		private ResultCode type;
		/// <summary>
		/// Null until assigned.
		/// </summary>
		private Version version;

		public ResultCode Type
		{
			get { return type; }
			set { type = value; }
		}

		public Version Version
		{
			get { return version; }
			set { version = value; }
		}
	}
}
