/*
 * Holds a plugin author's name, URL and memo as plain read/write properties; BaseViewHelper
 * creates one per plugin and hands it out through IViewHelper.AuthorInfo.
 */
namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 插件作者信息
    /// </summary>
    public class AuthorInfo
    {
        private string _name;
        private string _url;
        private string _memo;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
    }
}
