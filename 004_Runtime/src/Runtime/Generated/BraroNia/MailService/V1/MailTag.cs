namespace BraroNia.MailService.V1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum MailTag {
        
        DeleteWhenNotMatchFilterOrExpired = 0,
        
        DeleteWhenExpired = 1,
        
        DeleteNever = 2,
    }
}
