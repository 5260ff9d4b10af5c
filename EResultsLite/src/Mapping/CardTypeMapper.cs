/*
 * Converts between three card reader enumerations: the UI choice, the parser's reader type, and
 * the result type stored with a result. ResultTypeToReaderType and CardReaderTypeToResultType are
 * inverses over the same four pairs, so a value round-trips through both.
 */
using EResults.CardDataManagement.DataParser;
using EResultsLite.Common.Model;
using System;

namespace EResultsLite.Mapping
{
    public static class CardTypeMapper
    {
        public static CardReaderType UiCardReaderTypeToCardReaderType(CardReaderTypeUi type)
        {
            switch (type)
            {
                case CardReaderTypeUi.Emit250:
                    return CardReaderType.Emit250;
                // Both EmiTag UI models share one reader type, so the UI choice cannot be
                // recovered from the mapped value.
                case CardReaderTypeUi.EmitEmitagEcu:
                case CardReaderTypeUi.EmitEScan:
                    return CardReaderType.EmitEmitag;
                case CardReaderTypeUi.EmitMtr:
                    return CardReaderType.EmitMtr;
                // Any other UI value maps to SportIdent rather than failing.
                default:
                    {
                        return CardReaderType.SportIdent;
                    }
            }
        }

        public static CardReaderType ResultTypeToReaderType(Result.ResultType type)
        {
            switch (type)
            {
                case Result.ResultType.Pcard:
                    return CardReaderType.Emit250;
                case Result.ResultType.ManualSport:
                    return CardReaderType.EmitMtr;
                case Result.ResultType.ManualEmit:
                    return CardReaderType.EmitEmitag;
                case Result.ResultType.Pcard64:
                    return CardReaderType.SportIdent;
                // Result types outside these four pairs, such as None, throw.
                default:
                    throw new Exception("Invalid result type");
            }
        }

        public static Result.ResultType CardReaderTypeToResultType(CardReaderType? cardType)
        {
            // A null reader type maps to None, the one value that ResultTypeToReaderType rejects;
            // an unlisted non-null value throws ArgumentException after the switch.
            if (cardType is null)
            {
                return Result.ResultType.None;
            }

            switch (cardType)
            {
                case CardReaderType.Emit250:
                    return Result.ResultType.Pcard;
                case CardReaderType.EmitMtr:
                    return Result.ResultType.ManualSport;
                case CardReaderType.EmitEmitag:
                    return Result.ResultType.ManualEmit;
                case CardReaderType.SportIdent:
                    return Result.ResultType.Pcard64;
            }

            throw new ArgumentException("invalid cardType");
        }
    }
}
