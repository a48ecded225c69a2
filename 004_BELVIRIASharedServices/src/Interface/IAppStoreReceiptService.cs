/*
 * Declares three members: reading a receipt string, checking its validity, and exiting.
 */
namespace BELVIRIA.Shared.Services.Interface;

public interface IAppStoreReceiptService
{
    string GetAppStoreReceipt();
    bool IsAppStoreReceiptValid();
    void ExitwithCode173();
}
