<%@ Control Language="C#" AutoEventWireup="true" Inherits="AddressParserWebPart.VisualWebPart1.VisualWebPart1UserControl" %>
<asp:TextBox ID="InputText" runat="server" AutoPostBack="true" OnTextChanged="InputTextChanged" />
<p>
  Title: <asp:Label ID="NameTitle" runat="server" /><br />
  First: <asp:Label ID="NameFirst" runat="server" /><br />
  Middle: <asp:Label ID="NameMiddle" runat="server" /><br />
  Last: <asp:Label ID="NameLast" runat="server" /><br />
  Suffix: <asp:Label ID="NameSuffix" runat="server" />
</p>
