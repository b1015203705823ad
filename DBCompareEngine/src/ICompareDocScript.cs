/*
 * Contract for a named script that creates lines and reports a size.
 */
namespace DBCompareEngine
{
    public interface ICompareDocScript
    {
        ICompareDocLine AddLine();

        int DocSize { get; }

        void SetName(string name);
    }
}
