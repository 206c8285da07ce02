/*
 * Result codes stored as short: zero is success, negatives are errors.
 */
using System;

namespace IxdeVik.iXControl
{
	[CLSCompliant(true)]
	public enum Result : short
	{
		Success = 0,
		Error = -1,
		IoError = -2,
		HardwareError = -3,
		InvalidParam = -4,
		SystemNotReady = -5
	}
}
