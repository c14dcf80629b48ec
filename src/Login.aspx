<%@ Page Language="C#" %>
<%-- Stand-in for the wider application's sign-in: sets the session values that the report reads
     from this form, then opens the report. --%>
<script runat="server">
    static readonly string[] Keys = { "userid", "usersegid", "LastCompany", "ExchangeSegmentID", "userbranchHierarchy" };
    static readonly string[] Defaults = { "1", "1", "COR0001", "2", "1,2" };

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST") return;
        foreach (string key in Keys) Session[key] = Request.Form[key];
        Response.Redirect("Reports/PositionFileSpanNSEFO_Auto.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form method="post" action="Login.aspx">
        <% for (int i = 0; i < Keys.Length; i++) { %>
        <p><%= Keys[i] %> <input name="<%= Keys[i] %>" value="<%= Defaults[i] %>" /></p>
        <% } %>
        <input type="submit" value="Sign in" />
    </form>
</body>
</html>
