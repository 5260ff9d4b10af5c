/*
 * Reader variants numbered apart from CardReaderType; value 4 names a different reader in each.
 */
namespace EResults.CardDataManagement.DataParser
{
    public enum CardReaderTypeUi
    {
        Emit250 = 1,
        EmitMtr = 2,
        EmitEmitagEcu = 3,
        EmitEScan = 4,
        SportIdent38400 = 5,
        SportIdent4800 = 6
    }
}
