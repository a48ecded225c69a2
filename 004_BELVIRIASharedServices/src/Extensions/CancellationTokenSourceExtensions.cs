/*
 * Cancels and disposes the given token source if there is one, then returns a new source for the
 * caller to use instead.
 */
namespace BELVIRIA.Shared.Services.Extensions;
public static class CancellationTokenSourceExtensions
{
    public static CancellationTokenSource? HandleCancelToken(this CancellationTokenSource cts)
    {
        if (cts != null)
        {
            if (!cts.IsCancellationRequested)
                cts.Cancel();
            cts.Dispose();
        }
        // A fresh source comes back even when cts is null.
        return new CancellationTokenSource();
    }

}
