// Phone stand-in: the app's standard output and error, which Android sends to the phone's log (logcat) line by line.
using System.IO;
using System.Text;

namespace Alrerel.Device
{
    // Writes each line to the phone's log under the tag.
    internal sealed class LogcatWriter : TextWriter
    {
        private readonly string _tag;
        private readonly StringBuilder _line = new StringBuilder();

        public LogcatWriter(string tag)
        {
            _tag = tag;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (_line)
            {
                if (value == '\n')
                {
                    Android.Util.Log.Info(_tag, _line.ToString().TrimEnd('\r'));
                    _line.Clear();
                }
                else
                {
                    _line.Append(value);
                }
            }
        }
    }
}
