// Phone stand-in: the console of the phone. It starts Alrerel, prints the screen, and reads one command a line from standard input
// (so a run can be scripted), printing what the phone did and the screen after each. What the app itself writes to the
// console goes to the phone's log, as on Android.
using System;
using System.IO;
using System.Text;

namespace Alrerel.Device
{
    public static class Program
    {
        private static TextWriter _screen;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            _screen = Console.Out;
            _screen.WriteLine("Alrerel on the phone stand-in. Commands: " + Phone.Commands);
            using (var phone = new Phone())
            {
                phone.Start();
                Print(phone, "");
                while (true)
                {
                    if (!Console.IsInputRedirected)
                    {
                        _screen.Write("> ");
                    }
                    var line = Console.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (Console.IsInputRedirected)
                    {
                        _screen.WriteLine("> " + line);
                    }
                    if (line == "quit")
                    {
                        break;
                    }
                    Print(phone, phone.Do(line));
                }
            }
            return 0;
        }

        private static void Print(Phone phone, string reply)
        {
            foreach (var line in phone.TakeNewEvents())
            {
                _screen.WriteLine(line);
            }
            if (reply.Length > 0)
            {
                _screen.WriteLine(reply);
            }
            _screen.WriteLine(phone.Screen());
            _screen.Flush();
        }
    }
}
