using System;
using System.Text;
using System.Threading;

namespace IridiumTest
{
    /// <summary>
    /// Static helper that formats AT commands and writes them to Form1.iridiumPort; all senders
    /// share txBytes and sbTemp, so calls must not overlap across threads.
    /// </summary>
    class IModem
    {
        // strings for sending to modem

        private static byte[] txBytes = new byte[1024];

        /// <summary>
        /// Every command ends in '\r'; the write length is taken from the string length, which
        /// equals the byte count only for ASCII text.
        /// </summary>
        private const string a3laCSQ = "AT+CSQ\r";

        // RC: +CSQ:
        private const string a3laD0 = "AT&D0\r";
        private const string a3laK0 = "AT&K0\r";

        /// <summary>
        /// Holds the last value read by parseSQ; stays 0 until a +CSQ reply has been parsed.
        /// </summary>
        private static int SignalQuality = 0;
        /// <summary>
        /// Header is written on its own, then the text follows after a pause, so the modem gets the
        /// command before the message.
        /// </summary>
        private static byte[] sbdwtHeader = new byte[] { (byte)'A', (byte)'T', (byte)'+', (byte)'S', (byte)'B',
                                                         (byte)'D', (byte)'W', (byte)'T', (byte)'\r' };

        private static readonly StringBuilder sbTemp = new StringBuilder(1024);
        private static readonly StringBuilder sbSBDD2 = new StringBuilder("AT+SBDD2\r");
        private static readonly StringBuilder sbSBDI = new StringBuilder("AT+SBDI\r");
        private static readonly StringBuilder sbSBDIX = new StringBuilder("AT+SBDIX\r");

        // and parse recieved stuff

        public static int sendCSQ()
        {
            // puts a '+CSQ\r' in the output buffer and then 
            // puts a '+CSQ: q,x' with q = quality and x = tones locked int the 
            // input buffer

            // clears out transmit buffer
            Array.Clear(txBytes, 0, txBytes.Length);

            // coverts calling sting to 8 bit byte array
            Array.Copy(Encoding.UTF8.GetBytes(a3laCSQ),
                       txBytes, a3laCSQ.Length);

            // sends byte array out serial port
            Form1.iridiumPort.Write(txBytes, 0, a3laCSQ.Length);

            // Always returns 1; the reply is read elsewhere.
            return 1;
        }

        public static void sendD0()
        {
            Array.Clear(txBytes, 0, txBytes.Length);
            Array.Copy(Encoding.UTF8.GetBytes(a3laD0), txBytes, a3laD0.Length);
            Form1.iridiumPort.Write(txBytes, 0, a3laD0.Length);
        }

        public static void sendK0()
        {
            Array.Clear(txBytes, 0, txBytes.Length);
            Array.Copy(Encoding.UTF8.GetBytes(a3laK0), txBytes, a3laK0.Length);
            Form1.iridiumPort.Write(txBytes, 0, a3laK0.Length);
        }

        public static int loadSBDWT(string gpsString)
        {
            // attaches GPS string to Date:Time and Sig Quality and sends it to SBDWT
            sbTemp.Clear();

            // Date and time come from one read of the clock, in UTC.
            DateTime now = DateTime.UtcNow;
            sbTemp.Append(now.ToString("yyyy-MM-dd"));
            sbTemp.Append("T");
            sbTemp.Append(now.ToString("HH:mm:ss"));
            // e.g. "2024-01-02T10:00:00Z,SQ = 3," precedes the GPS text.
            sbTemp.Append("Z,");

            sbTemp.Append("SQ = ");
            sbTemp.Append(SignalQuality.ToString());
            sbTemp.Append(",");

            sbTemp.Append(gpsString);
            sendSBDWT(Encoding.UTF8.GetBytes(sbTemp.ToString()));

            return 1;
        }

        public static void sendSBDWT(byte[] inBytes)
        {
            // sends text message using SBDWT
            Form1.iridiumPort.Write(sbdwtHeader, 0, sbdwtHeader.Length);
            // Waits two seconds after AT+SBDWT before writing the text, giving the modem time to
            // be ready to accept the message body.
            Thread.Sleep(2000);
            sbTemp.Clear();
            sbTemp.Append(Encoding.UTF8.GetChars(inBytes));
            Form1.iridiumPort.Write(inBytes, 0, inBytes.Length);
        }

        public static int sendSBDD2()
        {
            //sends SBDD2 command to clear the mobile originate buffer
            Form1.iridiumPort.Write(Encoding.UTF8.GetBytes(sbSBDD2.ToString()),
                           0,
                           sbSBDD2.Length);
            // Always returns 1, whatever the modem answers.
            return 1;
        }

        public static int sendSBDI()
        {
            // sends the SBDI command to initilize and open an SBD session
            Array.Clear(txBytes, 0, txBytes.Length);
            Array.Copy(Encoding.UTF8.GetBytes(sbSBDI.ToString()),
                       txBytes, sbSBDI.Length);

            Form1.iridiumPort.Write(txBytes, 0,
                                    sbSBDI.Length);


            return 1;
        }

        public static void sendSBDIX()
        {
            // sends the SBDIX command to initilize and open an 
            // SBD session using the extended protocol

            Array.Clear(txBytes, 0, txBytes.Length);
            Array.Copy(Encoding.UTF8.GetBytes(sbSBDIX.ToString()),
                       txBytes, sbSBDIX.Length);

            Form1.iridiumPort.Write(txBytes, 0,
                                    sbSBDIX.Length);

        }

        // end of sneders and start of recievers

        public static void parseSQ(byte[] inBytes)
        {
            // takes sigQuality from CSQ after response and 
            // saves it

            if (inBytes[0] == '+' &&
                inBytes[1] == 'C' &&
                inBytes[2] == 'S' &&
                inBytes[3] == 'Q')
                SignalQuality = inBytes[5] - '0';
        }
    }
}
