/*
 * Contract for one diff entry that sets an operation and its value.
 */
namespace DBCompareEngine
{
    public interface ICompareDocDiff
    {
        void SetOperation(string operation, string value);
    }
}
