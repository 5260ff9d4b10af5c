/*
 * Names the two import sources a person register import can come from.
 */
namespace EResultsLite.PersonRegister
{

    public enum PersonRegisterImportTypes
    {
        EResultsLiteCsv,
        Irma
    }
}
