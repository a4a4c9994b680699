namespace BrivaTec.Core.Dispatcher
{
    /// <summary>
    /// Handles a notice and writes its result into the event args.
    /// </summary>
    public delegate void HandlingNoticeDelegate(object sender, HandlingNoticeEventArgs e);
}
