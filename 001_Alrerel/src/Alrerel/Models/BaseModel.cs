/*
 * Base for models bound to the UI. Property setters call SetProperty, which assigns the value and
 * raises PropertyChanged only when it differs from the old one, so bindings refresh without
 * redundant events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Alrerel.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Success { get; set; }

        /// <summary>
        /// Newtonsoft skips this property both when writing and when reading JSON, so it exists
        /// only on the client object.
        /// </summary>
        [JsonIgnore]
        public bool LimitReached { get; set; }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
