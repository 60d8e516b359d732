<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="AE" Namespace="AEListRotatorWebpart" Assembly="AEListRotatorWebpart" %>
<!DOCTYPE html>
<html>
<head>
  <title>Example site - Home</title>
  <SharePoint:CssLink runat="server" />
  <script src="/_layouts/15/sp.ui.dialog.js"></script>
</head>
<body style="font-family:Segoe UI,sans-serif;margin:24px">
  <h1>Example site</h1>
  <p><a href="?ToolPaneView=2">Edit web part</a></p>
  <form runat="server">
    <WebPartPages:WebPartZone runat="server" ID="Main">
      <ZoneTemplate>
        <AE:AEListRotator runat="server" ID="News" ListName="News" DetailLink="view Details.."
          ItemStyle="background:dodgerblue;height:400px;padding:12px;color:white"
          Template="<h3>{Title}</h3>{Attachments}<p>{Event Date/date} - {Department}</p>{Body/more:12;...}<p><a href='{More Info}' style='color:white'>[tip]</a></p>"
          Options="jquery=/_layouts/15/jquery.min.js|imagewidth=240" />
      </ZoneTemplate>
    </WebPartPages:WebPartZone>
  </form>
</body>
</html>
