/*
 * Parses Emitag records exactly as Emit250 records, only tagging them EmitEmitag.
 */
namespace EResults.CardDataManagement.DataParser
{
    public class EmitagDataParser : Emit250DataParser
    {
        protected override CardReaderType GetCardReaderType()
        {
            return CardReaderType.EmitEmitag;
        }
    }
}
