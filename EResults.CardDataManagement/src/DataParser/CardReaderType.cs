/*
 * Card reader kinds that the parser and result reader factories switch on. The application names
 * the same four kinds in other ways too; those names follow the first four.
 */
namespace EResults.CardDataManagement.DataParser
{
    public enum CardReaderType
    {
        Emit250 = 1,
        EmitMtr = 2,
        EmitEmitag = 3,
        SportIdent = 4,
        EmitFinish = Emit250,
        Dibicon = Emit250,
        Si6 = EmitMtr,
        EmiIt = EmitMtr,
        SportStart = EmitEmitag,
        EmitTag = EmitEmitag,
        SportIdCard = SportIdent,
        SportIdentAir = SportIdent,
        Pcard = SportIdent,
    }
}
