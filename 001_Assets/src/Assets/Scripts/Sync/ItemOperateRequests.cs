// The Sync files import these SDK names for their statics; none of their members are used.
namespace BraroNia.ChillyService.Api { }
namespace BraroNia.Services.VirtualItem.V1 { }

/// 批量物品操作消息（RequestQueue / RequestRecord / RequestSyncProcessor 以 using static 引入）
public static class ItemOperateRequests
{
    public static class Types
    {
    }
}
