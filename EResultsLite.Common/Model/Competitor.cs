/*
 * Competitor classification; the numbering matches the person register's stored person type.
 */
namespace EResultsLite.Common.Model.Competitor
{
    public enum Type
    {
        Unknown,
        Boy,
        Girl,
        Man,
        Woman
    }
}
