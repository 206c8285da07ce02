// Replaces the message types of iXCapture.WebProtocol.IxFlightProtocol (the maker's capture-station
// protocol, not here). Only the messages and members that Web/WebProtocolClient and
// HwCameraControl/Commutator use. Each message has a type number on the wire (MessageTypes);
// IoControlStatusRequest is 5, the number Commutator checks in a ProtocolError.
using System;
using System.Collections.Generic;
using System.Linq;

namespace iXCapture.WebProtocol.IxFlightProtocol;

public enum ProtocolErrorCode
{
    UnexpectedMessage = 1
}

/// <summary>Sent back for a message the receiver has no handler for (yet).</summary>
public class ProtocolError
{
    public ProtocolErrorCode Code { get; set; }
    public int MessageType { get; set; }
}

public class GpsDateTimeSetup
{
    public long TodayInSecondsUtc { get; set; }
    public int LeapSeconds { get; set; }
}

public class TakenImageData
{
    public ulong GpsEventId { get; set; }
    public long UtcMicroSeconds { get; set; }
    public uint LineNumber { get; set; }
    public uint NumberInLine { get; set; }
}

public enum IoControlCommand
{
    HasHardware,
    HasPowerControlHardware,
    CheckCameraPower,
    CheckAccessoriesPower,
    EnableCameraPower,
    DisableCameraPower,
    EnableAccessoriesPower,
    DisableAccessoriesPower,
    EnableForcedBlackUpdate,
    DisableForcedBlackUpdate,
    CheckForcedBlackUpdate,
    CheckSystemReady,
    TriggerCapture,
    CheckAndResetMepFlag,
    WakeCamera
}

public class IoControlCommandRequest
{
    public uint Id { get; set; }
    public IoControlCommand Command { get; set; }
}

public class IoControlCommandResponse
{
    public uint Id { get; set; }
    public short Result { get; set; }
    public bool IsOn { get; set; }
}

/// <summary>Where the I/O hardware is, as seen by the side that answers.</summary>
public enum IoControlStatus
{
    PresentLocally,
    PresentRemotely,
    NotPresent
}

public class IoControlStatusRequest
{
    public uint Id { get; set; }
    public bool CloseDevice { get; set; }
}

public class IoControlStatusResponse
{
    public uint Id { get; set; }
    public IoControlStatus Status { get; set; }
}

/// <summary>The type number of each message on the wire.</summary>
internal static class MessageTypes
{
    private static readonly Dictionary<int, Type> ByNumber = new()
    {
        [1] = typeof(ProtocolError),
        [2] = typeof(GpsDateTimeSetup),
        [3] = typeof(TakenImageData),
        [4] = typeof(IoControlCommandRequest),
        [5] = typeof(IoControlStatusRequest),
        [6] = typeof(IoControlCommandResponse),
        [7] = typeof(IoControlStatusResponse),
    };

    private static readonly Dictionary<Type, int> ByType = ByNumber.ToDictionary(p => p.Value, p => p.Key);

    public static int NumberOf(Type type) =>
        ByType.TryGetValue(type, out var number) ? number : throw new ArgumentException($"{type.Name} is not a protocol message");

    public static Type TypeOf(int number) => ByNumber.GetValueOrDefault(number);
}
