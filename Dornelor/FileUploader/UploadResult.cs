/*
 * Carries the outcome of one file upload as plain get/set properties with no checks or logic of
 * their own; a caller fills them in and reads them back, and Num tells results apart when several
 * files are uploaded together.
 */
namespace Dornelor
{
    /// <summary>
    /// 上传文件的结果对象
    /// </summary>
    public class UploadResult
    {

        /// <summary>
        /// 后缀名
        /// </summary>
        private string _Suffix = string.Empty;

        /// <summary>
        /// Starts as true, so a result reports success unless the upload code explicitly sets
        /// Success to false; failure details go in ErrorString.
        /// </summary>
        private bool _Success=true;

        public string Suffix
        {
            get
            {
                return _Suffix;
            }
            set
            {
                _Suffix =value;
            }
        }

        public bool Success
        {
            get
            {
                return _Success;
            }
            set
            {
                _Success = value;
            }
        }

        /// <summary>
        /// Every string field starts as an empty string rather than null, but the setters store
        /// whatever they are given, null included.
        /// </summary>
        private string _ErrorString = string.Empty;

        public string ErrorString
        {
            get
            {
                return _ErrorString;
            }
            set
            {
                _ErrorString = value;
            }
        }

        private string _FileMapPath = string.Empty;
        public string FileMapPath
        {

            get
            {
                return _FileMapPath;
            }
            set
            {
                _FileMapPath = value;
            }
        }
        private string _OriginalFileName = string.Empty;

        /// <summary>
        /// 原文件名
        /// </summary>
        public string OriginalFileName
        {
            get
            {
                return _OriginalFileName;
            }
            set
            {
                _OriginalFileName = value;
            }
        }

        private string _CurrentFileName = string.Empty;

        /// <summary>
        /// 现在的文件名
        /// </summary>
        public string CurrentFileName
        {
            get
            {
                return _CurrentFileName;
            }
            set
            {
                _CurrentFileName = value;
            }
        }
        /// <summary>
        /// Defaults to 0 until a caller sets it; nothing in this class numbers files automatically.
        /// </summary>
        private int _Num = 0;

        /// <summary>
        /// 上传多个文件时的序号
        /// </summary>
        public  int Num
        {
            get
            {
                return _Num;
            }
            set
            {
                _Num = value;
            }
        }


    }
}
