namespace BraroNia.MailService.V1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum MailErrCode {
        
        Ok = 0,
        
        PartialOk = 1,
        
        Failed = 2,

        Succeed = Ok,

        PartialSucceed = PartialOk,
    }
}
