<%@ WebHandler Language="C#" Class="SilverlightWeb.portlets.Silverlight_sample.webFileHandler" %>
