/*
 * Outcome of handling a notice: a success flag, a message and an optional result object.
 */
namespace BrivaTec.Core
{
    public class AppNoticeResult : NoticeResult
    {
        private bool _result = false;
        private string _message = string.Empty;
        private object _resultObj = null;
        public override bool Result { get { return _result; } }
        public override string Message { get { return _message; } }
        
        public override object ResultObj { get {return _resultObj;} }
        public AppNoticeResult(bool result, string message, object resultObj = null)
        {
            _result = result;
            _message = message;
            _resultObj = resultObj;
        }

        /// <summary>
        /// Unlike SysNoticeResult, the fields can be overwritten after creation, so one instance
        /// can be reused for a new outcome.
        /// </summary>
        public void ResetResult(bool result, string message, object resultObj)
        {
            _result = result;
            _message = message;
            _resultObj = resultObj;
        }
    }
}
