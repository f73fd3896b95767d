// Misc.cs

namespace RenbeLio
{
		//
		// Enumerations
		//
		public enum EColorMode { Normal, Red, Green, Yellow }
		public enum ELogonCookieType { ASP, ASPX }
		/// <summary>
		/// Unknown is listed first, so it is the value of an unset field.
		/// </summary>
		public enum ELoadType { Unknown, Default, Cache, WebService }
}
