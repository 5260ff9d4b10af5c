/*
 * Saves the loaded competition to its file in the background once created; events drive it.
 */
namespace EResultsLite.Services.Interfaces;
public interface IWorkplaceSaver
{
}
