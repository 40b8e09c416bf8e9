// Stands in for java.util.logging.Logger: named loggers whose INFO records go to standard error, as Java's default console handler does.
using System;

namespace Java.Util.Logging
{
    public class Logger : Java.Lang.Object
    {
        private readonly string _name;

        private Logger(string name)
        {
            _name = name;
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        public void Info(string msg)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} INFO: {2}", DateTime.Now, _name, msg);
        }
    }
}
