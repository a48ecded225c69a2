/*
 * Five message kinds, numbered from system = 0.
 */
namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public enum MessageType
{
    system, pay, warning, success, error
}
