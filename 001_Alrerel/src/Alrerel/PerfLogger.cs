/*
 * Times a block of work. The stopwatch starts when the logger is constructed, and Dispose writes
 * the elapsed milliseconds with the name and tag to debug output, so a using block measures
 * exactly its body.
 */
using System;
using System.Diagnostics;

namespace Alrerel
{
    public class PerfLogger : IDisposable
    {
        private readonly string _name;
        private readonly string _tag;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public PerfLogger(string name, string tag)
        {
            _name = name;
            _tag = tag;
        }

        public void Dispose()
        {
            Debug.WriteLine($"[perf] {_name} {_tag}: {_stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
