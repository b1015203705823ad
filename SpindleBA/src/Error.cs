/*
 * Names Windows error code 1223 as a user cancellation.
 */
namespace SpindleBA
{
    public enum Error
    {
        /// <summary>ERROR_INSTALL_USEREXIT</summary>
        UserCancelled = 1223,
    }
}
