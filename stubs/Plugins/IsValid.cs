// Stand-in of the IsValid validation library: only the string e-mail check Alrerel calls.
using System.Text.RegularExpressions;

namespace IsValid
{
    public static class StringValidationExtensions
    {
        public static StringValidator IsValid(this string value)
        {
            return new StringValidator(value);
        }
    }

    public class StringValidator
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private readonly string _value;

        public StringValidator(string value)
        {
            _value = value;
        }

        public bool Email()
        {
            return _value != null && EmailPattern.IsMatch(_value);
        }
    }
}
