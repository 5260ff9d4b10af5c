/*
 * Factory that builds an IResultsWriter from the given result write settings.
 */
using EResultsLite.DTO;
namespace EResultsLite.ResultWriters;
public interface ICreateResultsWriters
{
    IResultsWriter Create(ResultWriteSettings settings);
}
