/*
 * Carries one media row's id, stored file name and description, plus a download url that callers
 * fill in, as a plain property bag with no logic.
 */
namespace SilverlightWeb.portlets.Silverlight_sample
{
    public class FileInfo
    {
        private long _id;
        private string _name;
        private string _description;
        private string _url;

        public long id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }
    }

}
