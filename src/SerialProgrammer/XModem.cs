using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Windows.Forms;

namespace SerialProgrammer
{
    public static class XModemControl
    {
        public const byte SOH = 0x01; //  start of header
        public const byte EOT = 0x04; //  end of tramsmission
        public const byte ACK = 0x06; //  acknowledge that everything is OK
        public const byte NAK = 0x15; //  NAK - Error.
        public const byte CrcRequest = 0x43;
        public const byte ERR = 0x00; //  general purpose error;
        public const Int32 SIZE = 128; //  The size of a packet 
        public const byte FILL_BYTE = 0xFF; //  Padding byte
    }
    class XModem
    {
        readonly SerialPort SP;
        int recByte;

        /// <summary>
        /// Needs 50 ACK replies to 'c'. The loop ends only then, or when a read exceeds the 10 ms
        /// timeout, which returns false.
        /// </summary>
        public bool SearchForDevice() //uart test
        {
            int ackCounter = 0;
            if (SP.IsOpen)
            {
                try
                {
                    SP.ReadTimeout = 10;
                    SP.DiscardInBuffer();
                    while (ackCounter < 50)
                    {
                        SP.Write("c");

                        recByte = SP.ReadByte();
                        if (recByte == XModemControl.ACK)
                            ackCounter++;
                    }

                }
                catch (Exception)
                {
                    return false;
                }
            }
            else return false;
            return true;
        }

        /// <summary>
        /// Sends 's' plus the size as three big-endian bytes. It expects those three bytes echoed
        /// back, followed by ACK if the file fits or NAK if it is too large. The timeout parameter
        /// applies to reads only; the wait for the reply is fixed at 5000 ms.
        /// </summary>
        public bool ConfirmSize(uint size, int timeout)
        {
            byte[] resp = new byte[5];
            Stopwatch connectionTimer = new Stopwatch();

            List<byte> dataToSend = new List<byte>(BitConverter.GetBytes(size));
            // On a little-endian host index 3 is the most significant byte, so sizes of 16 MiB or
            // more lose their top byte. Example: 0x012345 gives 45 23 01, which is reversed to 01
            // 23 45.
            dataToSend.RemoveAt(3);
            dataToSend.Reverse();
            dataToSend.Insert(0, Convert.ToByte('s'));
            SP.ReadTimeout = timeout;
            if (SP.IsOpen)
            {
                SP.DiscardInBuffer();
                SP.Write(dataToSend.ToArray(), 0, dataToSend.Count);
                try
                {
                    connectionTimer.Reset();
                    connectionTimer.Start();
                    do { } while (SP.BytesToRead < 4 && connectionTimer.ElapsedMilliseconds < 5000);
                    connectionTimer.Stop();
                    if (connectionTimer.ElapsedMilliseconds >= 5000)
                    {

                        MessageBox.Show("Connection to device was lost. Please check the wiring and try again.",
                            "Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    // The reply goes into resp[1..4], so resp[0] stays 0 and becomes the high
                    // byte. Example: reply 01 23 45 06 gives 00 01 23 45, which is reversed and
                    // read as 0x012345, with ACK left in resp[4].
                    SP.Read(resp, 1, 4);
                    byte[] _checkBytes = new byte[4];
                    Array.Copy(resp, _checkBytes, 4);
                    Array.Reverse(_checkBytes);
                    if (BitConverter.ToUInt32(_checkBytes, 0) == size && resp[4] == XModemControl.ACK)
                    {
                        return true;
                    }
                    if (BitConverter.ToUInt32(_checkBytes, 0) == size && resp[4] == XModemControl.NAK)
                    {
                        MessageBox.Show("File is too large for the device. Please check if a proper file was selected.",
                            "Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    MessageBox.Show("Unknown response received. Please try again.",
                        "Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Frame layout is SOH, number, 0xFF minus number, 128 data bytes, checksum, for 132 bytes
        /// in total. The caller's list is modified in place.
        /// </summary>
        public bool Send(List<byte> data, byte packet_number, int timeout)
        {
            SP.ReadTimeout = timeout;
            // Computed before the header is inserted, so it covers only the data bytes. Byte
            // addition wraps modulo 256.
            byte checksum = CalculateChecksum(data);
            // Example: block 1 gives 0xFE.
            byte invertedPacketNumber = (byte)(XModemControl.FILL_BYTE - packet_number);

            data.Insert(0, invertedPacketNumber); // Inverted packet number (0xFF - PKT)
            data.Insert(0, packet_number); // packet number
            data.Insert(0, XModemControl.SOH);     // Add SOH
            data.Add(checksum);        // Add checksum 

            byte recByte = WriteAndExpectReply(data, timeout);
            if (recByte == XModemControl.ACK)
                return true;

            return false;
        }

        public bool SendEOT(int timeout)
        {
            byte[] eot = {XModemControl.EOT};
            SP.ReadTimeout = timeout;
            if (SP.IsOpen)
            {
                SP.DiscardInBuffer();
                SP.Write(eot, 0, 1);
                try
                {
                    // The device must acknowledge EOT with two ACKs in a row.
                    if (Convert.ToByte(SP.ReadByte()) == XModemControl.ACK && Convert.ToByte(SP.ReadByte()) == XModemControl.ACK)
                        return true;
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        byte CalculateChecksum(List<byte> data)
        {
            byte checksum = 0;
            for (int i = 0; i < data.Count; i++)
            {
                checksum += data[i];
            }
            return checksum;
        }

        byte WriteAndExpectReply(List<byte> data, int timeout)
        {
            SP.ReadTimeout = timeout;
            byte reply;
            if (SP.IsOpen)
            {
                // Without this, stale input such as the starting NAK would be read as this
                // packet's reply.
                SP.DiscardInBuffer();
                SP.Write(data.ToArray(), 0, data.Count);
                try
                {
                    reply = Convert.ToByte(SP.ReadByte());
                }
                catch (Exception)
                {
                    // ERR (0x00) never equals ACK, so a timeout or a closed port counts as a
                    // failed send.
                    reply = XModemControl.ERR; // Error write timedOut
                }
            }
            else return XModemControl.ERR;

            return reply;
        }

        public XModem(SerialPort Serial)
        {
            SP = Serial;

        }
    }
}
