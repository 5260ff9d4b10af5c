/*
 * Card reader configuration: lists COM ports asynchronously, sets and reads the selected port and
 * reader type, and gives the card log file path.
 */
using EResults.CardDataManagement.DataParser;
using EResults.UtilityClasses;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface ICardReaderSettingsService
{
    Task<IEnumerable<ComPort>> GetAllComPortsAsync();
    /// <summary>
    /// Returns the selected port as a short number, while SetComPort takes a ComPort object.
    /// </summary>
    short GetSelectedComPort();
    CardReaderTypeUi GetSelectedCardReaderType();
    void SetCardReaderType(CardReaderTypeUi type);
    void SetComPort(ComPort comPort);
    string GetCardLogFilePath();
}
