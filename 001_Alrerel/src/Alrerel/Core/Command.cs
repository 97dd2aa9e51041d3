/*
 * Wraps the Xamarin.Forms command under the app's namespace with an execute-only constructor.
 */
using System;

namespace Alrerel.Core
{
    public class Command : Xamarin.Forms.Command
    {
        public Command(Action<object> execute)
            : base(execute)
        {
        }
    }
}
