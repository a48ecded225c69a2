// Stand-in for the app store's receipt service: there is no receipt here, so none is valid.
using BELVIRIA.Shared.Services.Interface;

namespace Stubs.Billing;

public class StubReceiptService : IAppStoreReceiptService
{
    public string GetAppStoreReceipt() => string.Empty;

    public bool IsAppStoreReceiptValid() => false;

    public void ExitwithCode173()
    {
    }
}
