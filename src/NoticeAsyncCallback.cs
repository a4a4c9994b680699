namespace BrivaTec
{
    /// <summary>
    /// Receives the result of a notice sent with Notify.
    /// </summary>
    public delegate void NoticeAsyncCallback(NoticeResult result);
}
