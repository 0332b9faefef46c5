// Stand-in for the maker's TalriTro.Utility.
using System;

namespace TalriTro.Utility
{
	/// <summary>Tests flags of a [Flags] enumeration.</summary>
	public static class FlagsEnumHelper<T> where T : struct
	{
		/// <summary>True when every bit of flag is set in value.</summary>
		public static bool IsSet(T value, T flag)
		{
			ulong flagBits = Convert.ToUInt64(flag);
			return (Convert.ToUInt64(value) & flagBits) == flagBits;
		}
	}
}
