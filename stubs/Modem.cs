// Stand-in for the Iridium SBD modem: takes AT commands up to CR on stdin and answers on stdout
// as the modem does; each message that a session sends goes to stderr as "MOMSN n: <text>".
using System;
using System.Text;

class Modem
{
    static string ReadToCR()
    {
        var text = new StringBuilder();
        for (int b; (b = Console.In.Read()) != '\r'; text.Append((char)b))
            if (b < 0)
                Environment.Exit(0);
        return text.ToString();
    }

    static void Say(string line)
    {
        Console.Write(line + "\r\n");
        Console.Out.Flush();
    }

    static void Main(string[] args)
    {
        int signal = int.Parse(args[0]), momsn = 0;
        string mo = "";
        while (true)
        {
            string command = ReadToCR(), result = "OK";
            if (command == "AT+CSQ")
                Say("+CSQ:" + signal);
            else if (command == "AT+SBDWT")
            {
                Say("READY");
                mo = ReadToCR();
                Say("0");
            }
            else if (command == "AT+SBDD2")
            {
                mo = "";
                Say("0");
            }
            else if (command == "AT+SBDI" || command == "AT+SBDIX")
            {
                bool extended = command == "AT+SBDIX";
                int status = signal == 0 ? (extended ? 32 : 2) : mo == "" || extended ? 0 : 1;
                if (signal > 0 && mo != "")
                    Console.Error.WriteLine("MOMSN " + ++momsn + ": " + mo);
                Say(command.Substring(2) + ": " + status + ", " + momsn + ", 0, 0, 0, 0");
            }
            else if (command != "AT&D0" && command != "AT&K0")
                result = "ERROR";
            Say(result);
        }
    }
}
