/*
 * Contract for a line that creates and returns new diff entries.
 */
namespace DBCompareEngine
{
    public interface ICompareDocLine
    {
        ICompareDocDiff AddDiff();
    }
}
