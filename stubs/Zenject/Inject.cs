// Stand-in for Zenject's attributes and small interfaces: [Inject], IInitializable, ZenjectException.
using System;

namespace Zenject
{
    /// <summary>
    /// Marks a field, property, method or constructor that the container fills. An Optional injection that finds no
    /// binding leaves the member as it was.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
        public object Id { get; set; }
    }

    /// <summary>Bound singletons that implement this get Initialize once their context starts.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Thrown for bindings that cannot be made or resolved.</summary>
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }
}
