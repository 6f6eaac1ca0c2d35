using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum BindErrorKind
    {
        AlreadyExists = 0,
        NotFound = 1,
        Unauthenticated = 2,
        InvalidArgument = 3,
        UnExpected = 4,
    }

}
