/*
 * Immutable outcome of a system notice. The internal constructor lets the message default to an
 * empty string and the result object to null, and nothing can change them later.
 */
namespace BrivaTec.Core
{
    public class SysNoticeResult : NoticeResult
    {
        private bool _result = false;
        private string _message = string.Empty;
        private object _resultObj = null;
        public override bool Result { get { return _result; } }
        public override string Message { get { return _message; } }
        
        public override object ResultObj { get {return _resultObj;} }
        internal SysNoticeResult(bool result, string message = "", object resultObj = null)
        {
            _result = result;
            _message = message;
            _resultObj = resultObj;
        }
    }
}
