// Stand-in for the host framework's logger (DataIO.Logger): writes each formatted line to the console.
using System;
using System.Diagnostics;

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        private readonly string _name;

        public DAIOLogger(string name)
        {
            _name = name;
        }

        public void Info(string message)
        {
            Console.WriteLine($"INFO  {_name}: {message}");
        }

        public void Info(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Console.WriteLine($"ERROR {_name}: {string.Format(format, args)}");
        }
    }

    public static class DAIOLogManager
    {
        /// <summary>Logger named after the class whose static field calls this.</summary>
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger(new StackFrame(1).GetMethod()?.DeclaringType?.Name ?? "Algo");
        }
    }
}
