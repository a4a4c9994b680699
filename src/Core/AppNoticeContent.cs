/*
 * Immutable notice payload made of an integer key, a data object and an optional user object, all
 * fixed when it is constructed.
 */
namespace BrivaTec.Core
{
    public class AppNoticeContent : NoticeContent
    {
        private int _key = -1;
        private object _data = null;
        private object _userObject = null;
        public override int Key { get { return _key; } }
        public override object Data { get { return _data; } }
        public override object UserObject { get { return _userObject; } }

        public AppNoticeContent(int key, object data, object userObject = null)
        {
            _key = key;
            _data = data;
            _userObject = userObject;
        }
    }
}
