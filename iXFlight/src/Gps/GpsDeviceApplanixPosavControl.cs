/*
 * Drives a GPS device's control channel over a port. A read thread passes bytes to GetMessage,
 * which parses binary frames made of "$MSG", a group id, a byte count, a payload, a checksum and
 * "$#". Each checksum-valid frame goes to ProcessMessage, which records a receipt time and, for
 * acknowledgements, sets _primary2DataEnabled or _loggingEnabled. A write thread reads those flags
 * and keeps resending configuration commands until they are set. EnableDevice starts both threads,
 * and Terminate can stop logging before it clears _isRunning and joins them.
 */
using System;
using System.Threading;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;
using iXFlight.Ports;

namespace iXFlight.Gps
{
    /// <summary>
    /// Adds command sending and acknowledgement handling to the binary base class. The parser
    /// state, the enable flags and the transaction counter are instance fields shared by the read
    /// and write threads.
    /// </summary>
    class GpsDeviceApplanixPosavControl : GpsDeviceApplanixBinary
    {
        /// <summary>
        /// States of the receive parser, one for each frame position: four start bytes, two
        /// group-id bytes, two count bytes sent low byte first, the payload, two checksum bytes and
        /// two end bytes. The default value, PosavStart1, is where parsing begins.
        /// </summary>
        private enum PosavMsgState
        {
            PosavStart1,
            PosavStart2,
            PosavStart3,
            PosavStart4,
            PosavGroupId1,
            PosavGroupId2,
            PosavCount1,
            PosavCount2,
            PosavData,
            PosavChecksum1,
            PosavChecksum2,
            PosavEnd1,
            PosavEnd2
        };
        /// <summary>
        /// Group ids are read from offset 4 of a received frame and written at the same offset by
        /// the senders. An acknowledgement carries the id of the command it answers at offset 10.
        /// </summary>
        private enum PosavControlMessageID
        {
            Acknowledge = 0,
            LoggingPortControl = 53,
            Primary2DataControl = 62,
        };
        protected Thread _gpsDeviceWriteThread;
        /// <summary>
        /// Holds the port settings read by the write thread and by Terminate, and
        /// GpsApplanixLoggingIsRunning, which acknowledgements update.
        /// </summary>
        protected GpsPortSettingsEventGroup _gpsPortEventGroup;
        /// <summary>
        /// Set by the read thread from acknowledgements and polled by the write thread, which keeps
        /// resending the matching command while its flag is false.
        /// </summary>
        protected bool _primary2DataEnabled;
        protected bool _loggingEnabled;
        /// <summary>
        /// Records the direction of the last logging command sent (true means start). A
        /// LoggingPortControl acknowledgement carries no direction, so this field decides whether
        /// it means started or stopped.
        /// </summary>
        protected bool _isLogingStart;
        /// <summary>
        /// One output frame buffer used by both senders and cleared before each frame is built.
        /// </summary>
        protected byte[] _outBuffer;
        /// <summary>
        /// Kept across GetMessage calls, so a frame split over several reads is reassembled.
        /// </summary>
        private PosavMsgState _msgState;
        /// <summary>
        /// Count field of the current frame: the number of bytes after the 8-byte header, including
        /// checksum and terminator. A whole frame is therefore _msgByteCount + 8 bytes.
        /// </summary>
        private ushort _msgByteCount;
        private ushort _msgChecksum;
        private ushort _msgDataIndex;
        /// <summary>
        /// Incremented after every command sent and shared by both command types; as a ushort it
        /// wraps from 65535 to 0.
        /// </summary>
        private ushort _transactionNumber;

        public GpsDeviceApplanixPosavControl(GpsDataEventGroup dataEventGroup, GpsPortSettingsEventGroup gpsPortEventGroup,
            ApplicationLog gpsLog, ApplicationLog gpsRawLog)
            : base(dataEventGroup, gpsLog, gpsRawLog)
        {
            // The largest frame built here is 108 bytes (LoggingPortControl), so _bufferSize must
            // be at least that.
            _outBuffer = new byte[_bufferSize];
            _gpsPortEventGroup = gpsPortEventGroup;
        }

        /// <summary>
        /// Both threads are background threads, so neither keeps the process alive. Terminate stops
        /// them by clearing _isRunning and joining them.
        /// </summary>
        protected virtual void StartDeviceThread(string threadName, string writeThreadName)
        {
            //start the device thread
            _gpsDeviceReadThread = new Thread(ReadData);
            _gpsDeviceReadThread.Name = threadName;
            _gpsDeviceReadThread.IsBackground = true;
            _gpsDeviceReadThread.Start();

            //start the write thread
            _gpsDeviceWriteThread = new Thread(WriteData);
            _gpsDeviceWriteThread.Name = writeThreadName;
            _gpsDeviceWriteThread.IsBackground = true;
            _gpsDeviceWriteThread.Start();
        }

