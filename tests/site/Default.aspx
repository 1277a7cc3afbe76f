<%@ Page Language="C#" Inherits="com.quadaro.commons.Tests.TimeoutPage" %>
<html>
<body>
    <form runat="server">
        <asp:ScriptManager runat="server" />
    </form>
</body>
</html>
