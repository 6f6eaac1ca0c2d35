/*
 * Each public setter hands a lambda to Run, which applies it to this same builder instance and
 * returns the builder. Every call overwrites one configuration field on the builder itself. The
 * public methods return void and discard Run's result.
 */
namespace BraroNia.Services.Accounts {
	using System;
	using CoreKit;
	using CoreKit.Config;
    
    public partial class AccountSdkConfigBuilder {

		public void UsePasswordAuthAccountType(PasswordAuthAccountType accountType)
		{
			Run(c => c.passwordAuthAccountType = accountType);
		}

		public void DisableProfileFieldByPasswordAccountType(PasswordAuthAccountType accountType)
		{
			Run(c => c.disableProfileFieldByPasswordAuthAccountType = accountType);
		}

		public void UseComplexPasswordCheck(bool useComplexPasswordCheck)
		{
			Run(c => c.useComplexPasswordCheck = useComplexPasswordCheck);
		}
		
		// 此开放方法，方便后续对配置的修改
		private AccountSdkConfigBuilder Run(Action<AccountSdkConfigBuilder> x)
		{
			x(this);
			return this;
		}
    }
}
