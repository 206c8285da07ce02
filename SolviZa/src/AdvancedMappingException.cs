using System;

namespace SolviZa
{
	/// <summary>
	/// This class will be an exception object which can represent advanced map errors like those that occur while inside
	/// the map set operations of the mapping library (such as copy or attach operations).
	/// </summary>
	public class AdvancedMappingException : Exception
	{
		/// <summary>
		/// Sets the error code of the possible error.
		/// </summary>
        public AdvancedMappingReturnCode ErrorValue
		{
			set
			{
				// Set by the thrower from getReturnCode or a fixed code; it defaults to the enum's
				// zero value.
				_errorValue = value;
			}
			get
			{
				return _errorValue;
			}
		}
		
		/// <summary>
		/// Public backing field, so it can be written directly as well as through ErrorValue.
		/// </summary>
		public AdvancedMappingReturnCode _errorValue;

	}
}
