/*
 * Root builder contract that adds scripts and renders the whole document as text.
 */
namespace DBCompareEngine
{
    public interface ICompareDocGenerator
    {
        ICompareDocScript AddScript(string scriptType, DiffType diffType);

        string Generate();
    }
}
