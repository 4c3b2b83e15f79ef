using System;

/// <summary>An APL error signalled to .NET; en is the APL error number.</summary>
[Serializable]
public class TelsalinErrorException : Exception
{
    public int en;
    public TelsalinErrorException(int en, string message) : base(message) { this.en = en; }
}

namespace Telsalin
{
    /// <summary>An APL error raised in .NET by the interpreter's own code.</summary>
    [Serializable]
    public class TelsalinException : Exception
    {
        readonly string stack;
        public int Error { get; }
        public string APLStack => stack;
        public TelsalinException(int error, string msg, string stack, string source, Exception inner) : base(msg, inner)
        {
            Error = error;
            this.stack = stack;
            Source = source;
        }
        public override string StackTrace => stack ?? base.StackTrace;
    }

    /// <summary>The interpreter had a system error while .NET code was running.</summary>
    [Serializable]
    public class TelsalinHadSyserrorException : Exception
    {
        public TelsalinHadSyserrorException() : base("The interpreter had a system error") { }
    }

    /// <summary>A system error of the interpreter, with its code.</summary>
    [Serializable]
    public class TelsalinSyserrorException : Exception
    {
        public int Code { get; }
        public TelsalinSyserrorException(int code) : base("System error " + code) { Code = code; }
    }

    /// <summary>An APL value that has no conversion to the .NET type asked for.</summary>
    [Serializable]
    public class TelsalinNoConversionException : Exception
    {
        public TelsalinNoConversionException(string msg) : base(msg) { }
    }

    /// <summary>Stands for the null result of a method that returns a value.</summary>
    public class Null { }
}

namespace Telsalin.Markup
{
    [Serializable]
    public class MarkupException : Exception
    {
        public MarkupException(string msg) : base(msg) { }
    }
}

namespace Telsalin.Data
{
    [Serializable]
    public class DataException : Exception
    {
        public DataException(string msg) : base(msg) { }
    }
}