        public override void Terminate()
        {
            // Stopping logging is optional and set by the port settings. The command is sent while
            // _isRunning is still true. StopGpsLogging sends nothing unless an acknowledgement has
            // marked logging as enabled.
            if (_gpsPortEventGroup.GpsApplanixLoggingShouldStop.Data)
            {
                StopGpsLogging();
            }
            _isRunning = false;
            if (_gpsDeviceReadThread != null)
            {
                // Interrupt is used only when the port says it can be interrupted; it wakes a
                // thread blocked in Thread.Sleep with ThreadInterruptedException. Otherwise Join
                // waits for the loop to see _isRunning false, which takes up to about one second
                // for the write thread.
                if (_port?.IsInterruptable == true)
                {
                    _gpsDeviceReadThread?.Interrupt();
                }
                _gpsDeviceReadThread?.Join();
            }

            if (_gpsDeviceWriteThread != null)
            {
                if (_port?.IsInterruptable == true)
                {
                    _gpsDeviceWriteThread?.Interrupt();
                }
                _gpsDeviceWriteThread?.Join();
            }
        }

        public override void EnableDevice()
        {
            StartDeviceThread("GpsApplanixPosavControlReadThread", "GpsApplanixPosavControlWriteThread");
        }

        public override EventGroups.GpsDevice GetDeviceType()
        {
            return EventGroups.GpsDevice.ApplanixPosavControl;
        }

        protected override void GetMessage(byte[] buffer, int bufferSize)
        {
            // Runs the received bytes through the state machine. Each state either consumes the
            // byte or resets to PosavStart1 without consuming it, so a mismatched byte is checked
            // again as a possible start '$'. For example, in "$$MSG" the second '$' fails
            // PosavStart2 and is then accepted by PosavStart1.
            int index = 0;
            while (index < bufferSize)
            {
                switch (_msgState)
                {
                    case PosavMsgState.PosavStart1:
                        // Resetting here makes every new search start with an empty frame. Bytes
                        // other than '$' are discarded one at a time.
                        _msgDataIndex = 0;
                        _msgChecksum = 0;
                        _msgByteCount = 0;
                        if (buffer[index] == (byte)'$')
                        {
                            _msgState = PosavMsgState.PosavStart2;
                            _msgData[_msgDataIndex] = buffer[index];
                            _msgDataIndex++;
                        }
                        index++;
                        break;
                    case PosavMsgState.PosavStart2:
                        if (buffer[index] == (byte)'M')
                        {
                            _msgState = PosavMsgState.PosavStart3;
                            _msgData[_msgDataIndex] = buffer[index];
                            _msgDataIndex++;
                            index++;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                        }
                        break;
                    case PosavMsgState.PosavStart3:
                        if (buffer[index] == (byte)'S')
                        {
                            _msgState = PosavMsgState.PosavStart4;
                            _msgData[_msgDataIndex] = buffer[index];
                            _msgDataIndex++;
                            index++;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                        }
                        break;
                    case PosavMsgState.PosavStart4:
                        if (buffer[index] == (byte)'G')
                        {
                            _msgState = PosavMsgState.PosavGroupId1;
                            _msgData[_msgDataIndex] = buffer[index];
                            _msgDataIndex++;
                            index++;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                        }
                        break;
                    case PosavMsgState.PosavGroupId1:
                        _msgState = PosavMsgState.PosavGroupId2;
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavGroupId2:
                        _msgState = PosavMsgState.PosavCount1;
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavCount1:
                        _msgState = PosavMsgState.PosavCount2;
                        // The count arrives low byte first: bytes 0x64 0x00 give 100, and 0x1C
                        // 0x00 give 28.
                        _msgByteCount = buffer[index];
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavCount2:
                        _msgByteCount += (ushort)(buffer[index] << 8);
                        // A frame that would not fit in _msgData is dropped, and its high count
                        // byte is checked again as a start candidate.
                        if (_msgByteCount + 8 > _msgData.Length)
                        {
                            _msgState = PosavMsgState.PosavStart1;
                            break;
                        }
                        _msgState = PosavMsgState.PosavData;
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavData:
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        // The payload ends 4 bytes before the frame end, leaving room for the
                        // checksum and the terminator. With a count of 28 this switch happens when
                        // the index reaches 32, and the frame is complete at 36 bytes.
                        if (_msgDataIndex >= _msgByteCount + 8 - 4)
                        {
                            _msgState = PosavMsgState.PosavChecksum1;
                        }
                        break;
                    case PosavMsgState.PosavChecksum1:
                        _msgState = PosavMsgState.PosavChecksum2;
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavChecksum2:
                        _msgState = PosavMsgState.PosavEnd1;
                        _msgData[_msgDataIndex] = buffer[index];
                        _msgDataIndex++;
                        index++;
                        break;
                    case PosavMsgState.PosavEnd1:
                        // A missing '$' at the end drops the frame, and this byte is checked again
                        // as a possible start.
                        if (buffer[index] == (byte)'$')
                        {
                            _msgState = PosavMsgState.PosavEnd2;
                            _msgData[_msgDataIndex] = buffer[index];
                            _msgDataIndex++;
                            index++;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                        }
                        break;
                    case PosavMsgState.PosavEnd2:
                        {
                            // The state is reset first, so the next byte always starts a new
                            // search whether or not this frame is accepted. A byte other than '#'
                            // is left unconsumed.
                            _msgState = PosavMsgState.PosavStart1;
                            if (buffer[index] == (byte)'#')
                            {
                                _msgData[_msgDataIndex] = buffer[index];
                                _msgDataIndex++;
                                index++;
                                // A valid frame sums to zero as 16-bit words, because the sender
                                // stores the negated sum in the checksum field. A frame with any
                                // other sum is dropped without logging.
                                if ((_msgChecksum = CalculateChecksum(_msgData, _msgDataIndex)) == 0)
                                {
                                    ProcessMessage(_msgData, _msgDataIndex);
                                }
                                else
                                {
                                    _msgState = PosavMsgState.PosavStart1;
                                }
                            }
                            break;
                        }
                }
            }
        }

