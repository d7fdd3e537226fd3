// Stand-in for the Android platform: java.lang as bound by Xamarin (Java.Lang).
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// An int boxes into an internal wrapper here rather than into a Java.Lang.Integer as in
        /// the Xamarin binding.
        /// </summary>
        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    internal sealed class Boxed : Object, IConvertible
    {
        internal readonly IConvertible Value;
        internal Boxed(IConvertible value) { Value = value; }
        public override string ToString() => Value.ToString();
        public override bool Equals(object o) => o is Boxed b && Equals(Value, b.Value);
        public override int GetHashCode() => Value.GetHashCode();
        public TypeCode GetTypeCode() => Value.GetTypeCode();
        public bool ToBoolean(IFormatProvider p) => Value.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => Value.ToByte(p);
        public char ToChar(IFormatProvider p) => Value.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => Value.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => Value.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => Value.ToDouble(p);
        public short ToInt16(IFormatProvider p) => Value.ToInt16(p);
        public int ToInt32(IFormatProvider p) => Value.ToInt32(p);
        public long ToInt64(IFormatProvider p) => Value.ToInt64(p);
        public sbyte ToSByte(IFormatProvider p) => Value.ToSByte(p);
        public float ToSingle(IFormatProvider p) => Value.ToSingle(p);
        public string ToString(IFormatProvider p) => Value.ToString(p);
        public object ToType(Type t, IFormatProvider p) => Value.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => Value.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => Value.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => Value.ToUInt64(p);
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public virtual void Run() => action();
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString() => value;
        public override bool Equals(object o) => o is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        private Boolean(bool value) { this.value = value; }
        public static Boolean True { get; } = new Boolean(true);
        public static Boolean False { get; } = new Boolean(false);
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Void : Object
    {
        private Void()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException(System.Exception inner) : base("interrupted", inner)
        {
        }
    }

    public class Thread : Object, IRunnable
    {
        private readonly System.Threading.Thread thread;
        private readonly Action action;

        public Thread(Action action)
        {
            this.action = action;
            // The thread is always a background thread, whereas a Java thread started from the
            // main thread is non-daemon.
            thread = new System.Threading.Thread(() => Android.App.AppHost.Guard(Run)) { IsBackground = true };
        }

        public virtual void Run() => action();
        public void Start() => thread.Start();

        public static void Sleep(long millis)
        {
            try
            {
                System.Threading.Thread.Sleep((int)millis);
            }
            catch (System.Threading.ThreadInterruptedException e)
            {
                throw new InterruptedException(e);
            }
        }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Only two keys are known and all others give null; on an arm64 device os.arch gives arm64
        /// here where Android's Java gives aarch64.
        /// </summary>
        public static string GetProperty(string key) => key switch
        {
            "os.arch" => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            "line.separator" => "\n",
            _ => null
        };
    }
}
