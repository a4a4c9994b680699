/*
 * Abstract outcome of handling a notice: flag, message and result object.
 */
namespace BrivaTec
{
    public abstract class NoticeResult
    {
        public abstract bool Result { get; }
        public abstract string Message { get; }
        public abstract object ResultObj { get; }
    }
}