        private void ProcessMessage(byte[] buffer, int bufferSize)
        {
            // The group id at offset 4 picks the handler; only acknowledgements are handled, and
            // other ids are logged. The receipt timestamp is updated for every checksum-valid
            // frame, unsupported ids included.
            var msgId = GetUshort(buffer, 4, false);
            if (msgId == (ushort)PosavControlMessageID.Acknowledge)
            {
                ProcessAcknowledgeMessage(buffer, bufferSize);
            }
            else
            {
                _gpsLog.LogWarning("GPS Applanix POSAV Control: unsapported message ID {0}", msgId);
            }
            // keep the message receipt time
            _gpsDataEventGroup.PosavTimeStampTicks.Data = DateTime.Now.Ticks;
        }

        private void ProcessAcknowledgeMessage(byte[] buffer, int bufferSize)
        {
            // Offset 6 holds the count, 10 the id of the acknowledged command and 12 the response
            // code. An acknowledgement with a count below 44 is only logged.
            var msgId = GetUshort(buffer, 4, false);
            var msgByteCount = GetUshort(buffer, 6, false);
            var ackTransactionNum = GetUshort(buffer, 8, false);
            if ((msgId == (ushort)PosavControlMessageID.Acknowledge) && (msgByteCount >= 44))
            {
                var ackMsgId = GetUshort(buffer, 10, false);
                var ackReponse = GetUshort(buffer, 12, false);
                if (ackMsgId == (ushort)PosavControlMessageID.LoggingPortControl)
                {
                    // Response 1 is a plain success. The outcome of a LoggingPortControl
                    // acknowledgement comes from _isLogingStart, so GpsApplanixLoggingIsRunning
                    // follows the last command sent.
                    if (ackReponse == 1)
                    {
                        if (_isLogingStart)
                        {
                            _loggingEnabled = true;
                            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = true;
                            _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Logging Started");
                        }
                        else
                        {
                            _loggingEnabled = false;
                            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = false;
                            _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Logging Stopped");
                        }
                    }
                    else if (ackReponse >= 2 && ackReponse <= 4)
                    {
                        // Codes 2 to 4 cause the same state change as code 1 and are only logged
                        // differently.
                        if (_isLogingStart)
                        {
                            _loggingEnabled = true;
                            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = true;
                            _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Logging Started with message warning {0}", ackReponse);
                        }
                        else
                        {
                            _loggingEnabled = false;
                            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = false;
                            _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Logging Stopped with message warning {0}", ackReponse);
                        }
                    }
                    else
                    {
                        // Any other code leaves _loggingEnabled unchanged, so the write thread
                        // keeps resending a start request while logging is requested.
                        _gpsLog.LogWarning("GPS Applanix Control: Acknowledge Message: Logging message error {0}", ackReponse);
                    }
                }
                else if (ackMsgId == (ushort)PosavControlMessageID.Primary2DataControl)
                {
                    if (ackReponse == 1)
                    {
                        // This flag is only ever set to true, so the data port command is sent
                        // until the first accepted acknowledgement and never again.
                        _primary2DataEnabled = true;
                        _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Primary 2 Data Port configured");
                    }
                    else if (ackReponse >= 2 && ackReponse <= 4)
                    {
                        _primary2DataEnabled = true;
                        _gpsLog.LogInformation("GPS Applanix Control: Acknowledge Message: Primary 2 Data Port configured with message warning {0}", ackReponse);
                    }
                    else
                    {
                        _gpsLog.LogWarning("GPS Applanix Control: Acknowledge Message: Primary 2 Data Port message error {0}", ackReponse);
                    }
                }
                else
                {
                    _gpsLog.LogWarning("GPS Applanix Control: Acknowledge Message ID {0} Response {1}", ackMsgId, ackReponse);
                }
            }
            else
            {
                _gpsLog.LogWarning("GPS Applanix Control: Acknowledge Message {0} Length {1}", msgId, msgByteCount);
            }
        }

