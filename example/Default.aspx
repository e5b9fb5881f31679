<%@ Page Language="C#" %>
<%@ Register Assembly="CaptchaWebControl" Namespace="CaptchaWebControl" TagPrefix="cc" %>
<script runat="server">
	protected void Submit_Click(object sender, EventArgs e)
	{
		Result.Text = Page.IsValid ? "The captcha passed." : "The captcha failed.";
	}
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Captcha example</title></head>
<body>
	<form id="Form" runat="server">
		<cc:CaptchaControl ID="Captcha" runat="server" />
		<br style="clear:both" />
		<asp:Button ID="Submit" runat="server" Text="Submit" OnClick="Submit_Click" />
		<asp:Label ID="Result" runat="server" />
		<asp:ValidationSummary ID="Summary" runat="server" />
	</form>
</body>
</html>
