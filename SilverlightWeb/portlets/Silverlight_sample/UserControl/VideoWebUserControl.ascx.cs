/*
 * Renders the list of stored files as hidden anchor tags and lets users upload a new file into the
 * media table. Every page load, and every upload that has a file, re-queries DBTool.getfileInfos
 * and rebuilds the urls markup into the urlList literal.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;


namespace SilverlightWeb.portlets.Silverlight_sample.UserControl
{
    public partial class VideoWebUserControl : System.Web.UI.UserControl
    {
        private int[] myPlayList;

        public string SLObjectExtra { get; set; }

        [Personalizable]
        [WebBrowsable]
        public int[] MyPlayList
        {
            get { return myPlayList; }
            set { myPlayList = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
           loadFileList();
        }

        protected void UploadButton_Click(object sender, EventArgs e)
        {
            if (FileUpload1.HasFile)
            {
                  // The uploaded file's name is stored as both its file name and its description.
                  DBTool.sendToDb(FileUpload1.FileBytes, FileUpload1.FileName, FileUpload1.FileName);
                  loadFileList();
            }
	}


        protected void loadFileList(){

            String handler = "webFileHandler.ashx";
            List<FileInfo> list = DBTool.getfileInfos();

            // The query string is dropped and the last path segment replaced with the handler, so
            // a page at .../Silverlight_sample/Default.aspx links to
            // .../Silverlight_sample/webFileHandler.ashx?mode=download_7 for id 7.
            String url_base = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
            

            if (handler != null)
            {
                int index = url_base.LastIndexOf("/");
                if (index > 0)
                {
                    url_base = url_base.Substring(0, index + 1) + handler;
                }

            }
                            
            urls = "";
            foreach (FileInfo file in list)
            {
                file.url = url_base + "?mode=download_" + file.id;
                urls += "<a name=\"videoUrl\" href=\"" + file.url + "\" visible=\"false\" style=\"visibility:hidden\" >" + HttpUtility.HtmlEncode(file.name) + "</a>";
            }

            urlList.Text = this.urls;
        }
        public String urls = "";
    }
}