        /// <summary>
        /// Adds the buffer as consecutive 16-bit words read by GetUshort; the ushort sum wraps at
        /// 65536, and an odd trailing byte is skipped. Frames built in this class are always of
        /// even length (36 or 108 bytes).
        /// </summary>
        private ushort CalculateChecksum(byte[] buffer, ushort bufferSize)
        {
            ushort checksum = 0;
            for (int i = 0; i + 1 < bufferSize; i += 2)
            {
                checksum += GetUshort(buffer, i, false);
            }
            return checksum;
        }

        /// <summary>
        /// Write-thread loop. While the port is open, it resends each enabled command whose
        /// acknowledgement has not yet set its flag, checking again after 250 ms if anything was
        /// sent and after 1 s otherwise. An interrupt from Terminate ends the loop through
        /// ThreadInterruptedException.
        /// </summary>
        protected virtual void WriteData()
        {
            bool isMsgSent = false;
            try
            {
                _gpsLog.LogInformation("{0} started", _gpsDeviceWriteThread.Name);

                _startTime = DateTime.Now;

                while (_isRunning)
                {
                    if (_port != null && _port.IsPortOpen())
                    {
                        isMsgSent = false;
                        // AllowControlGpsSettings gates the data port command; while it is false
                        // nothing is sent, even if no acknowledgement has arrived.
                        if (_gpsPortEventGroup.AllowControlGpsSettings.Data && !_primary2DataEnabled)
                        {
                            SendPrimary2DataPortControl();
                            isMsgSent = true;
                        }
                        // Logging is only started here, never stopped; stopping goes through
                        // StopGpsLogging.
                        if (_gpsPortEventGroup.GpsApplanixLogging.Data && !_loggingEnabled)
                        {
                            StartGpsLogging();
                            isMsgSent = true;
                        }

                        if (isMsgSent)
                        {
                            Thread.Sleep(250);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException tex)
            {
                _gpsLog.LogInformation("{0} interrupted: {1}", _gpsDeviceWriteThread.Name, tex.Message);
            }
            finally
            {
                _gpsLog.LogInformation("{0} stopped", _gpsDeviceWriteThread.Name);
            }
        }

        public void StartGpsLogging()
        {
            // Sends only when no start has been acknowledged yet.
            if (!_loggingEnabled)
            {
                SendLoggingPortControl(true);
            }
        }

        public void StopGpsLogging()
        {
            if (_loggingEnabled)
            {
                SendLoggingPortControl(false);
            }
        }

        private void SendLoggingPortControl(bool isStart)
        {
            // Builds a 108-byte frame: a header with count 100, the transaction number, fixed
            // 16-bit values, a zero byte, the start/stop byte, a 64-byte name field, two zero
            // bytes, the checksum slot and "$#".
            ushort index = 0;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[index++] = (byte)'$';
            _outBuffer[index++] = (byte)'M';
            _outBuffer[index++] = (byte)'S';
            _outBuffer[index++] = (byte)'G';
            SetUshort(_outBuffer, index, (ushort)PosavControlMessageID.LoggingPortControl, false);
            index += 2;
            SetUshort(_outBuffer, index, 100, false);
            index += 2;
            SetUshort(_outBuffer, index, _transactionNumber, false);
            index += 2;
            _transactionNumber++;
            SetUshort(_outBuffer, index, 11, false);
            index += 2;
            SetUshort(_outBuffer, index, 1, false);
            index += 2;
            SetUshort(_outBuffer, index, 2, false);
            index += 2;
            SetUshort(_outBuffer, index, 4, false);
            index += 2;
            SetUshort(_outBuffer, index, 5, false);
            index += 2;
            SetUshort(_outBuffer, index, 6, false);
            index += 2;
            SetUshort(_outBuffer, index, 10, false);
            index += 2;
            SetUshort(_outBuffer, index, 99, false);
            index += 2;
            SetUshort(_outBuffer, index, 200, false);
            index += 2;
            SetUshort(_outBuffer, index, 222, false);
            index += 2;
            SetUshort(_outBuffer, index, 10001, false);
            index += 2;
            SetUshort(_outBuffer, index, 10009, false);
            index += 2;
            SetUshort(_outBuffer, index, 10, false);
            index += 2;
            _outBuffer[index++] = 0;
            // This byte at offset 37 is the only part of the frame that differs between start and
            // stop.
            if (isStart)
            {
                _outBuffer[index++] = 1;
                _gpsLog.LogInformation("GPS Applanix Control: Logging Starting");
            }
            else
            {
                _outBuffer[index++] = 0;
                _gpsLog.LogInformation("GPS Applanix Control: Logging Stopping");
            }
            // The timestamped name is 29 characters, but the field takes a fixed 64 bytes, so the
            // zero bytes that follow start at offset 102.
            var placeHolder = $"PosAV_Log_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}";
            SetString(_outBuffer, index, placeHolder);
            index += 64;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            // Skips the checksum slot, still zero from Array.Clear, so it adds nothing to the sum
            // computed below.
            index += 2;
            _outBuffer[index++] = (byte)'$';
            _outBuffer[index++] = (byte)'#';
            var checksum = CalculateChecksum(_outBuffer, index);
            // Storing the negated sum makes the whole frame sum to zero. If the sum is 0x1234,
            // 0xEDCC is written and the total wraps to 0, which passes the receive check in
            // GetMessage.
            SetUshort(_outBuffer, index - 4, (ushort)(0 - checksum), false);
            SendMessage(index);
            // Set after sending, so the acknowledgement handler can tell whether the accepted
            // command was a start or a stop.
            _isLogingStart = isStart;
        }

        private void SendPrimary2DataPortControl()
        {
            // Builds a 36-byte frame: a header with count 28, the transaction number, seven fixed
            // 16-bit values, eight zero bytes, the checksum slot and "$#".
            ushort index = 0;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[index++] = (byte)'$';
            _outBuffer[index++] = (byte)'M';
            _outBuffer[index++] = (byte)'S';
            _outBuffer[index++] = (byte)'G';
            SetUshort(_outBuffer, index, (ushort)PosavControlMessageID.Primary2DataControl, false);
            index += 2;
            SetUshort(_outBuffer, index, 28, false);
            index += 2;
            SetUshort(_outBuffer, index, _transactionNumber, false);
            index += 2;
            _transactionNumber++;
            SetUshort(_outBuffer, index, 5, false);
            index += 2;
            SetUshort(_outBuffer, index, 1, false);
            index += 2;
            SetUshort(_outBuffer, index, 3, false);
            index += 2;
            SetUshort(_outBuffer, index, 5, false);
            index += 2;
            SetUshort(_outBuffer, index, 200, false);
            index += 2;
            SetUshort(_outBuffer, index, 222, false);
            index += 2;
            SetUshort(_outBuffer, index, 20, false);
            index += 2;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            _outBuffer[index++] = 0;
            // Leaves the checksum slot at zero before summing, as SendLoggingPortControl does.
            index += 2;
            _outBuffer[index++] = (byte)'$';
            _outBuffer[index++] = (byte)'#';
            var checksum = CalculateChecksum(_outBuffer, index);
            SetUshort(_outBuffer, index - 4, (ushort)(0 - checksum), false);
            SendMessage(index);
        }

        protected void SendMessage(int msgSize)
        {
            // The mutex orders this port write with other holders of _writeMutex. When the port is
            // closed the frame is dropped without error, and the mutex is released in both cases.
            _writeMutex.WaitOne();
            if (_port != null && _port.IsPortOpen())
            {
                _port.WriteData(_outBuffer, msgSize);
            }
            _writeMutex.ReleaseMutex();
        }
    }
}
