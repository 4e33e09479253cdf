/*
 * Builds a configuration record and passes it through MFR_common.normalize. The record comes from
 * the file named by the first argument, or, with no argument, from default MFRData settings with a
 * few fields changed. Any exception from reading or normalizing prints its message and returns
 * exit code 1. The normalized bytes are printed as hex and then loaded into a new MFRData, so the
 * settings printed are the ones left after normalization.
 */
using System;
using System.IO;

namespace MFR_common.Example {
	/// <summary>
	/// Checks a configuration record the way a configuration tool would: from a file, or made
	/// from changed default settings when no file is given.
	/// </summary>
	static class Program {
		static int Main(string[] args) {
			byte[] record;
			try {
				if (args.Length > 0) {
					// A file that is too short or has out-of-range fields fails here and ends in
					// the catch below.
					record = MFR_common.normalize(File.ReadAllBytes(args[0]));
				} else {
					MFRData settings = new MFRData();
					// Defaults leave input 1 digital, and normalize clears bytes 9 to 31 for
					// digital inputs, so a function change is needed for these thresholds to be
					// kept.
					settings.In1_funktion = 2;
					// Function 2 with a threshold of 15 is rejected by normalize, so these values
					// stay lower.
					settings.In1_threshold_value_on_range1 = 10;
					settings.In1_threshold_value_off_range1 = 8;
					// ToBlob stores seconds in tenths: 2.5 becomes 25.
					settings.Out1_delay = 2.5;
					record = MFR_common.normalize(settings.ToBlob());
				}
			} catch (Exception ex) {
				Console.Error.WriteLine($"rejected: {ex.Message}");
				return 1;
			}
			Console.WriteLine($"normalized: {Convert.ToHexString(record)}");

			// Reading the record back, not the settings object, shows which fields normalize
			// cleared.
			MFRData data = new MFRData();
			data.FromBlob(record);
			Console.WriteLine($"name: {data.Name}");
			Console.WriteLine($"input functions: {data.In1_funktion} and {data.In2_funktion}, measure range {data.Measure_range}");
			Console.WriteLine($"input 1 on/off: range 1 {data.In1_threshold_value_on_range1:0.0}/{data.In1_threshold_value_off_range1:0.0} V, range 2 {data.In1_threshold_value_on_range2:0.0}/{data.In1_threshold_value_off_range2:0.0} V");
			Console.WriteLine($"input 2 on/off: range 1 {data.In2_threshold_value_on_range1:0.0}/{data.In2_threshold_value_off_range1:0.0} V, range 2 {data.In2_threshold_value_on_range2:0.0}/{data.In2_threshold_value_off_range2:0.0} V");
			Console.WriteLine($"counter up/down: {data.In1_counter_value_up}/{data.In1_counter_value_down}, prescaler code {data.In1_pwm_clock_prescaler}");
			Console.WriteLine($"output function {data.Out1_funktion}, on/off delay {data.Out1_delay:0.0}/{data.Out1_falling_delay:0.0} s");
			Console.WriteLine($"impulse mode {data.Out1_output_funktion}: on {data.Out1_impulses_on} x {data.Out1_impulse_time_on_high:0.0}/{data.Out1_impulse_time_on_low:0.0} s, off {data.Out1_impulses_off} x {data.Out1_impulse_time_off_high:0.0}/{data.Out1_impulse_time_off_low:0.0} s, condition {data.Out1_impuls_condition}");
			return 0;
		}
	}
}
