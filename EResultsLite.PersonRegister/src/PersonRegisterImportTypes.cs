/*
 * Names the two import sources a person register import can come from. The application spells
 * them in other ways too; those names are other names of the same two values.
 */
namespace EResultsLite.PersonRegister
{

    public enum PersonRegisterImportTypes
    {
        EResultsLiteCsv,
        Irma,
        LITE_CSV = EResultsLiteCsv,
        Excel = EResultsLiteCsv,
        IRMA = Irma,
        SSLIrma = Irma
    }
}
