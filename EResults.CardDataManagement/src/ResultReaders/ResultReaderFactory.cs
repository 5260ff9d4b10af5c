/*
 * Maps a card reader type to a result reader. Emit250, EmitEmitag and SportIdent all share
 * Emit250ResultReader.
 */
using EResults.CardDataManagement.DataParser;

namespace EResults.CardDataManagement.ResultReaders
{
    public static class ResultReaderFactory
    {
        public static IResultReader Create(CardReaderType cardDataType)
        {
            switch (cardDataType)
            {
                case CardReaderType.Emit250:
                case CardReaderType.EmitEmitag:
                case CardReaderType.SportIdent:
                    return new Emit250ResultReader();

                // EmitMtr and any value outside the enum throw NotImplementedException here.
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
