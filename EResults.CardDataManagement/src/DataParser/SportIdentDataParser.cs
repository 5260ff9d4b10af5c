/*
 * Parses SportIdent records exactly as Emit250 records, only tagging them SportIdent.
 */
namespace EResults.CardDataManagement.DataParser
{
    public class SportIdentDataParser : Emit250DataParser
    {
        protected override CardReaderType GetCardReaderType()
        {
            return CardReaderType.SportIdent;
        }
    }
}
