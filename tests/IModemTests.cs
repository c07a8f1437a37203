/*
 * Checks what IModem's senders put on the wire by reading the far end of a pseudo-terminal pair.
 * The static constructor opens Form1.iridiumPort and the modem-side stream once for the whole
 * class. Received collects one command up to its carriage return. The CSQ test feeds replies
 * straight into parseSQ, with no modem answering.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace IridiumTest
{
    // Form1.iridiumPort is open on one end of tests/run's pty pair; the modem's end is read.
    public class IModemTests
    {
        private static readonly FileStream modem;

        static IModemTests()
        {
            Form1.iridiumPort.PortName = "/tmp/iridium-test";
            Form1.iridiumPort.Open();
            modem = new FileStream("/tmp/iridium-test-modem", FileMode.Open);
        }

        private static string Received()
        {
            string text = "";
            var buffer = new byte[1];
            // Reads one byte at a time, so it stops exactly at the carriage return and leaves
            // later bytes for the next call; each byte has 3 seconds to arrive.
            while (!text.EndsWith("\r"))
            {
                var read = modem.ReadAsync(buffer, 0, buffer.Length);
                Assert.True(read.Wait(3000), "the modem got no whole command");
                text += Encoding.ASCII.GetString(buffer, 0, read.Result);
            }
            return text;
        }

        [Fact]
        public void CsqReplySetsTheSignalQualityOfTheNextMessage()
        {
            IModem.sendCSQ();
            Assert.Equal("AT+CSQ\r", Received());
            // The "+SBDI" line comes between the CSQ reply and the load, and the test expects the
            // message to still carry SQ = 4.
            IModem.parseSQ(Encoding.ASCII.GetBytes("+CSQ:4"));
            IModem.parseSQ(Encoding.ASCII.GetBytes("+SBDI: 1, 1, 0, 0, 0, 0"));
            IModem.loadSBDWT("gps\r");
            Assert.Equal("AT+SBDWT\r", Received());
            Assert.EndsWith("Z,SQ = 4,gps\r", Received());
        }

        [Fact]
        public void D0AndK0SetUpTheLine()
        {
            IModem.sendD0();
            Assert.Equal("AT&D0\r", Received());
            IModem.sendK0();
            Assert.Equal("AT&K0\r", Received());
        }

        [Fact]
        public async Task SbdwtSendsTheMessageStampedInUtcAfterAPause()
        {
            // Runs on another task because the load pauses, and this thread must read the command
            // meanwhile.
            var load = Task.Run(() => IModem.loadSBDWT("4807.038,N,01131.000,E\r"));
            Assert.Equal("AT+SBDWT\r", Received());
            var pause = Stopwatch.StartNew();
            string message = Received();
            Assert.True(pause.ElapsedMilliseconds > 1500, "the message came without the pause");
            Assert.Matches(@"^.{20},SQ = \d,4807\.038,N,01131\.000,E\r$", message);
            // "yyyy-MM-ddTHH:mm:ssZ" is exactly 20 characters, matching the 20 characters before
            // ",SQ" in the pattern above.
            var stamp = DateTime.ParseExact(message.Substring(0, 20), "yyyy-MM-dd'T'HH:mm:ss'Z'",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            // A stamp in local time would usually fall outside this 0 to 5 second window.
            Assert.InRange((DateTime.UtcNow - stamp).TotalSeconds, 0, 5);
            await load;
        }

        [Fact]
        public void SbdCommandsClearAndSend()
        {
            IModem.sendSBDD2();
            Assert.Equal("AT+SBDD2\r", Received());
            IModem.sendSBDI();
            Assert.Equal("AT+SBDI\r", Received());
            IModem.sendSBDIX();
            Assert.Equal("AT+SBDIX\r", Received());
        }
    }
}
