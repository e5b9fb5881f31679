/*
 * Tests the captcha control end to end through Browser, which runs the example page in its own
 * application domain: a GET renders the control, and a post sends the returned hidden fields back
 * with an answer. Rendering is checked in the HTML, stored codes through Code and SessionCodes,
 * and the verdict through IsCaptchaValidated, ErrorMessage and the page's Result label. Tests that
 * post reuse one Browser so the session carries the stored code from the GET into the postback.
 * The Image helper decodes the embedded JPEG so a test can inspect the drawn picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Xunit;

namespace CaptchaWebControl.Tests
{
	/// <summary>
	/// Each test drives the example page (example/Default.aspx) the way a browser does: a GET, then
	/// postbacks of the form it got.
	/// </summary>
	public class CaptchaControlTests
	{
		/// <summary>
		/// Exact message texts the tests expect, compared with ErrorMessage or searched for inside
		/// &lt;li&gt; items of the rendered summary.
		/// </summary>
		const string Mismatch = "The code you typed does not match the code in the image.";
		const string Expired = "The code you typed has expired";

		#region Jobs

		[Fact]
		public void GetShowsTheCodeAsAnImageWithATextBox()
		{
			var page = Browser.Open().Get();

			// By default the code is 5 to 7 uppercase hex characters, and its length also sets the
			// text box's size and maxlength, as checked below.
			Assert.Matches("^[0-9A-F]{5,7}$", page.Code);
			var length = page.Code.Length;
			Assert.Matches("<div>\\s*<span id=\"captchaImage\" style=\"margin:5px;float:left;\"><img src=\"data:image/Jpeg;base64,", page.Html);
			Assert.Contains("width=\"150\" height=\"40\" /></span><span id=\"captchaInput\" style=\"margin:5px;float:left;\">Enter text below :<br />"
				+ "<input name=\"Captcha\" type=\"text\" size=\"" + length + "\" maxlength=\"" + length + "\" value=\"\" /></span>", page.Html);

			// Every character is drawn in its own slot of the image: a slot left blank means a
			// character was lost. The last row and column stay outside the white background.
			using (var image = Image(page))
			{
				// Example: the 150-pixel image with a 7-character code gives 21-pixel slots, so
				// character 2 is sought in columns 42 to 62; integer division leaves the last 3
				// columns unchecked.
				var slot = image.Width / length;
				for (var i = 0; i < length; i++)
				{
					var dark = 0;
					for (var x = i * slot; x < (i + 1) * slot && x < image.Width - 1; x++)
						for (var y = 0; y < image.Height - 1; y++)
							if (image.GetPixel(x, y).GetBrightness() < 0.5)
								dark++;
					Assert.True(dark > 20, "character " + i + " of " + page.Code + " is not drawn");
				}
			}
		}

		[Fact]
		public void PostbackChecksTheAnswer()
		{
			var browser = Browser.Open();
			var first = browser.Get();

			// The right answer passes and its code leaves the session, so it cannot be used twice.
			var passed = browser.Post(first, first.Code);

			Assert.True(passed.IsCaptchaValidated);
			Assert.Equal(string.Empty, passed.ErrorMessage);
			Assert.Equal("The captcha passed.", passed.Result);
			Assert.DoesNotContain("<li>", passed.Html);
			Assert.DoesNotContain(first.Code, passed.SessionCodes);

			// Each failing case starts from a fresh GET so it has its own code, not the one just
			// consumed.
			var failed = browser.Post(browser.Get(), "WRONG");

			Assert.False(failed.IsCaptchaValidated);
			Assert.Equal("The captcha failed.", failed.Result);
			Assert.Contains("<li>" + Mismatch + "</li>", failed.Html);

			// A null answer omits the Captcha field entirely, which yields the same mismatch
			// message as a wrong answer.
			var leftOut = browser.Post(browser.Get(), null);

			Assert.Equal("The captcha failed.", leftOut.Result);
			Assert.Equal(Mismatch, leftOut.ErrorMessage);
		}

		[Fact]
		public void StyleAndSizeGoIntoTheMarkupAndTheImage()
		{
			// Browser runs setUp in the page's Init handler, so these settings apply before the
			// control renders.
			var page = Browser.Open().Get(captcha =>
			{
				captcha.CssClass = "captcha";
				captcha.BorderWidth = Unit.Pixel(2);
				captcha.BorderStyle = BorderStyle.Solid;
				captcha.BorderColor = Color.Red;
				captcha.BackColor = Color.FromArgb(0x33, 0x66, 0x99);
				captcha.ForeColor = Color.White;
				captcha.Font.Bold = true;
				captcha.Font.Size = FontUnit.Point(12);
				captcha.Font.Names = new[] { "Verdana", "Arial" };
				captcha.Width = Unit.Pixel(300);
				captcha.Height = Unit.Pixel(80);
				captcha.CaptchaImageCSS = "image";
				captcha.CaptchaMessageCSS = "message";
				captcha.CaptchaInputCSS = "input";
				captcha.CaptchaImageWidth = 200;
				captcha.CaptchaImageHeight = 50;
				captcha.FontList = new List<string> { "DejaVu Serif" };
			});

			// Contains matches the exact attribute string, so the order of the style properties
			// matters here.
			Assert.Contains("<div class=\"captcha\" style=\"border-width:2px;border-style:Solid;border-color:Red;background-color:#336699;color:White;"
				+ "font-weight:bold;font-size:12pt;font-family:Verdana,Arial;height:80px;width:300px;\">", page.Html);
			// With CSS classes set, the spans carry the class instead of the default inline style;
			// CaptchaMessageCSS lands on the captchaInput span and CaptchaInputCSS on the text
			// box.
			Assert.Contains("<span id=\"captchaImage\" class=\"image\"><img ", page.Html);
			Assert.Contains("width=\"200\" height=\"50\" /></span><span id=\"captchaInput\" class=\"message\">", page.Html);
			Assert.Contains("value=\"\" class=\"input\" />", page.Html);
			// The bitmap follows CaptchaImageWidth and CaptchaImageHeight, not the control's own
			// 300 by 80 size.
			using (var image = Image(page))
				Assert.Equal(new Size(200, 50), image.Size);
		}

		#endregion

		#region Rules

		[Fact]
		public void AWrongAnswerUsesTheCodeUp()
		{
			var browser = Browser.Open();
			var first = browser.Get();

			Assert.Equal(Mismatch, browser.Post(first, "WRONG").ErrorMessage);

			// The wrong answer already consumed the code, so replaying the first page's fields
			// with the right code reports expiry instead of passing.
			var replayed = browser.Post(first, first.Code);
			Assert.False(replayed.IsCaptchaValidated);
			Assert.Contains("<li>" + Expired + "</li>", replayed.Html);
		}

		[Fact]
		public void TheAnswerIsComparedWithoutCase()
		{
			var browser = Browser.Open();
			PageResult first;
			// A code of digits only reads the same in any case, so GETs repeat until the code
			// holds a letter and the lowercased answer really differs.
			do
				first = browser.Get();
			while (!Regex.IsMatch(first.Code, "[A-F]"));

			Assert.True(browser.Post(first, first.Code.ToLowerInvariant()).IsCaptchaValidated);
		}

		[Fact]
		public void AHiddenOrDisabledControlPassesAndLeavesItsCode()
		{
			// setUp is applied only on the postback, so the GET still renders and stores a code;
			// each case opens its own Browser so the session holds only that case's code.
			foreach (var setUp in new Action<CaptchaControl>[] { captcha => captcha.Visible = false, captcha => captcha.Enabled = false })
			{
				var browser = Browser.Open();
				var first = browser.Get();

				var page = browser.Post(first, "WRONG", setUp);

				Assert.True(page.IsCaptchaValidated);
				Assert.Equal("The captcha passed.", page.Result);
				Assert.Contains(first.Code, page.SessionCodes);
			}
		}

		[Fact]
		public void LengthsAndFontListOutOfRangeThrow()
		{
			// The setters throw right away on a bare control, with no page or session.
			var captcha = new CaptchaControl();

			Assert.Throws<ArgumentOutOfRangeException>(() => captcha.CaptchaTextMinLength = 0);
			Assert.Throws<ArgumentOutOfRangeException>(() => captcha.CaptchaTextMaxLength = 36);
			Assert.Throws<ArgumentException>(() => captcha.FontList = new List<string>());
		}

		[Fact]
		public void TheCodeLengthRunsFromTheSetMinimumToTheMaximum()
		{
			var browser = Browser.Open();
			var lengths = new HashSet<int>();

			// Thirty requests with a range of 8 to 9 should produce both lengths, showing both
			// ends are inclusive.
			for (var i = 0; i < 30; i++)
				lengths.Add(browser.Get(captcha =>
				{
					captcha.CaptchaTextMinLength = 8;
					captcha.CaptchaTextMaxLength = 9;
				}).Code.Length);

			Assert.Equal(new HashSet<int> { 8, 9 }, lengths);
			// 35 is accepted as both minimum and maximum, which with the rejected 36 above puts
			// the upper limit at 35.
			Assert.Matches("^[0-9A-F]{35}$", browser.Get(captcha =>
			{
				captcha.CaptchaTextMinLength = 35;
				captcha.CaptchaTextMaxLength = 35;
			}).Code);
		}

		#endregion

		static Bitmap Image(PageResult page)
		{
			// Takes the first data URI in the markup, up to its closing quote.
			var data = Regex.Match(page.Html, "data:image/Jpeg;base64,([^\"]*)\"").Groups[1].Value;
			return new Bitmap(new MemoryStream(Convert.FromBase64String(data)));
		}
	}
}
