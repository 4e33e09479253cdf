/*
 * Tests MFRData directly: the Name built from its type fields, the flags derived from the output
 * function, input functions, measure range and potential type, the changing and changed events,
 * and the scaling applied by ToBlob and FromBlob. Settings come from Record.With, which applies
 * its changes in the order given, so a test can depend on which property is set first.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MFR_common.Tests {
	public class MFRDataTests {
		[Fact]
		public void NameFollowsTheTypes() {
			Assert.Equal("MFR1-1128", new MFRData().Name);
			// Connector, R_type, Z_type and I_type, set to 3, 4, 3 and 6, become the last four
			// characters of the name.
			Assert.Equal("MFR1-3436", Record.With("Connector=3", "R_type=4", "Z_type=3", "I_type=6").Name);
		}

		[Fact]
		public void PotentialType1LeavesNoInput2() {
			MFRData data = new MFRData();
			Assert.True(data.Input2Possible && data.HasInput2);
			// Setting Z_type to 1 leaves output function 0 and takes away input 2.
			data.Z_type = 1;
			Assert.Equal(0, data.Out1_funktion);
			Assert.False(data.Input2Possible);
			Assert.False(data.HasInput2);
			// When Out1_funktion is set before Z_type, it keeps the value 9, so Z_type 1 does not
			// force the output function back to 0.
			Assert.Equal(9, Record.With("Out1_funktion=9", "Z_type=1").Out1_funktion);
		}

		[Theory]
		[InlineData(1, false, true, false)]
		[InlineData(9, true, false, true)]
		public void OutputFunctionsChooseInputsAndImpulse(byte function, bool input1, bool input2, bool impulse) {
			// Output function 1 uses only input 2 and function 9 only input 1, matching what
			// normalize clears; HasImpulse follows output mode 1.
			MFRData data = Record.With($"Out1_funktion={function}", $"Out1_output_funktion={(impulse ? 1 : 0)}");
			Assert.Equal(input1, data.HasInput1);
			Assert.Equal(input2, data.HasInput2);
			Assert.Equal(impulse, data.HasImpulse);
		}

		[Theory]
		[InlineData(1, true, false, false, false)]
		[InlineData(3, false, true, false, false)]
		[InlineData(5, false, false, true, false)]
		[InlineData(7, false, false, false, true)]
		public void InputFunctionsSetTheirKind(byte function, bool digital, bool analog, bool freq, bool pwm) {
			MFRData data = Record.With($"In1_funktion={function}");
			// Input functions 1, 3, 5 and 7 give digital, analog, frequency and pwm, and
			// PWMorFreq1 is set for either of the last two.
			Assert.Equal(new[] { digital, analog, freq, pwm, freq || pwm }, new[] { data.Digital1, data.Analog1, data.Freq1, data.PWM1, data.PWMorFreq1 });
			// Input 2 is checked only for functions up to 3, since only its digital and analog
			// flags are tested.
			if (function <= 3) {
				data.In2_funktion = function;
				Assert.Equal(new[] { digital, analog }, new[] { data.Digital2, data.Analog2 });
			}
		}

		[Theory]
		[InlineData(0, true, true)]
		[InlineData(2, false, true)]
		public void MeasureRangeSetsRangeFlags(byte range, bool range1, bool range2) {
			MFRData data = Record.With($"Measure_range={range}");
			Assert.Equal(range1, data.MeasureRange1);
			Assert.Equal(range2, data.MeasureRange2);
		}

		[Fact]
		public void ChangeRaisesChangingThenChangedAndEqualValueNeither() {
			MFRData data = new MFRData();
			List<string> events = new List<string>();
			data.PropertyChanging += (sender, e) => events.Add("changing " + e.PropertyName);
			data.PropertyChanged += (sender, e) => events.Add("changed " + e.PropertyName);
			// The changing event is raised before the changed event.
			data.Connector = 2;
			Assert.Equal(new[] { "changing Connector", "changed Connector" }, events);
			events.Clear();
			// Setting an equal value raises neither event.
			data.Connector = 2;
			Assert.Empty(events);
		}

		[Fact]
		public void ToBlobConvertsVoltsFrequenciesAndSeconds() {
			byte[] blob = Record.With("Out1_delay=2.5").ToBlob();
			// Default thresholds at 9 and 13 encode as 3344, and with R_type 2 the threshold at 9
			// becomes 3151, so the voltage scaling depends on R_type. Prescaler code 5 divides the
			// counter value at 25 by 64.
			Assert.Equal(3344, Record.U16(blob, 9));
			Assert.Equal(3344, Record.U16(blob, 13));
			Assert.Equal(40000, Record.U16(blob, 25));
			Assert.Equal(25, Record.U16(blob, 36));
			Assert.Equal(3151, Record.U16(Record.With("R_type=2").ToBlob(), 9));
			Assert.Equal(40000 / 64, Record.U16(Record.With("In1_pwm_clock_prescaler=5").ToBlob(), 25));
			Assert.Equal(new byte[55], Record.With("In1_counter_value_up=100").ToBlob());
		}

		[Fact]
		public void FromBlobRestoresSettings() {
			MFRData data = new MFRData();
			data.FromBlob(Record.With("In1_funktion=5", "In1_threshold_value_off_range2=17.5", "In1_counter_value_up=100000", "In1_counter_value_down=250", "In1_pwm_clock_prescaler=2", "Out1_output_funktion=1", "Out1_impulse_time_on_high=0.7", "Out1_falling_delay=12.3").ToBlob());
			// The precision of 6 decimal places leaves room for rounding in the integer encoding.
			Assert.Equal(12.0, data.In1_threshold_value_on_range1, 6);
			Assert.Equal(17.5, data.In1_threshold_value_off_range2, 6);
			Assert.Equal(100000u, data.In1_counter_value_up);
			Assert.Equal(250u, data.In1_counter_value_down);
			Assert.Equal(0.7, data.Out1_impulse_time_on_high, 6);
			Assert.Equal(12.3, data.Out1_falling_delay, 6);
			Assert.True(data.Freq1 && data.HasImpulse);

			// A 3-byte record ends in EndOfStreamException rather than being read as a partial
			// record.
			Assert.Throws<EndOfStreamException>(() => data.FromBlob(new byte[] { 47, 0, 3 }));
		}
	}
}
