/*
 * Stores a hardware setting as a two-digit mantissa times a power of ten, and formats it with
 * metric prefixes for display.
 */
namespace DRADEREX.Model3500 {
	using System;

	public struct HardwareConfigValue {
		public ushort mantissa;
		public short exponent;

		/// <summary>
		/// Multiplies or divides by ten once per exponent step, so (2, 3) gives 2000 and (2, -2)
		/// gives about 0.02.
		/// </summary>
		public static double CalculateValue(double m,short e) {
			if(e == 0) {
				return m;
			}

			double exp;
			if(e > 0) {
				exp = 1.0;
				for(short i=0;i<e;i++) {
					exp *= 10.0;
				}
			}else {
				exp = 1.0;
				for(short i=0;i>e;i--) {
					exp /= 10.0;
				}
			}

			exp *= m;
			return exp;
		}

		public HardwareConfigValue(ushort mantissa,short exponent) {
			if(mantissa > 99) {
				throw new ArgumentOutOfRangeException();
			}

			this.mantissa = mantissa;
			this.exponent = exponent;
		}

		public double ToDouble() {
			return CalculateValue(mantissa,exponent);
		}

		public override string ToString() {
			return ToString(String.Empty,1.0);
		}

		public string ToString(string label) {
			return ToString(label,1.0);
		}

		/// <summary>
		/// Scales the mantissa, then moves digits into the exponent until the mantissa is below
		/// ten. An exponent of 3 or more takes k, and 6 or more takes M. Example: mantissa 15,
		/// exponent 3 and label Hz become 1.5 and 4, then k and 1, giving 15 kHz.
		/// </summary>
		public string ToString(string label,double multiplier) {
			double m = (double)this.mantissa;
			short e = this.exponent;
			if(label == null) {
				label = String.Empty;
			}

			m *= multiplier;
			while(m >= 10.0) {
				m /= 10.0;
				e++;
			}

			string str;
			if(e == 0) {
				str = m.ToString() + (label.Length > 0 ? " " + label : String.Empty);
			}else if(e > 0) {
				string pre;
				if(e >= 6) {
					pre = "M";
					e -= 6;
				}else if(e >= 3) {
					pre = "k";
					e -= 3;
				}else {
					pre = String.Empty;
				}
				
				double d = CalculateValue(m,e);
				str = d.ToString() + (label.Length > 0 || pre.Length > 0 ? " " + pre + label : String.Empty);
			}else {
				double d = CalculateValue(m,e);
				str = d.ToString() + (label.Length > 0 ? " " + label : String.Empty);
			}

			return str;
		}
	}
}
