/*
 * Picks the parser for a card reader type. The Emitag and SportIdent parsers reuse
 * Emit250DataParser's field layout and differ only in the CardType they stamp. EmitMtr or any
 * other value throws NotImplementedException.
 */
using System;

namespace EResults.CardDataManagement.DataParser
{
    public static class CardDataParserFactory
    {
        public static ICardDataParser CreateParser(CardReaderType type)
        {
            switch (type)
            {
                case CardReaderType.Emit250:
                    return new Emit250DataParser();
                case CardReaderType.EmitEmitag:
                    return new EmitagDataParser();
                case CardReaderType.SportIdent:
                    return new SportIdentDataParser();
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
