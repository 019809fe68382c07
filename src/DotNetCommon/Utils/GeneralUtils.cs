namespace DotNetCommon.Utils
{
	public static class GeneralUtils
	{
		/// <summary>
		/// Size text such as "1.5 MB": units of 1000 (kB, MB, ...) when si is set, else of 1024
		/// (KiB, MiB, ...)
		/// </summary>
		public static string HumanReadableBytes(ulong bytes, bool si)
		{
			int unit = si ? 1000 : 1024;
			double value = bytes;
			int exponent = 0;
			while (value >= unit && exponent < 6)
			{
				value /= unit;
				++exponent;
			}

			if (exponent == 0)
			{
				return bytes + " B";
			}

			return value.ToString("0.0") + " " + (si ? "kMGTPE" : "KMGTPE")[exponent - 1] + (si ? "" : "i") + "B";
		}
	}
}
