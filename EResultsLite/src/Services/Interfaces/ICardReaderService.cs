/*
 * Tries a connection to a card reader and resets it.
 */
namespace EResultsLite.Services.Interfaces;
public interface ICardReaderService
{
    void TryConnect();
    void Reset();
}
