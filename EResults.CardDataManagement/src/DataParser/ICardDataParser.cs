/*
 * Contract for turning one raw card record string into CardData.
 */
using EResults.CardDataManagement.Model;

namespace EResults.CardDataManagement.DataParser
{
    public interface ICardDataParser
    {
        CardData Parse(string cardRawData);
    }
}
