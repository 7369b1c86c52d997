/// <summary>
/// Exposes a static RequestReview that callers can invoke without an instance.
/// </summary>
public class NativeReviewRequest
{
    public static void RequestReview()
    {
    }
}
