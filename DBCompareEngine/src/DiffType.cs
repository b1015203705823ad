/*
 * Kinds of change a comparison script can describe: update, create or drop.
 */
namespace DBCompareEngine
{
    public enum DiffType
    {
        Update,
        Create,
        Drop
    }
}
