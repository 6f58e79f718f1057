// Stand-in for the maker's dependency injection container: the export attribute its classes carry
// and the factory interfaces it fills in. The delegate-backed factories take the container's place
// for the code that composes the classes by hand.
using System;

namespace Core.Container.Attributes
{
    public enum InstanceKind
    {
        NewEveryTimeResolved
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(params Type[] contractTypes)
        {
        }

        public ExportAttribute(InstanceKind instanceKind, params Type[] contractTypes)
        {
        }
    }
}

namespace Core.Container
{
    public interface IFactory<out TResult>
    {
        TResult Create();
    }

    public interface IFactory<in T1, out TResult>
    {
        TResult Create(T1 arg1);
    }

    public interface IFactory<in T1, in T2, out TResult>
    {
        TResult Create(T1 arg1, T2 arg2);
    }

    public class Factory<TResult>(Func<TResult> create) : IFactory<TResult>
    {
        public TResult Create() => create();
    }

    public class Factory<T1, TResult>(Func<T1, TResult> create) : IFactory<T1, TResult>
    {
        public TResult Create(T1 arg1) => create(arg1);
    }

    public class Factory<T1, T2, TResult>(Func<T1, T2, TResult> create) : IFactory<T1, T2, TResult>
    {
        public TResult Create(T1 arg1, T2 arg2) => create(arg1, arg2);
    }
}
