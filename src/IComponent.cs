using System;

namespace BrivaTec
{
    /// <summary>
    /// Identity and state shared by every plugin and utility the core creates and caches.
    /// </summary>
    public interface IComponent : IDisposable
    {
        string GUID { get; }
        string InstanceId { get; }
        string ComponentId { get; }
        string ClassName { get; }
        string AliasInstance { get; }
        int Tag { get; }
        object UserObject { get; }
        ContainerCollection Containers { get; }
        bool Disposing { get; }
        bool IsDisposed { get; }
    }
}
