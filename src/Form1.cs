/*
 * Builds a window whose buttons send modem commands through IModem over a shared serial port, and
 * which logs the modem's replies line by line. The port-name box feeds the Open button, and the
 * GPS box's text, ended with a carriage return, goes to loadSBDWT. A 100 ms timer polls the open
 * port, joins incoming text across ticks, and splits it at line feeds. Each non-blank line is
 * logged and handed to IModem.parseSQ as ASCII bytes. Exceptions from any button are written to
 * the log instead of escaping.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace IridiumTest
{
    /// <summary>
    /// Main window: opens the modem's serial port, sends IModem's commands from its buttons and
    /// logs the modem's replies.
    /// </summary>
    class Form1 : Form
    {
        /// <summary>
        /// Static, so the tests can set its name and open it without creating a window: 19200 baud,
        /// no parity, 8 data bits, one stop bit, no handshake.
        /// </summary>
        public static SerialPort iridiumPort =
            new SerialPort("COM1", 19200, Parity.None, 8, StopBits.One) { Handshake = Handshake.None };

        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
        private readonly TextBox portBox = new TextBox { Text = "COM1" };
        private readonly TextBox gpsBox = new TextBox { Width = 300 };
        private readonly TextBox replyLog = new TextBox { Multiline = true, ReadOnly = true,
                                                          ScrollBars = ScrollBars.Vertical, Width = 460, Height = 250 };
        private readonly Timer replyTimer = new Timer { Interval = 100 };
        /// <summary>
        /// Holds text read but not yet ended by a line feed, carried over to the next tick.
        /// </summary>
        private string replyText = "";

        public Form1()
        {
            Text = "IridiumTest";
            Width = 500;
            Height = 380;
            panel.Controls.Add(portBox);
            // Setting PortName throws while the port is already open; the click handler then logs
            // that message.
            AddButton("Open", () => { iridiumPort.PortName = portBox.Text; iridiumPort.Open(); });
            AddButton("CSQ", () => IModem.sendCSQ());
            AddButton("D0", IModem.sendD0);
            AddButton("K0", IModem.sendK0);
            AddButton("SBDD2", () => IModem.sendSBDD2());
            AddButton("SBDI", () => IModem.sendSBDI());
            AddButton("SBDIX", IModem.sendSBDIX);
            panel.Controls.Add(gpsBox);
            AddButton("SBDWT", () => IModem.loadSBDWT(gpsBox.Text + "\r"));
            panel.Controls.Add(replyLog);
            Controls.Add(panel);
            // A Windows Forms timer ticks on the UI thread, so ReadReplies can append to replyLog
            // directly.
            replyTimer.Tick += (sender, e) => ReadReplies();
            replyTimer.Start();
        }

        private void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) =>
            {
                try { action(); }
                catch (Exception ex) { replyLog.AppendText(ex.Message + Environment.NewLine); }
            };
            panel.Controls.Add(button);
        }

        // Under Mono DataReceived is never raised, so the open port is polled.
        private void ReadReplies()
        {
            if (!iridiumPort.IsOpen || iridiumPort.BytesToRead == 0)
                return;
            replyText += iridiumPort.ReadExisting();
            int end;
            // For example, "+CSQ:4\r\nOK\r\n+SB" logs "+CSQ:4" and "OK" and keeps "+SB" for the
            // next tick.
            while ((end = replyText.IndexOf('\n')) >= 0)
            {
                // Trim drops carriage returns at either end, so "\r\n\r\n" yields empty lines,
                // which are skipped below.
                string line = replyText.Substring(0, end).Trim('\r');
                replyText = replyText.Substring(end + 1);
                if (line.Length == 0)
                    continue;
                replyLog.AppendText(line + Environment.NewLine);
                IModem.parseSQ(Encoding.ASCII.GetBytes(line));
            }
        }
    }
}
