/*
 * Host-side contract that command handlers use to open and read documents, get the current word
 * and connection string, and show messages.
 */
namespace SpindleSSMSAddInCore
{
    public interface IAddInWrapper
    {
        IDocumentWrapper CreateDocument();

        IDocumentWrapper CurrentDocument();

        string ConnectionString { get; }

        void ShowInfo(string text);

        string AppName { get; }
    }

    public interface IDocumentWrapper
    {
        string Text { get; set; }

        string CurrentWord { get; }
    }
}
