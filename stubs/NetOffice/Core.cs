// Stand-in for the NetOffice 1.7 core (NetOffice.dll): ICOMObject, COMObject, Core and
// CorePropertyGetExtensions. No COM here: a wrapper's UnderlyingObject is the first wrapper made
// for that object, which holds the state, so every wrapper of it shares that state.
using System;

namespace NetOffice
{
    public interface ICOMObject
    {
        object UnderlyingObject { get; }
        ICOMObject ParentObject { get; }
    }

    public class Core
    {
        public static Core Default { get; } = new Core();
    }

    public class COMObject : ICOMObject
    {
        public COMObject(ICOMObject parentObject, object underlyingObject)
        {
            ParentObject = parentObject;
            // Wrapping a wrapper (or its UnderlyingObject) reaches the same state holder.
            UnderlyingObject = (underlyingObject as ICOMObject)?.UnderlyingObject ?? underlyingObject ?? this;
        }

        public ICOMObject ParentObject { get; }
        public object UnderlyingObject { get; }
        public Core Factory { get { return Core.Default; } }
    }

    public static class CorePropertyGetExtensions
    {
        /// <summary>
        /// Reads the property by name on the caller's underlying object (late bound) and wraps the
        /// value in the given wrapper type.
        /// </summary>
        public static T ExecuteKnownReferencePropertyGet<T>(Core factory, ICOMObject caller, string name, Type wrapperType) where T : class, ICOMObject
        {
            object target = caller.UnderlyingObject;
            var prop = target.GetType().GetProperty(name);
            if (prop == null)
            {
                throw new MissingMemberException(target.GetType().Name, name);
            }
            object value = prop.GetValue(target, null);
            return value == null ? null : (T)Activator.CreateInstance(wrapperType, caller, value);
        }
    }
}
