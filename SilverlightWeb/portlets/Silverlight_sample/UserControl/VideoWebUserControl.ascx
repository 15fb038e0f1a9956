<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="VideoWebUserControl.ascx.cs" Inherits="SilverlightWeb.portlets.Silverlight_sample.UserControl.VideoWebUserControl" %>
<script type="text/javascript">
    function playerLoaded() {
        var player = document.getElementById("player").Content.MediaPlayer;
        var links = document.getElementsByName("videoUrl");
        for (var i = 0; i < links.length; i++) {
            links[i].style.visibility = "visible";
            links[i].onclick = function () {
                player.SilverlightFunctionPlay(this.href, this.textContent);
                return false;
            };
        }
    }
</script>
<object id="player" data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="640" height="400">
    <param name="source" value="ClientBin/SilverlightMediaPlayer.xap" />
    <param name="onLoad" value="playerLoaded" />
    <%= SLObjectExtra %>
</object>
<div>
    <asp:Literal ID="urlList" runat="server" />
</div>
<asp:FileUpload ID="FileUpload1" runat="server" />
<asp:Button ID="UploadButton" runat="server" Text="Upload" OnClick="UploadButton_Click" />
