/*
 * Validates, normalizes and converts a fixed 55-byte little-endian configuration record for a
 * device. MFR_common.normalize reads the record field by field, rejects out-of-range codes, zeroes
 * the fields that the selected input and output functions leave unused, checks the kept thresholds
 * and writes the same layout back. MFRData.FromBlob and ToBlob read and write the same field
 * order, turning threshold counts into decimals with rev_calcV and calcV, tenths into decimals,
 * and counters through 20000000 divided by the prescaler factor. Every MFRData setter goes through
 * Change, which raises the change events and runs a Sync method that recomputes the read-only
 * flags saying which inputs, ranges and impulse fields apply.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MFR_common {
	/// <summary>
	/// Static checks over the raw record that keep no state; MFRData reuses GetID when it builds
	/// Name.
	/// </summary>
	public static class MFR_common {
		/// <summary>
		/// Maps the raw device id to the number shown in the display name. Only 47 (0x2F, the
		/// MFRData default) is accepted and gives 1; any other id throws, so both normalize and
		/// MFRData.Name fail for it.
		/// </summary>
		public static int GetID(ushort di) {
			if (di == 47) return 1;
			throw new Exception("unkown device id");
		}

		/// <summary>
		/// Parses buf in the fixed record order and throws on the first invalid field. It then
		/// clears the fields that the chosen functions leave unused, so records that differ only in
		/// unused fields produce identical bytes. The result is 55 bytes: a shorter buf makes
		/// BinaryReader throw EndOfStreamException, and any bytes past the 55th are never read and
		/// are dropped.
		/// </summary>
		public static byte[] normalize(byte[] buf) {
			BinaryReader buf_reader = new BinaryReader(new MemoryStream(buf));

			ushort _device_id = buf_reader.ReadUInt16();
			// Called only for its exception; the id is written back unchanged.
			GetID(_device_id);

			// The first three type codes have fixed allowed ranges: connector 1 to 3, r_type 1 to
			// 4 and z_type 1 to 3. Any other value throws before later fields are read.
			byte _connector = buf_reader.ReadByte();
			if (!(1 <= _connector && _connector <= 3)) throw new Exception("unkown connector");

			byte _r_type = buf_reader.ReadByte();
			if (!(1 <= _r_type && _r_type <= 4)) throw new Exception("unkown type");

			byte _z_type = buf_reader.ReadByte();
			if (!(1 <= _z_type && _z_type <= 3)) throw new Exception("unkown potenial");

			byte _i_type = buf_reader.ReadByte();
			// The current code accepts only the three values 3, 6 and 8, not a range; 8 is the
			// MFRData default.
			switch (_i_type) {
				case 3:
				case 6:
				case 8:
					break;
				default:
					throw new Exception("unkown current");
			}

			// r_type 4 combined with z_type 1 is rejected, even though each value passes its own
			// range check above.
			if (_r_type == 4 && _z_type == 1) throw new Exception("invalid combination");

			// From here on, an enumerated field above its maximum throws a bare Exception with no
			// message. The limits are 0 to 7 for the in1 function, 0 to 3 for the in2 function and
			// 0 to 2 for the measure range.
			byte _in1_funktion = buf_reader.ReadByte();
			if (_in1_funktion > 7) throw new Exception();
			byte _in2_funktion = buf_reader.ReadByte();
			if (_in2_funktion > 3) throw new Exception();
			byte _measure_range = buf_reader.ReadByte();
			if (_measure_range > 2) throw new Exception();
			// The eight thresholds are raw converter counts in the order on-range1, on-range2,
			// off-range1, off-range2, with in1 and in2 interleaved in each pair. They are
			// range-checked only after the unused ones have been zeroed further down.
			ushort _in1_threshold_value_on_range1 = buf_reader.ReadUInt16();
			ushort _in2_threshold_value_on_range1 = buf_reader.ReadUInt16();
			ushort _in1_threshold_value_on_range2 = buf_reader.ReadUInt16();
			ushort _in2_threshold_value_on_range2 = buf_reader.ReadUInt16();
			ushort _in1_threshold_value_off_range1 = buf_reader.ReadUInt16();
			ushort _in2_threshold_value_off_range1 = buf_reader.ReadUInt16();
			ushort _in1_threshold_value_off_range2 = buf_reader.ReadUInt16();
			ushort _in2_threshold_value_off_range2 = buf_reader.ReadUInt16();
			// The counters are written back exactly as stored. MFRData shows each one as 20000000
			// divided by the prescaler factor times this value.
			ushort _in1_counter_value_up = buf_reader.ReadUInt16();
			ushort _in1_counter_value_down = buf_reader.ReadUInt16();
			// The PWM values are limited to 0 to 100. The prescaler index is limited to 0 to 7,
			// the indexes that MFRData.prescaler_lu maps.
			byte _in1_pwm_value_up = buf_reader.ReadByte();
			if (_in1_pwm_value_up > 100) throw new Exception();
			byte _in1_pwm_value_down = buf_reader.ReadByte();
			if (_in1_pwm_value_down > 100) throw new Exception();
			byte _in1_pwm_clock_prescaler = buf_reader.ReadByte();
			if (_in1_pwm_clock_prescaler > 7) throw new Exception();
			// The debounce bytes, delays, impulse times and impulse counts accept any value.
			byte _debounce1 = buf_reader.ReadByte();
			byte _debounce2 = buf_reader.ReadByte();
			// The output function may be 0 to 9 and the output mode 0 or 1.
			byte _out1_funktion = buf_reader.ReadByte();
			if (_out1_funktion > 9) throw new Exception();
			byte _out1_output_funktion = buf_reader.ReadByte();
			if (_out1_output_funktion > 1) throw new Exception();
			ushort _out1_delay = buf_reader.ReadUInt16();
			ushort _out1_falling_delay = buf_reader.ReadUInt16();
			ushort _out1_impulse_time_on_high = buf_reader.ReadUInt16();
			ushort _out1_impulse_time_on_low = buf_reader.ReadUInt16();
			ushort _out1_impulses_on = buf_reader.ReadUInt16();
			ushort _out1_impulse_time_off_high = buf_reader.ReadUInt16();
			ushort _out1_impulse_time_off_low = buf_reader.ReadUInt16();
			ushort _out1_impulses_off = buf_reader.ReadUInt16();
			// The impulse condition may be 0 to 2, the retrigger flag 0 or 1 and the protection
			// code 0 to 3.
			byte _out1_impuls_condition = buf_reader.ReadByte();
			if (_out1_impuls_condition > 2) throw new Exception();
			byte _out1_retriggerable = buf_reader.ReadByte();
			if (_out1_retriggerable > 1) throw new Exception();
			byte _rw_protection = buf_reader.ReadByte();
			if (_rw_protection > 3) throw new Exception();

			// With z_type 1, the output function may only be 0 or 9. This mirrors
			// MFRData.SyncInput2Possible, which resets Out1_funktion to 0 in that case.
			if (_z_type == 1) {
				if (_out1_funktion != 0 && _out1_funktion != 9) throw new Exception();
			}

			// Output functions 0 and 9, or z_type 1, leave input 2 unused, and output function 1
			// leaves input 1 unused, matching SyncHasInput2 and SyncHasInput1. The unused input's
			// function, thresholds and debounce byte are cleared, and the function then reads as 0
			// in the blocks below.
			if (_out1_funktion == 0 || _out1_funktion == 9 || _z_type == 1) {
				_in2_funktion = 0;
				_in2_threshold_value_on_range1 = 0;
				_in2_threshold_value_on_range2 = 0;
				_in2_threshold_value_off_range1 = 0;
				_in2_threshold_value_off_range2 = 0;
				_debounce2 = 0;
			} else if (_out1_funktion == 1) {
				_in1_funktion = 0;
				_in1_threshold_value_on_range1 = 0;
				_in1_threshold_value_on_range2 = 0;
				_in1_threshold_value_off_range1 = 0;
				_in1_threshold_value_off_range2 = 0;
				_in1_counter_value_up = 0;
				_in1_counter_value_down = 0;
				_in1_pwm_value_up = 0;
				_in1_pwm_value_down = 0;
				_in1_pwm_clock_prescaler = 0;
				_debounce1 = 0;
			}

			// Each pair of input 1 function values keeps one group, the same pairs that
			// MFRData.SyncAnalog1 flags. With 0/1 only debounce1 survives; 2/3 keep the
			// thresholds; 4/5 keep the counters and prescaler; 6/7 keep the PWM values and
			// prescaler. debounce1 is never cleared here.
			if (_in1_funktion == 0 || _in1_funktion == 1) {
				_in1_threshold_value_on_range1 = 0;
				_in1_threshold_value_on_range2 = 0;
				_in1_threshold_value_off_range1 = 0;
				_in1_threshold_value_off_range2 = 0;
				_in1_counter_value_up = 0;
				_in1_counter_value_down = 0;
				_in1_pwm_value_up = 0;
				_in1_pwm_value_down = 0;
				_in1_pwm_clock_prescaler = 0;
			} else if (_in1_funktion == 2 || _in1_funktion == 3) {
				// measure_range 0 keeps both threshold ranges, 1 keeps only range 1 and 2 keeps
				// only range 2. The if clears range 1 when the value is 2, and the switch clears
				// range 2 when it is 1, which matches MeasureRange1 and MeasureRange2 in MFRData.
				if (_measure_range != 0 && _measure_range != 1) {
					_in1_threshold_value_on_range1 = 0;
					_in1_threshold_value_off_range1 = 0;
				}
				switch (_measure_range) {
					case 0:
						break;
					case 2:
						break;
					default:
						_in1_threshold_value_on_range2 = 0;
						_in1_threshold_value_off_range2 = 0;
						break;
				}
				_in1_counter_value_up = 0;
				_in1_counter_value_down = 0;
				_in1_pwm_value_up = 0;
				_in1_pwm_value_down = 0;
				_in1_pwm_clock_prescaler = 0;
			} else if (_in1_funktion == 4 || _in1_funktion == 5) {
				_in1_threshold_value_on_range1 = 0;
				_in1_threshold_value_on_range2 = 0;
				_in1_threshold_value_off_range1 = 0;
				_in1_threshold_value_off_range2 = 0;
				_in1_pwm_value_up = 0;
				_in1_pwm_value_down = 0;
			} else if (_in1_funktion == 6 || _in1_funktion == 7) {
				_in1_threshold_value_on_range1 = 0;
				_in1_threshold_value_on_range2 = 0;
				_in1_threshold_value_off_range1 = 0;
				_in1_threshold_value_off_range2 = 0;
				_in1_counter_value_up = 0;
				_in1_counter_value_down = 0;
			}

			// Input 2 has only digital (0/1) and analog (2/3) functions and follows the same range
			// rule as input 1. It has no counter or PWM fields.
			if (_in2_funktion == 0 || _in2_funktion == 1) {
				_in2_threshold_value_on_range1 = 0;
				_in2_threshold_value_on_range2 = 0;
				_in2_threshold_value_off_range1 = 0;
				_in2_threshold_value_off_range2 = 0;
			} else if (_in2_funktion == 2 || _in2_funktion == 3) {
				if (_measure_range != 0 && _measure_range != 1) {
					_in2_threshold_value_on_range1 = 0;
					_in2_threshold_value_off_range1 = 0;
				}
				switch (_measure_range) {
					case 0:
						break;
					case 2:
						break;
					default:
						_in2_threshold_value_on_range2 = 0;
						_in2_threshold_value_off_range2 = 0;
						break;
				}
			}

			// Output mode 0 clears the impulse condition, counts and times, matching HasImpulse
			// being false. The on and off delays and the retrigger flag are kept.
			if (_out1_output_funktion == 0) {
				_out1_impuls_condition = 0;
				_out1_impulses_on = 0;
				_out1_impulses_off = 0;
				_out1_impulse_time_on_high = 0;
				_out1_impulse_time_on_low = 0;
				_out1_impulse_time_off_high = 0;
				_out1_impulse_time_off_low = 0;
			}

			// The check runs after zeroing, so an oversized count in a cleared field does not
			// reject the record. With r_type 1, the 4092-count limit is about 29.4 on range 2 by
			// calcV's formula.
			check_adc(_in1_threshold_value_on_range1);
			check_adc(_in2_threshold_value_on_range1);
			check_adc(_in1_threshold_value_on_range2);
			check_adc(_in2_threshold_value_on_range2);
			check_adc(_in1_threshold_value_off_range1);
			check_adc(_in2_threshold_value_off_range1);
			check_adc(_in1_threshold_value_off_range2);
			check_adc(_in2_threshold_value_off_range2);

			// Fields are written back in exactly the order they were read, so the output layout
			// equals the input layout, with cleared fields set to 0.
			MemoryStream buf_writer_s = new MemoryStream();
			BinaryWriter buf_writer = new BinaryWriter(buf_writer_s);
			buf_writer.Write(_device_id);
			buf_writer.Write(_connector);
			buf_writer.Write(_r_type);
			buf_writer.Write(_z_type);
			buf_writer.Write(_i_type);
			buf_writer.Write(_in1_funktion);
			buf_writer.Write(_in2_funktion);
			buf_writer.Write(_measure_range);
			buf_writer.Write(_in1_threshold_value_on_range1);
			buf_writer.Write(_in2_threshold_value_on_range1);
			buf_writer.Write(_in1_threshold_value_on_range2);
			buf_writer.Write(_in2_threshold_value_on_range2);
			buf_writer.Write(_in1_threshold_value_off_range1);
			buf_writer.Write(_in2_threshold_value_off_range1);
			buf_writer.Write(_in1_threshold_value_off_range2);
			buf_writer.Write(_in2_threshold_value_off_range2);
			buf_writer.Write(_in1_counter_value_up);
			buf_writer.Write(_in1_counter_value_down);
			buf_writer.Write(_in1_pwm_value_up);
			buf_writer.Write(_in1_pwm_value_down);
			buf_writer.Write(_in1_pwm_clock_prescaler);
			buf_writer.Write(_debounce1);
			buf_writer.Write(_debounce2);
			buf_writer.Write(_out1_funktion);
			buf_writer.Write(_out1_output_funktion);
			buf_writer.Write(_out1_delay);
			buf_writer.Write(_out1_falling_delay);
			buf_writer.Write(_out1_impulse_time_on_high);
			buf_writer.Write(_out1_impulse_time_on_low);
			buf_writer.Write(_out1_impulses_on);
			buf_writer.Write(_out1_impulse_time_off_high);
			buf_writer.Write(_out1_impulse_time_off_low);
			buf_writer.Write(_out1_impulses_off);
			buf_writer.Write(_out1_impuls_condition);
			buf_writer.Write(_out1_retriggerable);
			buf_writer.Write(_rw_protection);

			return buf_writer_s.ToArray();
		}

		/// <summary>
		/// The limit applies to raw counts and is inclusive: 4092 passes and 4093 throws.
		/// </summary>
		private static void check_adc(ushort value) { if (value > 4092) throw new Exception("adc value too large"); }
	}
	/// <summary>
	/// Casting functionality for class MFR
	/// </summary>
	public class MFRData : INotifyPropertyChanged, INotifyPropertyChanging {
		/// <summary>
		/// Raised by Changing and Changed inside Change, once for each assignment that alters a
		/// value, including assignments to the derived flags.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Of the identity codes, only z_type has a follow-up action: a change to it recomputes
		/// Input2Possible.
		/// </summary>
		private ushort device_id;
		private byte connector;
		private byte r_type;
		private byte z_type;
		private byte i_type;
		/// <summary>
		/// Constants shared by calcV and rev_calcV. Rh enters the ratio Rt/(Rh+Rt), bit gives the
		/// divisor 2^10 = 1024, and samples multiplies each count by 4.
		/// </summary>
		private static double Rh = 30.0;
		private static double bit = 10.0;
		private static double samples = 4;

		/// <summary>
		/// String for 14-Segment-Display
		/// Format: MFR{ID}-{connector}{r_type}{z_type}{i_type}
		/// </summary>
		public string Name {
			// The getter throws from MFR_common.GetID whenever Device_id is not 47; with the
			// constructor defaults it reads MFR1-1128. No code raises a change notification for
			// Name itself.
			get { return String.Format("MFR{0}-{1}{2}{3}{4}", MFR_common.GetID(device_id), connector, r_type, z_type, i_type);  }
		}
		/// <summary>
		/// Device ID
		/// Hardcoding to 0x002F
		/// </summary>
		public ushort Device_id {
			get { return device_id; }
			// Device_id is not validated here; an unknown id surfaces only when Name is read or
			// when normalize runs on the encoded record.
			set { Change(ref device_id, value); }
		}
		/// <summary>
		/// Connector type
		/// Binary coded: 1 or 2 or 3
		/// </summary>
		public byte Connector {
			get { return connector; }
			set { Change(ref connector, value); }
		}
		/// <summary>
		/// Impedance type
		/// Binary coded: 1 or 2 or 3 or 4
		/// </summary>
		public byte R_type {
			get { return r_type; }
			set { Change(ref r_type, value); }
		}
		/// <summary>
		/// Potential type
		/// Binary coded: PNP or NPN or Push-Pull
		/// </summary>
		public byte Z_type {
			get { return z_type; }
			// Changing Z_type reruns SyncInput2Possible, which can also reset Out1_funktion to 0.
			set { Change(ref z_type, value, null, SyncInput2Possible); }
		}
		/// <summary>
		/// Current type
		/// Binary coded: 300mA or 600mA or 800mA
		/// </summary>
		public byte I_type {
			get { return i_type; }
			set { Change(ref i_type, value); }
		}

		/// <summary>
		/// Starts at 0xFF so that the constructor's assignment of 0 counts as a change. Otherwise
		/// Change would return early and SyncAnalog1 would never set Digital1 for the default.
		/// in2_funktion starts at 0xFF for the same reason with SyncAnalog2.
		/// </summary>
		byte in1_funktion = 0xFF;
		/// <summary>
		/// Set function of input 1
		/// </summary>
		public byte In1_funktion {
			get { return in1_funktion; }
			set { Change(ref in1_funktion, value, null, SyncAnalog1); }
		}
		byte in2_funktion = 0xFF;
		/// <summary>
		/// Set function of input 2
		/// </summary>
		public byte In2_funktion {
			get { return in2_funktion; }
			set { Change(ref in2_funktion, value, null, SyncAnalog2); }
		}
		byte measure_range;
		/// <summary>
		/// Set the measure range
		/// </summary>
		public byte Measure_range {
			get { return measure_range; }
			set { Change(ref measure_range, value, null, SyncMeasureRange); }
		}
		/// <summary>
		/// Threshold properties hold decoded decimal values, not counts. ToBlob turns each one into
		/// a count with calcV, using fac 15 for range-1 fields and fac 30 for range-2 fields.
		/// </summary>
		private double in1_threshold_value_on_range1;
		/// <summary>
		/// Threshold Value 1 in range 1
		/// </summary>
		public double In1_threshold_value_on_range1 {
			get { return in1_threshold_value_on_range1; }
			set { Change(ref in1_threshold_value_on_range1, value); }
		}
		private double in2_threshold_value_on_range1;
		/// <summary>
		/// Threshold Value 2 in range 1
		/// </summary>
		public double In2_threshold_value_on_range1 {
			get { return in2_threshold_value_on_range1; }
			set { Change(ref in2_threshold_value_on_range1, value); }
		}
		private double in1_threshold_value_on_range2;
		/// <summary>
		/// Threshold Value 1 in range 2
		/// </summary>
		public double In1_threshold_value_on_range2 {
			get { return in1_threshold_value_on_range2; }
			set { Change(ref in1_threshold_value_on_range2, value); }
		}
		private double in2_threshold_value_on_range2;
		/// <summary>
		/// Threshold Value 2 in range 2
		/// </summary>
		public double In2_threshold_value_on_range2 {
			get { return in2_threshold_value_on_range2; }
			set { Change(ref in2_threshold_value_on_range2, value); }
		}
		private double in1_threshold_value_off_range1;
		/// <summary>
		/// Threshold Value 1 in range 1
		/// </summary>
		public double In1_threshold_value_off_range1 {
			get { return in1_threshold_value_off_range1; }
			set { Change(ref in1_threshold_value_off_range1, value); }
		}
		private double in2_threshold_value_off_range1;
		/// <summary>
		/// Threshold Value 2 in range 1
		/// </summary>
		public double In2_threshold_value_off_range1 {
			get { return in2_threshold_value_off_range1; }
			set { Change(ref in2_threshold_value_off_range1, value); }
		}
		private double in1_threshold_value_off_range2;
		/// <summary>
		/// Threshold Value 1 in range 2
		/// </summary>
		public double In1_threshold_value_off_range2 {
			get { return in1_threshold_value_off_range2; }
			set { Change(ref in1_threshold_value_off_range2, value); }
		}
		private double in2_threshold_value_off_range2;
		/// <summary>
		/// Threshold Value 2 in range 2
		/// </summary>
		public double In2_threshold_value_off_range2 {
			get { return in2_threshold_value_off_range2; }
			set { Change(ref in2_threshold_value_off_range2, value); }
		}
		/// <summary>
		/// Counter properties hold the shown value 20000000 / (prescaler factor × stored count),
		/// not the stored count. Changing the prescaler does not rescale them, so ToBlob encodes
		/// them with whatever prescaler is set at that moment.
		/// </summary>
		private uint in1_counter_value_up;
		/// <summary>
		/// Trigger value for counter to increase counter
		/// </summary>
		public uint In1_counter_value_up {
			get { return in1_counter_value_up; }
			set { Change(ref in1_counter_value_up, value); }
		}
		private uint in1_counter_value_down;
		/// <summary>
		/// Trigger value for counter to decrease counter
		/// </summary>
		public uint In1_counter_value_down {
			get { return in1_counter_value_down; }
			set { Change(ref in1_counter_value_down, value); }
		}
		private byte in1_pwm_value_up;
		/// <summary>
		/// Tolerance value for frequency
		/// </summary>
		public byte In1_pwm_value_up {
			get { return in1_pwm_value_up; }
			set { Change(ref in1_pwm_value_up, value); }
		}
		private byte in1_pwm_value_down;
		/// <summary>
		/// Tolerance value for frequency
		/// </summary>
		public byte In1_pwm_value_down {
			get { return in1_pwm_value_down; }
			set { Change(ref in1_pwm_value_down, value); }
		}
		private byte in1_pwm_clock_prescaler;
		/// <summary>
		/// Prescaler for frequency measurement
		/// </summary>
		public byte In1_pwm_clock_prescaler {
			get { return in1_pwm_clock_prescaler; }
			set { Change(ref in1_pwm_clock_prescaler, value); }
		}
		private byte debounce1;
		/// <summary>
		/// Debounce time of khz-frequency inputs
		/// </summary>
		public byte Debounce1 {
			get { return debounce1; }
			set { Change(ref debounce1, value); }
		}
		private byte debounce2;
		/// <summary>
		/// Debounce time of hz-frequency inputs
		/// </summary>
		public byte Debounce2 {
			get { return debounce2; }
			set { Change(ref debounce2, value); }
		}
		private byte out1_funktion;
		/// <summary>
		/// Logic Function of output
		/// </summary>
		public byte Out1_funktion {
			get { return out1_funktion; }
			set {
				// A change to the output function recomputes both input flags; SyncHasInput2 also
				// depends on Input2Possible.
				Change(ref out1_funktion, value, null, () => {
					SyncHasInput2();
					SyncHasInput1();
				});
			}
		}
		private byte out1_output_funktion;
		/// <summary>
		/// activates and deactivates the impuls mode
		/// </summary>
		public byte Out1_output_funktion {
			get { return out1_output_funktion; }
			set { Change(ref out1_output_funktion, value, null, SyncHasImpulse); }
		}
		/// <summary>
		/// Delays and impulse times are stored as tenths: FromBlob multiplies the stored value by
		/// 0.1, and ToBlob multiplies by 10 and truncates.
		/// </summary>
		private double out1_delay;
		/// <summary>
		/// On-delay time
		/// </summary>
		public double Out1_delay {
			get { return out1_delay; }
			set { Change(ref out1_delay, value); }
		}
		private double out1_falling_delay;
		/// <summary>
		/// Off-delay time
		/// </summary>
		public double Out1_falling_delay {
			get { return out1_falling_delay; }
			set { Change(ref out1_falling_delay, value); }
		}
		private double out1_impulse_time_on_high;
		/// <summary>
		/// Duration of high impulses after "on" signal
		/// </summary>
		public double Out1_impulse_time_on_high {
			get { return out1_impulse_time_on_high; }
			set { Change(ref out1_impulse_time_on_high, value); }
		}
		private double out1_impulse_time_on_low;
		/// <summary>
		/// Duration of low impulses after "on" signal
		/// </summary>
		public double Out1_impulse_time_on_low {
			get { return out1_impulse_time_on_low; }
			set { Change(ref out1_impulse_time_on_low, value); }
		}
		private ushort out1_impulses_on;
		/// <summary>
		/// Amount of impulses after "on" signal
		/// </summary>
		public ushort Out1_impulses_on {
			get { return out1_impulses_on; }
			set { Change(ref out1_impulses_on, value); }
		}
		private double out1_impulse_time_off_high;
		/// <summary>
		/// Duration of high impulses after "off" signal
		/// </summary>
		public double Out1_impulse_time_off_high {
			get { return out1_impulse_time_off_high; }
			set { Change(ref out1_impulse_time_off_high, value); }
		}
		private double out1_impulse_time_off_low;
		/// <summary>
		/// Duration of low impulses after "off" signal
		/// </summary>
		public double Out1_impulse_time_off_low {
			get { return out1_impulse_time_off_low; }
			set { Change(ref out1_impulse_time_off_low, value); }
		}
		private ushort out1_impulses_off;
		/// <summary>
		/// Amount of impulses after "off" signal
		/// </summary>
		public ushort Out1_impulses_off {
			get { return out1_impulses_off; }
			set { Change(ref out1_impulses_off, value); }
		}
		private byte out1_impuls_condition;
		/// <summary>
		/// high | low | both impulse duration
		/// </summary>
		public byte Out1_impuls_condition {
			get { return out1_impuls_condition; }
			set { Change(ref out1_impuls_condition, value); }
		}
		private byte out1_retriggerable;
		/// <summary>
		/// first | second
		/// </summary>
		public byte Out1_retriggerable {
			get { return out1_retriggerable; }
			set { Change(ref out1_retriggerable, value); }
		}
		private byte rw_protection;
		/// <summary>
		/// Lock of device by user
		/// </summary>
		public byte Rw_protection {
			get { return rw_protection; }
			set { Change(ref rw_protection, value); }
		}
		
		/// <summary>
		/// Sets every property through its setter so that the Sync methods run. Z_type 2 makes
		/// Input2Possible true before Out1_funktion 2 sets HasInput2 and HasInput1 true.
		/// Out1_output_funktion 0 equals the field default, so Change skips SyncHasImpulse, and
		/// HasImpulse stays at its initial false.
		/// </summary>
		public MFRData() {
			this.Device_id = 0x2F;
			this.Connector = 0x1;
			this.R_type = 0x1;
			this.Z_type = 0x2;
			this.I_type = 0x8;

			this.In1_funktion = 0x0;
			this.In2_funktion = 0x0;
			this.Measure_range = 0x1;
			this.In1_threshold_value_on_range1 = 12;
			this.In2_threshold_value_on_range1 = 12;
			this.In1_threshold_value_on_range2 = 24;
			this.In2_threshold_value_on_range2 = 24;
			this.In1_threshold_value_off_range1 = 9;
			this.In2_threshold_value_off_range1 = 9;
			this.In1_threshold_value_off_range2 = 18;
			this.In2_threshold_value_off_range2 = 18;
			this.In1_counter_value_up = 500;
			this.In1_counter_value_down = 400;
			this.In1_pwm_value_up = 15;
			this.In1_pwm_value_down = 10;
			this.In1_pwm_clock_prescaler = 0;
			this.Debounce1 = 10;
			this.Debounce2 = 10;
			this.Out1_funktion = 0x2;
			this.Out1_output_funktion = 0x0;
			this.Out1_delay = 0;
			this.Out1_falling_delay = 0;
			this.Out1_impulse_time_on_high = 0;
			this.Out1_impulse_time_on_low = 0;
			this.Out1_impulses_on = 0;
			this.Out1_impulse_time_off_high = 0;
			this.Out1_impulse_time_off_low = 0;
			this.Out1_impulses_off = 0;
			this.Out1_impuls_condition = 0x0;
			this.Out1_retriggerable = 0x0;
			this.Rw_protection = 0x0;
		}
		/// <summary>
		/// Maps the prescaler index to its divisor: 0→1, 1→2, 2→4, 3→8, 4→16, 5→64, 6→256, 7→1024.
		/// Any other index gives 1, the same as 0.
		/// </summary>
		private static ushort prescaler_lu(ushort val) {
			switch (val) {
				case 0: return 1;
				case 1: return 2;
				case 2: return 4;
				case 3: return 8;
				case 4: return 16;
				case 5: return 64;
				case 6: return 256;
				case 7: return 1024;
				default: return 1;
			}
		}
		
		/// <summary>
		/// count = round(4 × vin / (vccC / 1024 / (Rt/(Rh+Rt)))). fac 30 selects Rt 6 (ratio 1/6)
		/// and any other fac selects Rt 15 (ratio 1/3); r_type 1 selects vccC 4.9 and any other
		/// r_type 5.2. Example with fac 15 and r_type 1: one count is 4.9/1024×3/4 ≈ 0.00359, so 12
		/// gives 3344. With fac 30, 24 also gives 3344.
		/// </summary>
		private static ushort calcV(double vin, ushort fac, ushort r_type) {
			double Rt = (fac == 30) ? 6 : 15;
			double vccC = (r_type == 1) ? 4.9 : 5.2;
			// A count above 65535 is held at 65535 rather than wrapped. normalize rejects counts
			// above 4092, which with fac 15 and r_type 1 is about 14.7.
			return (ushort)Math.Min(ushort.MaxValue, Math.Round(samples * (vin / (vccC / Math.Pow(2, bit) / (Rt / (Rh + Rt))))));
		}
		/// <summary>
		/// Inverse of calcV, rounded to one decimal. For example, 3344 with fac 15 and r_type 1
		/// gives 836 × 0.014355 ≈ 12.0012, shown as 12. A value between steps does not come back
		/// exactly: 12.34 encodes to 3438 and decodes to 12.3.
		/// </summary>
		private static double rev_calcV(ushort adc, ushort fac, ushort r_type) {
			double Rt = (fac == 30) ? 6 : 15;
			double vccC = (r_type == 1) ? 4.9 : 5.2;
			return Math.Round(adc / samples * (vccC / Math.Pow(2, bit) / (Rt / (Rh + Rt))), 1);
		}

		/// <summary>
		/// Decoding the casting from file to class
		/// </summary>
		/// <param name="data">Filedata</param>
		public void FromBlob(byte[] data) {
			// Assigns each field through its property setter in record order, so change events and
			// Sync methods fire as the fields arrive. R_type is read before the thresholds that
			// rev_calcV decodes with it. On any failure, such as a blob shorter than 55 bytes, the
			// exception is logged and rethrown, and properties already assigned keep their new
			// values.
			try {
				BinaryReader reader = new BinaryReader(new MemoryStream(data));
				Device_id = reader.ReadUInt16();
				Connector = reader.ReadByte();
				R_type = reader.ReadByte();
				Z_type = reader.ReadByte();
				I_type = reader.ReadByte();
				In1_funktion = reader.ReadByte();
				In2_funktion = reader.ReadByte();
				Measure_range = reader.ReadByte();

				In1_threshold_value_on_range1 = rev_calcV(reader.ReadUInt16(), 15, R_type);
				In2_threshold_value_on_range1 = rev_calcV(reader.ReadUInt16(), 15, R_type);
				In1_threshold_value_on_range2 = rev_calcV(reader.ReadUInt16(), 30, R_type);
				In2_threshold_value_on_range2 = rev_calcV(reader.ReadUInt16(), 30, R_type);
				In1_threshold_value_off_range1 = rev_calcV(reader.ReadUInt16(), 15, R_type);
				In2_threshold_value_off_range1 = rev_calcV(reader.ReadUInt16(), 15, R_type);
				In1_threshold_value_off_range2 = rev_calcV(reader.ReadUInt16(), 30, R_type);
				In2_threshold_value_off_range2 = rev_calcV(reader.ReadUInt16(), 30, R_type);

				In1_counter_value_up = reader.ReadUInt16();
				In1_counter_value_down = reader.ReadUInt16();
				In1_pwm_value_up = reader.ReadByte();
				In1_pwm_value_down = reader.ReadByte();
				In1_pwm_clock_prescaler = reader.ReadByte();
				Debounce1 = reader.ReadByte();
				Debounce2 = reader.ReadByte();
				// Out1_funktion is assigned after Z_type, so this value replaces any reset that
				// SyncInput2Possible made when Z_type changed.
				Out1_funktion = reader.ReadByte();
				Out1_output_funktion = reader.ReadByte();
				Out1_delay = (reader.ReadUInt16() * 0.1);
				Out1_falling_delay = (reader.ReadUInt16() * 0.1);
				Out1_impulse_time_on_high = (reader.ReadUInt16() * 0.1);
				Out1_impulse_time_on_low = (reader.ReadUInt16() * 0.1);
				Out1_impulses_on = reader.ReadUInt16();
				Out1_impulse_time_off_high = (reader.ReadUInt16() * 0.1);
				Out1_impulse_time_off_low = (reader.ReadUInt16() * 0.1);
				Out1_impulses_off = reader.ReadUInt16();
				Out1_impuls_condition = reader.ReadByte();
				Out1_retriggerable = reader.ReadByte();
				Rw_protection = reader.ReadByte();

				// CALC: prescaler as time
				In1_counter_value_up = 20000000 / Math.Max(1, (prescaler_lu(In1_pwm_clock_prescaler) * In1_counter_value_up));
				// The conversion runs after every read because the prescaler byte follows the
				// counters in the record. Example with prescaler index 0 (factor 1): a stored
				// 40000 becomes 20000000/40000 = 500. Math.Max prevents division by zero, so a
				// stored 0 becomes 20000000.
				In1_counter_value_down = 20000000 / Math.Max(1, (prescaler_lu(In1_pwm_clock_prescaler) * In1_counter_value_down));
			} catch (Exception ex) {
				Debug.WriteLine($"could not decode blob. Error: {ex.Message}");
				throw;
			}
		}
		/// <summary>
		/// Encodes the object to a byte array
		/// </summary>
		/// <returns></returns>
		public byte[] ToBlob() {
			// Writes the same 55-byte order that FromBlob reads and converts each value back:
			// thresholds with calcV, counters with the same 20000000 formula and times multiplied
			// by 10. Any exception is caught, logged and replaced by a zero-filled array, not
			// rethrown.
			try {
				using (MemoryStream ms = new MemoryStream()) {
					using (BinaryWriter writer = new BinaryWriter(ms)) {
						writer.Write(Device_id);
						writer.Write(Connector);
						writer.Write(R_type);
						writer.Write(Z_type);
						writer.Write(I_type);
						writer.Write(In1_funktion);
						writer.Write(In2_funktion);
						writer.Write(Measure_range);

						writer.Write(calcV(In1_threshold_value_on_range1, 15, R_type));
						writer.Write(calcV(In2_threshold_value_on_range1, 15, R_type));
						writer.Write(calcV(In1_threshold_value_on_range2, 30, R_type));
						writer.Write(calcV(In2_threshold_value_on_range2, 30, R_type));
						writer.Write(calcV(In1_threshold_value_off_range1, 15, R_type));
						writer.Write(calcV(In2_threshold_value_off_range1, 15, R_type));
						writer.Write(calcV(In1_threshold_value_off_range2, 30, R_type));
						writer.Write(calcV(In2_threshold_value_off_range2, 30, R_type));

						// CALC: prescaler as count
						writer.Write(Convert.ToUInt16(20000000 / Math.Max(1, (prescaler_lu(In1_pwm_clock_prescaler) * In1_counter_value_up))));
						// Convert.ToUInt16 throws when the quotient exceeds 65535, which sends
						// ToBlob to its catch. With factor 1, a shown value of 300 gives 66666 and
						// 0 gives 20000000, and both throw. The defaults 500 and 400 encode to
						// 40000 and 50000.
						writer.Write(Convert.ToUInt16(20000000 / Math.Max(1, (prescaler_lu(In1_pwm_clock_prescaler) * In1_counter_value_down))));

						writer.Write(In1_pwm_value_up);
						writer.Write(In1_pwm_value_down);
						writer.Write(In1_pwm_clock_prescaler);
						writer.Write(Debounce1);
						writer.Write(Debounce2);
						writer.Write(Out1_funktion);
						writer.Write(Out1_output_funktion);
						// The cast drops any fraction after scaling, so 1.25 is written as 12 and
						// reads back as about 1.2.
						writer.Write((ushort)(Out1_delay * 10));
						writer.Write((ushort)(Out1_falling_delay * 10));
						writer.Write((ushort)(Out1_impulse_time_on_high * 10));
						writer.Write((ushort)(Out1_impulse_time_on_low * 10));
						writer.Write(Out1_impulses_on);
						writer.Write((ushort)(Out1_impulse_time_off_high * 10));
						writer.Write((ushort)(Out1_impulse_time_off_low * 10));
						writer.Write(Out1_impulses_off);
						writer.Write(Out1_impuls_condition);
						writer.Write(Out1_retriggerable);
						writer.Write(Rw_protection);
						return ms.ToArray();
					}
				}
			} catch (Exception ex) {
				Debug.WriteLine($"could not encode blob. Error: {ex.Message}");
				// The zero-filled array has the normal record length, so its size alone does not
				// show that encoding failed.
				return new byte[55];
			}
		}

		#region conditions

		/// <summary>
		/// Derived flags for a view. Each one is set only by a Sync method through a private
		/// setter, starts false and is recomputed whenever the property it depends on changes.
		/// </summary>
		private bool _hasInput1 = false;
		private bool _hasInput2 = false;
		private bool _measureRange1 = false;
		private bool _measureRange2 = false;
		private bool _input2Possible;
		private bool _analog1 = false;
		private bool _analog2 = false;
		private bool _freq1 = false;
		private bool _pwm1 = false;
		private bool _pwmorfreq1 = false;
		private bool _hasImpulse = false;
		private bool _digital1 = false;
		private bool _digital2 = false;

		/// <summary>
		/// Is input 1 needed
		/// </summary>
		public bool HasInput1 {
			get { return _hasInput1; }
			private set { Change(ref _hasInput1, value); }
		}
		/// <summary>
		/// Is input 2 needed
		/// </summary>
		public bool HasInput2 {
			get { return _hasInput2; }
			private set { Change(ref _hasInput2, value); }
		}
		/// <summary>
		/// Is input 2 possible
		/// </summary>
		public bool Input2Possible { 
			get { return _input2Possible; } 
			// Changing Input2Possible recomputes HasInput2, so SyncInput2Possible has updated
			// HasInput2 before it decides whether to reset Out1_funktion.
			private set { Change(ref _input2Possible, value, null, SyncHasInput2); } 
		}
		/// <summary>
		/// Range measure 1 possible
		/// </summary>
		public bool MeasureRange1 {
			get { return _measureRange1; }
			private set { Change(ref _measureRange1, value); }
		}
		/// <summary>
		/// Range measure 2 possible
		/// </summary>
		public bool MeasureRange2 {
			get { return _measureRange2; }
			private set { Change(ref _measureRange2, value); }
		}
		/// <summary>
		/// Digital 1 effected by function
		/// </summary>
		public bool Digital1 {
			get { return _digital1; }
			private set { Change(ref _digital1, value); }
		}
		/// <summary>
		/// Digital 2 effected by function
		/// </summary>
		public bool Digital2 {
			get { return _digital2; }
			private set { Change(ref _digital2, value); }
		}
		/// <summary>
		/// Analog 1 effected by function
		/// </summary>
		public bool Analog1 {
			get { return _analog1; }
			private set { Change(ref _analog1, value); }
		}
		/// <summary>
		/// Analog 2 effected by function
		/// </summary>
		public bool Analog2 {
			get { return _analog2; }
			private set { Change(ref _analog2, value); }
		}
		/// <summary>
		/// Freq effected by function
		/// </summary>
		public bool Freq1 {
			get { return _freq1; }
			// Freq1 and PWM1 each recompute PWMorFreq1 after their own change. Because SyncAnalog1
			// sets Freq1 first, moving In1_funktion from 4 to 6 makes PWMorFreq1 go false and then
			// true, raising two events.
			private set { Change(ref _freq1, value, null, SyncPWMorFreq1); }
		}
		/// <summary>
		/// PWM effected by function
		/// </summary>
		public bool PWM1 {
			get { return _pwm1; }
			private set { Change(ref _pwm1, value, null, SyncPWMorFreq1); }
		}
		/// <summary>
		/// Freq OR PWM effected by function
		/// </summary>
		public bool PWMorFreq1 {
			get { return _pwmorfreq1; }
			private set { Change(ref _pwmorfreq1, value); }
		}
		/// <summary>
		/// Has impulse gernerator as output
		/// </summary>
		public bool HasImpulse {
			get { return _hasImpulse; }
			private set { Change(ref _hasImpulse, value); }
		}
		#endregion

		/// <summary>
		/// HasImpulse is true for any nonzero output mode; normalize keeps the impulse fields only
		/// for mode 1, the single nonzero mode it accepts.
		/// </summary>
		private void SyncHasImpulse() { HasImpulse = (out1_output_funktion != 0); }
		private void SyncPWMorFreq1() { PWMorFreq1 = (Freq1 || PWM1); }
		/// <summary>
		/// The flags follow the same pairs that normalize uses for input 1. An In1_funktion outside
		/// 0 to 7, such as the 0xFF start value, leaves all four flags false.
		/// </summary>
		private void SyncAnalog1() {
			Digital1 = (In1_funktion == 0 || In1_funktion == 1);
			Analog1 = (In1_funktion == 2 || In1_funktion == 3);
			Freq1 = (In1_funktion == 4 || In1_funktion == 5);
			PWM1 = (In1_funktion == 6 || In1_funktion == 7);
		}
		/// <summary>
		/// Input 2 has only the digital and analog pairs; 0xFF or any value above 3 leaves both
		/// flags false.
		/// </summary>
		private void SyncAnalog2() {
			Digital2 = (In2_funktion == 0 || In2_funktion == 1);
			Analog2 = (In2_funktion == 2 || In2_funktion == 3);
		}
		/// <summary>
		/// Input 1 is needed except under output function 1, the case in which normalize clears
		/// input 1.
		/// </summary>
		private void SyncHasInput1() { HasInput1 = !(Out1_funktion == 1); }
		/// <summary>
		/// Input 2 is possible unless Z_type is 1. In that case, an output function other than 0 or
		/// 9 is set back to 0 through the property, so its own events and SyncHasInput2 and
		/// SyncHasInput1 run. This happens only when Z_type changes; a later assignment to
		/// Out1_funktion is not checked against Z_type.
		/// </summary>
		private void SyncInput2Possible() {
			Input2Possible = !(Z_type == 1);
			if (!Input2Possible && Out1_funktion != 0 && Out1_funktion != 9) {
				Out1_funktion = 0;
			}
		}
		/// <summary>
		/// Called after changes to both Out1_funktion and Input2Possible, so HasInput2 stays
		/// consistent whichever of the two changes last.
		/// </summary>
		private void SyncHasInput2() { HasInput2 = (Out1_funktion != 0 && Out1_funktion != 9 && Input2Possible); }
		/// <summary>
		/// Range 0 enables both ranges, 1 only range 1 and 2 only range 2; a value above 2 enables
		/// neither.
		/// </summary>
		private void SyncMeasureRange() {
			MeasureRange1 = (Measure_range == 0 || Measure_range == 1);
			MeasureRange2 = (Measure_range == 0 || Measure_range == 2);
		}

		#region MVVM
		/// <summary>
		/// Notifying changing
		/// </summary>
		/// <param name="Property">name of property</param>
		protected virtual void Changing([CallerMemberName]string Property = "") => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(Property));
		/// <summary>
		/// Notifying changed
		/// </summary>
		/// <param name="Property">name of property</param>
		protected virtual void Changed([CallerMemberName]string Property = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Property));
		/// <summary>
		/// Update property with optional pre- and postcondition and correct pattern
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj">Object, property to change</param>
		/// <param name="value">Value of property to be changed</param>
		/// <param name="pre">Fucntion that returns value to be changed</param>
		/// <param name="post">Action after change</param>
		/// <param name="Property">Name of property</param>
		/// <returns>flag if anything changed</returns>
		protected bool Change<T>(ref T obj, T value, Func<T, T, T> pre = null, Action post = null, [CallerMemberName] string Property = "") {
			// For value types obj is never null, so this test reduces to Equals. An equal value
			// returns false with no events and no post action, which is why in1_funktion and
			// in2_funktion start at 0xFF. No call in this class passes a pre function.
			if (obj != null && obj.Equals(value)) return false;
			Changing(Property);
			if (pre != null) {
				value = pre(obj, value);
			}
			obj = value;
			// post runs before Changed, so flags updated by post raise their events, including
			// those from nested Change calls, before this property's PropertyChanged.
			post?.Invoke();
			Changed(Property);
			return true;
		}
		#endregion
	}
}
