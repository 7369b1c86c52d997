/*
 * Reasons an ad request or show can fail, handed to failure callbacks.
 */
namespace Advertisement
{
    public enum AdError
    {
        NoAd,
        NativeError,
        RequestTimeout,
        CompletionTimeout,
        VideoInterrupted
    }
}
