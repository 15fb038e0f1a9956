/*
 * Serves stored files for download over HTTP: a request whose mode query value starts with
 * download carries the row id after an underscore, as in mode=download_42. The handler has DBTool
 * write that row into an upload_tmp folder under the application root and sends the file back as
 * an attachment. Any failure ends the response with status 500, with the exception message as
 * status description where one is caught.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Services;
namespace SilverlightWeb.portlets.Silverlight_sample
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class webFileHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                String mode = context.Request.QueryString["mode"];
                // A missing mode value makes StartsWith throw, which the catch below turns into a
                // 500.
                if (mode.StartsWith("download"))
                {
                    handleDownload(context);
                    return;
                }
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = "Request mode: " + mode + " not supported.";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = e.Message;
            }
        }

        public bool IsReusable
        {
            get { return false; }
        }

        private void handleDownload(HttpContext context)
        {
            String tempPath = context.Server.MapPath("~/upload_tmp");
            String fileId = null;
            String request = context.Request.QueryString["mode"];
            // For download_42 the underscore is at index 8 and fileId becomes 42; without an
            // underscore fileId stays null and the parse in getFromDB throws.
            int index = request.IndexOf("_");
            if (index > 0)
            {
                fileId = request.Substring(index+1);
            }

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            try
            {
                String filePath = DBTool.getFromDB(tempPath, fileId);
                
                if (!String.IsNullOrEmpty(filePath))
                {
                    context.Response.ContentType = "application/octet-stream";
                    String fileName = Path.GetFileName(filePath);
                    context.Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
                    context.Response.WriteFile(filePath);
                    return;
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = e.Message;
                return;
            }
            // Reached when no row has the requested id.
            context.Response.StatusCode = 500;
        }
    }
}
