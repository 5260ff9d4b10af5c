/*
 * One card record entry: its control code as text and its stored time value.
 */
namespace EResults.CardDataManagement.Model
{
    public class Punch
    {
        public string Code { get; set; }

        public int Time { get; set; }
    }
}
