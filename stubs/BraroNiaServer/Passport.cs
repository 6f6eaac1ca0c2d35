// Stands in for the BraroNia passport's account routes besides sign-in: binding a phone or an e-mail (with the code
// auth/sms/send issued to it, kept in SentCodes as the player's inbox would) and the request to delete an account.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BraroNiaServer
{
    public partial class Server
    {
        /// <summary>Phones and e-mails bound to a user (bindType, account), in order.</summary>
        public readonly List<(long user, string type, string account)> Bindings = new List<(long, string, string)>();
        /// <summary>The users who asked for their account to be deleted.</summary>
        public readonly List<long> DeletionRequests = new List<long>();

        private object PassportRoute(string route, JToken body, NameValueLike h)
        {
            var a = User(h, new { error = "Unauthenticated", detail = "sign in first" });
            if (route == "auth/bind")
            {
                // credential: "account\npassword"; a guest signs in with the bound account and that password from then on.
                var credential = ((string)body["credential"] ?? "").Split('\n');
                var account = Norm(credential[0]);
                if (_byName.TryGetValue(account, out var holder) && holder != a)
                    throw new HttpError(409, new { error = "AlreadyExists", detail = "account taken" });
                UseCode(account, body["code"]);
                _byName[account] = a;
                if (a.Password == null) (a.Name, a.Password) = (account, credential.Length > 1 ? credential[1] : "");
                Bindings.Add((a.UserId, (string)body["bindType"], account));
                return new { };
            }

            if (route == $"api/users/{a.UserId}/deletion")
            {
                DeletionRequests.Add(a.UserId);
                return new { state = "requested" };
            }

            throw new HttpError(404, new { error = "NotFound", detail = "no route " + route });
        }
    }
}
