/*
 * Unit tests for MFR_common.GetID and MFR_common.normalize. Most build default settings with a few
 * changes through Record.With, then read the normalized record back at fixed byte offsets through
 * Record.U16. Together they check the 55-byte record layout, the rule that normalize zeroes fields
 * the chosen input functions, measure range, output function or impulse mode leave unused, and
 * that out-of-range or inconsistent fields throw.
 */
using System;
using System.IO;
using Xunit;

namespace MFR_common.Tests {
	public class CommonTests {
		[Fact]
		public void GetIdKnowsOnlyDevice47() {
			// Assert.Throws matches the exact exception type, so these cases pass only when a
			// plain Exception is thrown, not a subclass. Name depends on the device id, so id 48
			// fails when Name is read.
			Assert.Equal(1, MFR_common.GetID(47));
			Assert.Throws<Exception>(() => MFR_common.GetID(48));
			Assert.Throws<Exception>(() => Record.With("Device_id=48").Name);
		}

		[Fact]
		public void NormalizeKeepsHeaderAndClearsWhatDefaultsLeaveUnused() {
			byte[] blob = new MFRData().ToBlob();
			byte[] normalized = MFR_common.normalize(blob);
			Assert.Equal(55, normalized.Length);
			// The first 9 bytes pass through unchanged.
			Assert.Equal(blob[..9], normalized[..9]);
			// Digital inputs use no thresholds, counters, pwm values or prescaler (bytes 9 to 31).
			Assert.All(normalized[9..32], b => Assert.Equal(0, b));
			Assert.Equal(blob[32..], normalized[32..]);
			// Normalizing a second time changes nothing, so already normalized records can be
			// normalized again.
			Assert.Equal(normalized, MFR_common.normalize(normalized));
		}

		/// <summary>
		/// Each case is one change from defaults, or a pair whose combination is rejected; any of
		/// them must make normalize throw a plain Exception.
		/// </summary>
		[Theory]
		[InlineData("Device_id=48")]
		[InlineData("Connector=4")]
		[InlineData("R_type=0")]
		[InlineData("Z_type=4")]
		[InlineData("I_type=4")]
		[InlineData("R_type=4", "Z_type=1")]
		[InlineData("Z_type=1", "Out1_funktion=2")]
		[InlineData("In1_funktion=8")]
		[InlineData("In1_pwm_value_up=101")]
		[InlineData("Out1_funktion=10")]
		[InlineData("In1_funktion=2", "In1_threshold_value_on_range1=15")]
		public void NormalizeRejectsOutOfRangeFields(params string[] changes) {
			byte[] blob = Record.With(changes).ToBlob();
			Assert.Throws<Exception>(() => MFR_common.normalize(blob));
		}

		[Fact]
		public void NormalizeIgnoresClearedCountsAndNeedsWholeRecord() {
			// Measure range 2 drops the range 1 thresholds, so the 15 that is rejected elsewhere
			// is cleared to 0 instead of failing the check. A record one byte short of 55 fails
			// with EndOfStreamException.
			byte[] normalized = Record.Normalized("In1_funktion=2", "Measure_range=2", "In1_threshold_value_on_range1=15");
			Assert.Equal(0, Record.U16(normalized, 9));
			Assert.Throws<EndOfStreamException>(() => MFR_common.normalize(normalized[..54]));
		}

		[Fact]
		public void OutputFunction1ClearsInput1() {
			// Output function 1 clears input 1 (function byte 6, threshold at 9 and byte 32) and
			// keeps input 2 (byte 7 and threshold at 11).
			byte[] normalized = Record.Normalized("In1_funktion=2", "In2_funktion=2", "Measure_range=0", "Out1_funktion=1");
			Assert.Equal(0, normalized[6]);
			Assert.Equal(0, Record.U16(normalized, 9));
			Assert.Equal(0, normalized[32]);
			Assert.Equal(2, normalized[7]);
			Assert.NotEqual(0, Record.U16(normalized, 11));
		}

		[Theory]
		[InlineData("Out1_funktion=0")]
		[InlineData("Out1_funktion=9")]
		public void OutputFunctions0And9ClearInput2(string change) {
			// Output functions 0 and 9 clear input 2: function byte 7, threshold at 11 and byte
			// 33.
			byte[] normalized = Record.Normalized("In2_funktion=2", "Measure_range=0", change);
			Assert.Equal(0, normalized[7]);
			Assert.Equal(0, Record.U16(normalized, 11));
			Assert.Equal(0, normalized[33]);
		}

		[Theory]
		[InlineData(0, true, true)]
		[InlineData(1, true, false)]
		[InlineData(2, false, true)]
		public void AnalogInputsKeepTheirMeasureRange(byte range, bool keeps1, bool keeps2) {
			// Offsets 9, 11, 17 and 19 hold the range 1 thresholds of both inputs, and 13, 15, 21
			// and 23 the range 2 thresholds. Measure range 0 keeps both sets, 1 keeps only range
			// 1, and 2 keeps only range 2.
			byte[] normalized = Record.Normalized("In1_funktion=2", "In2_funktion=3", $"Measure_range={range}");
			foreach (int offset in new[] { 9, 11, 17, 19 }) Assert.Equal(keeps1, Record.U16(normalized, offset) != 0);
			foreach (int offset in new[] { 13, 15, 21, 23 }) Assert.Equal(keeps2, Record.U16(normalized, offset) != 0);
		}

		[Theory]
		[InlineData(4, true)]
		[InlineData(6, false)]
		public void CounterAndPwmFunctionsKeepOnlyTheirValues(byte function, bool counter) {
			// Function 4 keeps the 16-bit counters at 25 and 27, function 6 keeps the single-byte
			// pwm values at 29 and 30, and both keep the prescaler at 31 while clearing the
			// thresholds.
			byte[] normalized = Record.Normalized($"In1_funktion={function}", "In1_pwm_clock_prescaler=3");
			Assert.Equal(counter, Record.U16(normalized, 25) != 0 && Record.U16(normalized, 27) != 0);
			Assert.Equal(!counter, normalized[29] != 0 && normalized[30] != 0);
			Assert.Equal(3, normalized[31]);
			Assert.Equal(0, Record.U16(normalized, 9));
		}

		[Theory]
		[InlineData(0, false)]
		[InlineData(1, true)]
		public void ImpulseFieldsNeedImpulseMode(byte mode, bool kept) {
			// The off impulse count 3 is stored at 50, the 0.5 s low time as 5 at 48 and the
			// condition at 52; all three survive only in impulse mode 1.
			byte[] normalized = Record.Normalized($"Out1_output_funktion={mode}", "Out1_impulses_off=3", "Out1_impulse_time_off_low=0.5", "Out1_impuls_condition=2");
			Assert.Equal(kept, Record.U16(normalized, 50) == 3);
			Assert.Equal(kept, Record.U16(normalized, 48) == 5);
			Assert.Equal(kept, normalized[52] == 2);
		}
	}
}
