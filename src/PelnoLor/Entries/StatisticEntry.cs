/*
 * The data row of a StatisticItem in the career dialog; StatisticItem holds one in a field and
 * reads nothing from it.
 */
namespace PelnoLor.Entries
{
    public class StatisticEntry
    {
    }
}
