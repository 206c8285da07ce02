/*
 * Simple elapsed-time counter based on DateTime.UtcNow. It measures from construction or from the
 * last Reset, in milliseconds or seconds.
 */
using System;

namespace iXFlight.Infrastructure;

class TimeMeasure
{
    private DateTime _time = DateTime.UtcNow;

    public double Millis()
    {
        return (DateTime.UtcNow - _time).TotalMilliseconds;
    }

    public double Seconds()
    {
        return (DateTime.UtcNow - _time).TotalSeconds;
    }
    
    public void Reset()
    {
        _time = DateTime.UtcNow;
    }
}
