<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="SilverlightWeb.portlets.Silverlight_sample.VideoPortlet" %>
<%@ Register TagPrefix="uc" TagName="Video" Src="UserControl/VideoWebUserControl.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Video portlet</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:Video ID="video" runat="server" />
    </form>
</body>
</html>
