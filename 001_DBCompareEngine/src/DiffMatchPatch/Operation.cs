namespace DiffMatchPatch
{
    /// <summary>
    /// Basic text edit kinds; EQUAL marks unchanged text.
    /// </summary>
    public enum Operation { DELETE, INSERT, EQUAL }
}
