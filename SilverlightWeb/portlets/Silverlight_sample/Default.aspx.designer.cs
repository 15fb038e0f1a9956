namespace SilverlightWeb.portlets.Silverlight_sample
{

    public partial class VideoPortlet
    {
        protected global::SilverlightWeb.portlets.Silverlight_sample.UserControl.VideoWebUserControl video;
    }
}
