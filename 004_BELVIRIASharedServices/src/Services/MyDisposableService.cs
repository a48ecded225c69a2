/*
 * Brackets a scope with one callback: the constructor calls it with true right away, and Dispose
 * calls it with false.
 */
namespace BELVIRIA.Shared.Services.Services;

public class MyDisposableService:IDisposable
{
    readonly Action<bool> _callback;
    public MyDisposableService(Action<bool> callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        _callback = callback;
        _callback(true);
    }

    public void Dispose() => _callback(false);


}
