using System.Timers;

namespace Crestron.Logos.SplusObjects
{
	/// <summary>
	/// Fields are laid out in declaration order so the struct can be passed as a block to unmanaged
	/// or host code; reordering the fields changes that layout.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public struct RAMP_INFO
	{
		/// <summary>
		/// PopulateDefaults
		/// </summary>
		public void PopulateDefaults()
		{
			// Defaults give full-scale bounds 0 to 65535 and target 65535 over a transition time
			// of 500, marked runnable and not expired. The base of 100000 lies outside the
			// bounds, so the logic starts the ramp from the value the signal holds.
			rampUpperBound = 65535;
			rampLowerBound = 0;
			rampBaseValue = 100000;
			rampTargetValue = 65535;
			rampBaseTime = 0;
			rampTransitionTime = 500;
			rampIdentifier = 0;
			rampIsSigned = 0;
			rampIsAbsolute = 0;
			rampIsRunnable = 1;
			rampIsExpired = 0;
			status = 0;
			isRampOnOutput = 0;
		}

		/// <summary>
		/// Copies all values from the given ramp into the object
		/// </summary>
		/// <param name="ramp"></param>
		public void CopyFrom(RAMP_INFO ramp)
		{
			// Every field is copied one by one, so a field added to the struct must also be added
			// here or it will keep its old value.
			rampUpperBound = ramp.rampUpperBound;
			rampLowerBound = ramp.rampLowerBound;
			rampBaseValue = ramp.rampBaseValue;
			rampTargetValue = ramp.rampTargetValue;
			rampBaseTime = ramp.rampBaseTime;
			rampTransitionTime = ramp.rampTransitionTime;
			rampIdentifier = ramp.rampIdentifier;
			rampIsSigned = ramp.rampIsSigned;
			rampIsAbsolute = ramp.rampIsAbsolute;
			rampIsRunnable = ramp.rampIsRunnable;
			rampIsExpired = ramp.rampIsExpired;
			status = ramp.status;
			isRampOnOutput = ramp.isRampOnOutput;
		}

		public ushort rampIsSigned;
		public ushort rampIsAbsolute;
		public ushort rampIsRunnable;
		public ushort rampIsExpired;
		public short status;
		public ushort isRampOnOutput;
		public int rampUpperBound;
		public int rampLowerBound;
		public int rampBaseValue;
		public int rampTargetValue;
		public uint rampBaseTime;
		public uint rampTransitionTime;
		public uint rampIdentifier;
	}
}
