/*
 * Maps a confirmation email address to a web page for its mailbox. Domains listed in emailUrlData
 * get their fixed inbox page; any other domain gets searchUrl with the domain appended.
 */
using System;
using System.Collections.Generic;

namespace BraroNia.Services.Accounts.Utils
{
    public static class EmailUtil
    {
        public static string searchUrl = "https://www.google.com/search?q=mx+google.com+site:";
        public static Dictionary<string, string> emailUrlData = new Dictionary<string, string>
		{
			{
				"qq.com",
				"https://mail.qq.com/"
			},
			{
				"163.com",
				"https://mail.163.com/"
			},
			{
				"sina.com",
				"http://mail.sina.com.cn/"
			},
			{
				"gmail.com",
				"https://accounts.google.com/AccountChooser/signinchooser?continue=https://mail.google.com/mail/&service=mail&flowName=GlifWebSignIn&flowEntry=AccountChooser"
			},
			{
				"hotmail.com",
				"https://outlook.live.com/"
			},
			{
				"sohu.com",
				"http://mail.sohu.com/fe/#/home"
			}
		};

		public static string GetEmailMainUrl(string confirmEmail)
		{
			// Takes the text between the first and second '@'; an address without '@' throws
			// IndexOutOfRangeException. The dictionary lookup is case-sensitive, so an upper-case
			// domain falls through to the search link.
			string domain = confirmEmail.Split(Convert.ToChar("@"))[1];
			if (emailUrlData.ContainsKey(domain))
			{
				return emailUrlData[domain];
			}

			return searchUrl + domain;
		}
	}
}
