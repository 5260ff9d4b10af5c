/*
 * Reader variants numbered apart from CardReaderType; value 4 names a different reader in each.
 * The application's menu and settings name the same six readers by their connection; those names
 * follow the first six.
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
        SportIdent4800 = 6,
        Sport9600Com = Emit250,
        SI6EmitCom = EmitMtr,
        Sport38400Com = EmitEmitagEcu,
        Sport19200Com = EmitEScan,
        SportIdent38kCom = SportIdent38400,
        SportIdent4kCom = SportIdent4800,
        Dibicon = Emit250,
        Emiit = EmitMtr,
        EmiTagProX = EmitEmitagEcu,
        EmiTagS = EmitEScan
    }
}
