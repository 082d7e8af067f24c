<%@ Page Language="C#" %>
<%-- Stand-in for the SharePoint page that hosts VisualWebPart1: it loads the web part's user
     control from the same path, as VisualWebPart1.CreateChildControls does. --%>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        Control control = LoadControl("~/_CONTROLTEMPLATES/AddressParserWebPart/VisualWebPart1/VisualWebPart1UserControl.ascx");
        control.ID = "Parser";
        WebPartZone.Controls.Add(control);
    }
</script>
<html>
<head><title>Address parser</title></head>
<body>
  <form runat="server">
    <asp:PlaceHolder ID="WebPartZone" runat="server" />
  </form>
</body>
</html>
