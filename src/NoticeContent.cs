/*
 * Abstract notice payload: integer key, data and user object.
 */
namespace BrivaTec
{
    public abstract class NoticeContent
    {
        public abstract  int Key { get; }
        public abstract object Data { get; }
        public abstract object UserObject { get; }
    }
}
