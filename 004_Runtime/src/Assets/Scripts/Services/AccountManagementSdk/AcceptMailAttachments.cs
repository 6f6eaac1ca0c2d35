namespace BraroNia.Services.Accounts.Features {
    using BraroNia.MailService.V1;
    using Core;
    using Core.Tools;

    /// <summary>
    /// 领取奖励的返回响应
    /// </summary>
    public class AcceptMailAttachments : Result<AcceptAttachmentsResponse, AcceptMailAttachmentsError> { }
    
    
    public class AcceptMailAttachmentsError
    {
        /// <summary>
        /// 原始错误信息
        /// </summary>
        public string RawMessage { get; set; }
        
        // RPC error code，可能是以下错误码，具体看rpc文档
        // 10000 -> 参数校验
        // 10002 -> 服务错误
        // 10003 -> 领取失败，请稍后再试(服务器内部错误导致)
        // 20100 -> 该邮件未找到
        // 20101 -> 身份ID没找到
        // 20102 -> 邮件没有附件奖励
        // 20103 -> 邮件已被领取
        // 20104 -> 已删除邮件
        // 20999 -> 附件信息被更改，请联系客服
        public int StatusCode { get; set; }
    }
}
