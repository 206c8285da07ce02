/*
 * Returns the message of the innermost exception, following InnerException links recursively.
 */
namespace iXFlight.Utils.ExceptionExtensions;

using System;

public static class ExceptionExtensions
{
    public static string UnwindedMessage(this Exception self)
    {
        if (self.InnerException != null)
        {
            return self.InnerException.UnwindedMessage();
        }

        return self.Message;
    }
}
