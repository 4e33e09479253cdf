using System;
using System.Globalization;
using System.Reflection;

namespace MFR_common.Tests {
	static class Record {
		/// <summary>
		/// Default settings with "Property=value" changes set in order, as a user would set them.
		/// </summary>
		public static MFRData With(params string[] changes) {
			MFRData data = new MFRData();
			foreach (string change in changes) {
				string[] parts = change.Split('=');
				PropertyInfo property = typeof(MFRData).GetProperty(parts[0]);
				property.SetValue(data, Convert.ChangeType(double.Parse(parts[1], CultureInfo.InvariantCulture), property.PropertyType));
			}
			return data;
		}

		public static byte[] Normalized(params string[] changes) => MFR_common.normalize(With(changes).ToBlob());

		/// <summary>
		/// The 16-bit field at a record offset: 9 to 23 thresholds, 25 and 27 counters, 36 the
		/// on-delay, 44 and 50 impulse counts, 48 the off low impulse time.
		/// </summary>
		public static ushort U16(byte[] record, int offset) => BitConverter.ToUInt16(record, offset);
	}
}
