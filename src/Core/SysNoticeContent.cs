/*
 * Immutable system notice payload holding a key, data and an optional user object. It can only be
 * created inside this assembly, through its internal constructor.
 */
namespace BrivaTec.Core
{
    public class SysNoticeContent : NoticeContent
    {
        private int _key = -1;
        private object _data = null;
        private object _userObject = null;
        public override int Key { get { return _key; } }
        public override object Data { get { return _data; } }
        public override object UserObject { get { return _userObject; } }

        internal SysNoticeContent(int key, object data, object userObject = null)
        {
            _key = key;
            _data = data;
            _userObject = userObject;
        }
    }
}
