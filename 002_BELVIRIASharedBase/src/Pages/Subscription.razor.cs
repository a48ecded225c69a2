/*
 * Blazor page at /subscription that buys a subscription through in-app purchase and then watches
 * until the group membership for the current product becomes active. On load it checks membership
 * once, and fetches the product details only if that check has not already found an active
 * membership. Subscribe validates the form, runs the purchase, starts a polling timer, and on
 * success sends the store receipt to the server. Startup and the timer share the same membership
 * check, which, once active, reads the stored ticket, stops the timer and re-renders.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Pages
{
    [Route("/subscription")]
    public partial class Subscription : IDisposable
    {
        [Inject] private IAppStoreReceiptService _receiptService { get; set; }
        [Inject] private ISystemAPI _systemAPI { get; set; }
        [Inject] private NavigationManager _nav { get; set; }
        [Inject] private IHttpClient _ihttp {get;set;}
        [Inject] private IiAPservice _iapService { get; set; }
        private bool result = false;
        private bool issubmitting;
        private GroupMember GroupMember;
        private string status = string.Empty;
        private string ticket;
        private Goods goods;
        [CascadingParameter] private MainTemplete mainTemplete { get; set; }
        public bool IsAgree { get; set; }
        public MudForm form; 
        protected override async Task OnInitializedAsync()
        {
            // Started without await and with a null state, so GroupMember may still be null at the
            // check below, and product details then load anyway.
            WatchSubsucriptionAsync(null);

            if (GroupMember != null && GroupMember.IsActive)
            {
                return;
            }
            // CurrentProductId comes from the cascading template, so a parent must supply
            // mainTemplete.
            var productDetail = await _iapService.GetProductDetail(Convert.ToInt32(mainTemplete.CurrentProductId));
            goods = productDetail;
        }

        private System.Threading.Timer timer;
        private async void WatchSubsucriptionAsync(object? state)
        {
            var member = await _iapService.GetGroupMemberAsync(Convert.ToInt32(mainTemplete.CurrentProductId));
            GroupMember= member;
            if (GroupMember != null && GroupMember.IsActive)
            {
                ticket = await _systemAPI.GetSecureStorageAsync("ticket");
                (state as Timer)?.Dispose();
                timer?.Dispose();
                await InvokeAsync(StateHasChanged);
            } 
        }

        private bool ValidForm()
        {
            // Validate runs first so IsValid reflects current input; a missing form counts as
            // invalid.
            form?.Validate();  
            return form?.IsValid ?? false;
        }

        public void Dispose()
        {
            timer?.Dispose();
        }

        async Task Subscribe()
        {
            if (!ValidForm())
            {
                return;
            }
            // The helper gets a setter for issubmitting and is disposed when Subscribe returns.
            using var _ = new MyDisposableService(v => issubmitting = v);
            status = "正在发起订阅...";

            result = await _iapService.PurchaseSubscriptionAsync("com.evteria.belviria.subscription");
            // Polling starts whether or not the purchase reported success, checking every second
            // until the membership is active; a later click replaces the timer of an earlier one.
            timer?.Dispose();
            timer = new System.Threading.Timer(WatchSubsucriptionAsync);
            timer.Change(1000, 1000);
            status = result ? "订阅成功！" : "订阅失败或取消";
            if (result)
            {
                try
                {
                    var Inapp_preview = _receiptService.GetAppStoreReceipt();

                    //更新订阅
                    var exoStatus = await _ihttp.PutAsync<string>("api/ProcessPaymentOrder", Inapp_preview ?? " ");
                    // Only an explicit failure changes the status; a null response or a thrown
                    // exception leaves the success message.
                    if (exoStatus?.IsSuccess == false)
                    {
                        status = "订阅成功，但更新订单状态失败，请等待后台处理。";
                    }
                }
                catch { }
            }
        }
    }
}
