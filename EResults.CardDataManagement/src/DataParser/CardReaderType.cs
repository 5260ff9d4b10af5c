/*
 * Card reader kinds that the parser and result reader factories switch on.
 */
namespace EResults.CardDataManagement.DataParser
{
    public enum CardReaderType
    {
        Emit250 = 1,
        EmitMtr = 2,
        EmitEmitag = 3,
        SportIdent = 4,
    }
}
