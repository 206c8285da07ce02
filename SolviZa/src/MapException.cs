using System;


namespace SolviZa
{
    /// <summary>
    /// This class will be an exception object which can represent specific map errors.
    /// </summary>
    public class MapException : Exception
    {
		/// <summary>
		/// Sets the error code of the possible error.
		/// </summary>
		public ErrorType ErrorValue
		{
			set
			{
				// Set by the code that throws; the exception's message and other fields are left
				// untouched.
				errorTypeValue = value;
			}
			get
			{
				return errorTypeValue;
			}
		}

		private ErrorType errorTypeValue;
		/// <summary>
		/// The types of errors which can be reported by this map exception.
		/// </summary>
        public enum ErrorType
        {
            /// <summary>
            /// Zero means no error, so an exception whose code was never set reads as NoError.
            /// </summary>
            NoError = 0,
            FileLoadFailed = 1

        }
    }
}
