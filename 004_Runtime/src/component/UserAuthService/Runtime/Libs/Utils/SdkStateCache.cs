/*
 * Holds the current User and Session; the properties read and write their backing fields directly,
 * with no checks or notifications.
 */
using BraroNia.Services.Accounts.Sdk;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Utils
{
	[Preserve]
	public class SdkStateCache
	{
		private User user;
		private Session session;
		
		[Preserve]
        public User User
		{
			get => user;
			set => user = value;
		}

		[Preserve]
		public Session Session
		{
			get => session;
			set => session = value;
		}

        public SdkStateCache() { }
	}
}
