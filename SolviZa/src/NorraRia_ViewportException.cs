/*
 * Exception that carries an ErrorType code.
 */
using System;


namespace SolviZa
{
	public class ViewportException : System.Exception
	{
		/// <summary>
		/// A new enum instance has the value 0, so a fresh exception reports NoError.
		/// </summary>
		private ViewportException.ErrorType errorTypeValue = new ViewportException.ErrorType();
		public ViewportException.ErrorType ErrorValue
		{
			get
			{
				return this.errorTypeValue;
			}
			set
			{
				this.errorTypeValue = value;
			}
		}

public enum ErrorType
{
NoError = 0,
CameraNotSet = 1
};
	}
}
