using System.Linq; //from System.Linq
using System; //from System
using VelvaTo.FlightManagement.Helpers; //from VelvaTo
using System.Collections.Generic; //from System.Collections.Generic
using P1WindowsFoundation; //from P1Windowsfoundation
using System.Security.Cryptography; //from System.Security.Cryptography

namespace iXFlight.EventGroups
{
    /// <summary>
    /// Position together with a local timestamp, a GPS timestamp and a count.
    /// </summary>
    public struct PositionWithTimeStamp
    {
        public long TimeStamp { get; set; }
        public long GpsTimeStamp { get; set; }
        public Position Position { get; set; }
        public int Count { get; set; }
    }
}
