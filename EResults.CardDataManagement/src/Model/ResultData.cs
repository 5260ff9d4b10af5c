/*
 * Carries one card's result: its number, time, order check outcome and matched control count.
 */
namespace EResults.CardDataManagement.Model
{
    public class ResultData
    {
        public int CardNo { get; set; }
        public int ResultTime { get; set; }

        public bool CorrectPunches { get; set; }
        public int CorrectPunchesCount { get; set; }
    }
}
