/*
 * Holds two string values, Extra and State, with no behaviour.
 */
namespace BraroNia.Services.Accounts
{
    public class LogOffExtra
    {
        public string Extra { get; set; }
        public string State { get; set; }
    }
}
