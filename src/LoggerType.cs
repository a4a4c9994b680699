/*
 * Log levels; LoggerDefault writes each one by its name, such as [kWarning].
 */
namespace BrivaTec
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LoggerType
    {
        kDebug,
        kInfomation,
        kWarning,
        kError
    }
}
