namespace DRADEREX.Model3500
{
	// Setting indexes as stored in the bit fields of a program's data (see Program).

	public enum Model3500HighPassSetting { OriginalLowPass = 0, LowPass3 = 7 }

	public enum Model3500LowPassSetting { OriginalLowPass = 0, LowPass3 = 7 }

	public enum Model3500GainSetting { X1 = 0 }

	public enum Model3500Mode { Off = 0, ExtStim = 2 }

	public enum Model3500CalibrationGainSetting { OneMillivolt = 0, OneVolt = 3 }

	public enum Model3500MonitorRoutingSetting { Channel1 = 0, Channel16 = 15 }

	public enum Model3500CalibrationState { On = 0x02 }

	public enum Model3500Channel { Channel1 = 0, Channel16 = 15 }
}
