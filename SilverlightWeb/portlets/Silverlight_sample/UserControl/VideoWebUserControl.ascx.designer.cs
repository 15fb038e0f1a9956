namespace SilverlightWeb.portlets.Silverlight_sample.UserControl
{

    public partial class VideoWebUserControl
    {
        protected global::System.Web.UI.WebControls.Literal urlList;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button UploadButton;
    }
}
