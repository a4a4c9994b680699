namespace BrivaTec
{
    /// <summary>
    /// 消息优先级; a higher value is taken from the queue first.
    /// </summary>
    public enum NoticePriority
    {
        Lowest = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Highest = 4
    }
}
