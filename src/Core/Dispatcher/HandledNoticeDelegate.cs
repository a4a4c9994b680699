namespace BrivaTec.Core.Dispatcher
{
    /// <summary>
    /// Told when a queued notice has been handled, with its result.
    /// </summary>
    public delegate void HandledNoticeDelegate(object sender, HandledNoticeEventArgs e);
}
