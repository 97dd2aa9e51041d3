/*
 * A gesture recognizer whose only declared member is a Clicked delegate field that callers assign.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class TouchGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        public System.Action Clicked;
    }
}
