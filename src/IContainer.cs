using System;

namespace BrivaTec
{
    /// <summary>
    /// Holds components, by generated key or by the key given.
    /// </summary>
    public interface IContainer : IDisposable
    {
        IComponent Owner { get; }

        void Add(IComponent component);

        void Add(IComponent component, string key);

        void Remove(IComponent component);

        void Remove(string key);

        void Clear();

        bool ContainsKey(string key);

        IComponent Get(string key);
    }
}
