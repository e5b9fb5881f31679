using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CaptchaWebControl.Tests
{
	/// <summary>
	/// What the example page answered to one request.
	/// </summary>
	[Serializable]
	public class PageResult
	{
		public string Html;
		/// <summary>The form's hidden fields, url-encoded, as a postback sends them back.</summary>
		public string HiddenFields;
		/// <summary>The code the control stored in the session for this response.</summary>
		public string Code;
		public string[] SessionCodes;
		public bool IsCaptchaValidated;
		public string ErrorMessage;
		public string Result;
	}

	/// <summary>
	/// A browser's side of the example page, living in an ASP.NET application domain made from a copy
	/// of example/: it runs Default.aspx through the page lifecycle, keeping one session across
	/// requests so a test can read the code the control stored.
	/// </summary>
	public class Browser : MarshalByRefObject
	{
		readonly SessionStateItemCollection _session = new SessionStateItemCollection();

		/// <summary>
		/// Makes a new application domain for the example page and a browser in it.
		/// </summary>
		public static Browser Open()
		{
			var here = AppDomain.CurrentDomain.BaseDirectory;
			var app = Path.Combine(here, "app");
			Directory.CreateDirectory(Path.Combine(app, "bin"));
			foreach (var dll in Directory.GetFiles(here, "*.dll"))
				File.Copy(dll, Path.Combine(app, "bin", Path.GetFileName(dll)), true);
			foreach (var file in Directory.GetFiles(Path.Combine(here, "example")))
				File.Copy(file, Path.Combine(app, Path.GetFileName(file)), true);
			return (Browser)ApplicationHost.CreateApplicationHost(typeof(Browser), "/", app);
		}

		public PageResult Get(Action<CaptchaControl> setUp = null)
		{
			return Request(null, setUp);
		}

		/// <summary>
		/// Posts the page <paramref name="from"/> back with the answer typed (a null answer leaves the
		/// field out) and the submit button.
		/// </summary>
		public PageResult Post(PageResult from, string answer, Action<CaptchaControl> setUp = null)
		{
			return Request(from.HiddenFields + (answer == null ? "" : "&Captcha=" + HttpUtility.UrlEncode(answer)) + "&Submit=Submit", setUp);
		}

		PageResult Request(string form, Action<CaptchaControl> setUp)
		{
			var output = new StringWriter();
			var context = HttpContext.Current = new HttpContext(new FormRequest(form, output));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("session", _session,
				new HttpStaticObjectsCollection(), 20, false, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			var page = (Page)PageParser.GetCompiledPageInstance("~/Default.aspx", HttpRuntime.AppDomainAppPath + "Default.aspx", context);
			CaptchaControl captcha = null;
			page.Init += delegate
			{
				captcha = (CaptchaControl)page.FindControl("Captcha");
				if (setUp != null)
					setUp(captcha);
			};
			var keysBefore = _session.Keys.Cast<string>().ToList();

			page.ProcessRequest(context);
			context.Response.Flush();

			var html = output.ToString();
			var newKey = _session.Keys.Cast<string>().FirstOrDefault(key => !keysBefore.Contains(key));
			return new PageResult
			{
				Html = html,
				HiddenFields = string.Join("&", Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\"[^>]* value=\"([^\"]*)\"")
					.Cast<Match>()
					.Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)))),
				Code = newKey == null ? null : (string)_session[newKey],
				SessionCodes = _session.Keys.Cast<string>().Select(key => (string)_session[key]).ToArray(),
				IsCaptchaValidated = captcha.IsCaptchaValidated,
				ErrorMessage = captcha.ErrorMessage,
				Result = ((Label)page.FindControl("Result")).Text
			};
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// A request for Default.aspx: a GET, or a POST of a url-encoded form.
		/// </summary>
		class FormRequest : SimpleWorkerRequest
		{
			readonly byte[] _body;

			public FormRequest(string form, TextWriter output) : base("Default.aspx", null, output)
			{
				_body = form == null ? null : Encoding.UTF8.GetBytes(form);
			}

			public override string GetHttpVerbName()
			{
				return _body == null ? "GET" : "POST";
			}

			public override string GetKnownRequestHeader(int index)
			{
				if (_body != null && index == HeaderContentType)
					return "application/x-www-form-urlencoded";
				if (_body != null && index == HeaderContentLength)
					return _body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return _body;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return true;
			}
		}
	}
}
