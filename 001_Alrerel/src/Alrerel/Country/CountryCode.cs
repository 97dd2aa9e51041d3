/*
 * Holds one country's name, code and dialing prefix with two display strings; code "US" and
 * dial_code "+1" give shortDisplay "(US) +1".
 */
namespace Alrerel.Country
{
    ///<Summary>
    /// Class to define country-code item
    ///</Summary>
    public class CountryCode
    {
        public string dial_code {get;set;}
        public string code {get;set;}
        public string name {get;set;}
        public string shortDisplay
        {
            get{return "(" + code + ") " + dial_code; }
        }
        public string display { get { return name + " (" + dial_code + ")"; } }
    }
}
