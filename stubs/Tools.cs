// Stand-in for the maker's tools framework: collection and event extensions, logging to the
// console's error stream, the main thread with its dispatcher, and the task schedulers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Tools.Extensions
{
    public static class Extensions
    {
        public static TValue GetItemOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Raise(this Action action) => action?.Invoke();

        public static void Raise<T>(this Action<T> action, T arg) => action?.Invoke(arg);
    }
}

namespace Core.Tools.Application.Instrumentation.Log
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);
    }

    public class LoggerFactory
    {
        private readonly string _name;
        private int _version;

        private LoggerFactory(string name)
        {
            _name = name;
        }

        public static ILogger GetClassLogger(string name) => new ConsoleLogger(name);

        public static LoggerFactory GetLoggerFactory(string name) => new LoggerFactory(name);

        public ILogger GetLogger<T>() => new ConsoleLogger($"{_name}.{_version}/{typeof(T).Name}");

        public ILogger GetNullLogger() => new ConsoleLogger(null);

        public ILogger GetRootLogger() => new ConsoleLogger($"{_name}.{_version}");

        public void IncrementVersion() => Interlocked.Increment(ref _version);

        private sealed class ConsoleLogger(string name) : ILogger
        {
            public void Info(string message) => Write("INFO", message);

            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                if (name != null)
                {
                    Console.Error.WriteLine($"{level} [{name}] {message}");
                }
            }
        }
    }
}

namespace Core.Tools.Threading
{
    public interface IMainThreadDispatcher
    {
        void Dispatch(Action action);
    }

    /// <summary> Runs the dispatched actions in turn on a thread of its own, the main thread. </summary>
    public sealed class MainThreadDispatcher : IMainThreadDispatcher
    {
        [ThreadStatic] internal static bool IsMainThread;

        private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();

        public MainThreadDispatcher()
        {
            new Thread(() =>
            {
                IsMainThread = true;
                foreach (var action in _actions.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispatch(Action action) => _actions.Add(action);
    }
}

namespace Core.Tools.Threading.Asserts
{
    public static class ThreadAssert
    {
        public static void IsMain()
        {
            if (!MainThreadDispatcher.IsMainThread)
            {
                throw new InvalidOperationException("Not on the main thread");
            }
        }
    }
}

namespace Core.Tools.Tasks
{
    public interface ITaskSchedulersProvider
    {
        TaskScheduler ThreadPool { get; }
    }

    public class TaskSchedulersProvider : ITaskSchedulersProvider
    {
        public TaskScheduler ThreadPool => TaskScheduler.Default;
    }
}
