/*
 * Pairs an Enabled flag, false by default, with a return message.
 */
namespace CYRINO.CORE.Entities
{
    public class SecurityCheckResult
    {
        public bool Enabled { get; set; }

        public string ReturnMessage { get; set; }
    }
}
