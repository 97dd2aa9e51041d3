/*
 * Carries one navigation request: a route path plus optional parameters, stack-reset and
 * presentation flags, and an optional view model.
 */
using System.Collections.Generic;

namespace Alrerel.Actions
{
    public class NavigateAction
    {
        public NavigateAction(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Dictionary<string, object> Parameters { get; set; }

        public bool ResetStack { get; set; }

        public bool ResetDetail { get; set; }

        public bool SetNavigation { get; set; }

        public bool Modal { get; set; }

        /// <summary>
        /// Animation is on unless turned off; every other flag starts false.
        /// </summary>
        public bool Animate { get; set; } = true;

        public bool DarkNav { get; set; }

        public object ViewModel { get; set; }
    }
}
