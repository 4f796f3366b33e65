using System;
using System.Linq;
using System.Linq.Expressions;

namespace IXVANOR.External.Logger
{
    /// <summary>
    /// Writes one line a message, with its time and level, to standard error.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Writes the message as it is, never formatted: engine dumps hold braces.
        /// </summary>
        public static void Trace(string message)
        {
            Write("TRACE", message);
        }

        public static void Trace(string format, params object[] args)
        {
            Write("TRACE", string.Format(format, args));
        }

        /// <summary>
        /// Traces the called method's name and argument values; the call itself never runs.
        /// </summary>
        public static void TraceCall(Expression<Action> call)
        {
            var methodCall = (MethodCallExpression)call.Body;
            var parameters = methodCall.Method.GetParameters();
            var arguments = methodCall.Arguments.Select((argument, i) => parameters[i].Name + ": " + (Expression.Lambda<Func<object>>(Expression.Convert(argument, typeof(object))).Compile(true)() ?? "null"));

            Write("TRACE", $"{methodCall.Method.Name}({string.Join(", ", arguments)})");
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }
    }
}
