/*
 * Program options saved to Data\Option.xml through DataFile. Load always returns an instance,
 * falling back to defaults when no file exists.
 */
namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 程序选项
    /// </summary>
    public class Option
    {
        private const string FILE_NAME = "Option";
        /// <summary>
        /// Nullable, so a value never set is kept apart from an explicit false and is written as
        /// nil in the XML.
        /// </summary>
        private bool? _displayIP;

        /// <summary>
        /// 显示匿名发帖人的IP所在地
        /// </summary>
        public bool? DisplayIP
        {
            get { return _displayIP; }
            set { _displayIP = value; }
        }

        public void Save()
        {
            DataFile.Save(FILE_NAME, this);
        }

        /// <summary>
        /// 读取保存的选项，没有时为默认选项
        /// </summary>
        public static Option Load()
        {
            Option option = DataFile.Load(FILE_NAME, typeof(Option)) as Option;
            // Without a saved file, every option keeps its default, and DisplayIP stays null.
            if (option == null) option = new Option();
            return option;
        }
    }
}
