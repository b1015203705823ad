/*
 * Reports HRESULT success by sign: zero or above succeeds, and any negative value fails.
 */
namespace SpindleBA
{
    class Hresult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
