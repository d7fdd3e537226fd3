// Stand-in for the Android platform: java.io over System.IO (Java.IO).
using System;
using System.Text;

namespace Java.IO
{
    public interface ISerializable
    {
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            // Only a trailing slash is trimmed here; Java's File also collapses repeated
            // separators.
            Path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        /// <summary>
        /// A bare name such as a.txt gives an empty string here, where Java's getParent returns
        /// null.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }

    public abstract class Reader : Java.Lang.Object
    {
        public abstract int Read(char[] buffer, int offset, int count);
        public int Read(char[] buffer) => Read(buffer, 0, buffer.Length);
        public virtual void Close()
        {
        }
    }

    public class InputStreamReader : Reader
    {
        private readonly System.IO.StreamReader reader;

        public InputStreamReader(System.IO.Stream stream, string charset)
        {
            reader = new System.IO.StreamReader(stream, Encoding.GetEncoding(charset));
        }

        public InputStreamReader(System.IO.Stream stream) : this(stream, "UTF-8")
        {
        }

        public override int Read(char[] buffer, int offset, int count)
        {
            int n = reader.Read(buffer, offset, count);
            return n == 0 && count > 0 ? -1 : n;
        }

        public override void Close() => reader.Dispose();
    }

    public class BufferedReader : Reader
    {
        private readonly Reader inner;

        public BufferedReader(Reader inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// Reads pass straight to the inner reader with no buffer of its own, unlike Java's
        /// BufferedReader.
        /// </summary>
        public override int Read(char[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override void Close() => inner.Close();
    }

    public abstract class Writer : Java.Lang.Object
    {
        public abstract void Write(char[] buffer, int offset, int count);
        public virtual void Write(string text, int offset, int count) => Write(text.ToCharArray(), offset, count);
        public void Write(string text) => Write(text, 0, text.Length);
        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class StringWriter : Writer
    {
        private readonly StringBuilder text = new StringBuilder();
        public override void Write(char[] buffer, int offset, int count) => text.Append(buffer, offset, count);
        public override void Write(string s, int offset, int count) => text.Append(s, offset, count);
        public override string ToString() => text.ToString();
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public abstract int Read(byte[] buffer, int offset, int count);
        public int Read(byte[] buffer) => Read(buffer, 0, buffer.Length);
        public virtual void Close()
        {
        }
    }

    public class FileInputStream : InputStream
    {
        private readonly System.IO.FileStream stream;

        public FileInputStream(File file)
        {
            // A directory path fails this check and is reported as missing, whereas Java reports
            // that the path is a directory.
            if (!System.IO.File.Exists(file.Path))
                throw new FileNotFoundException(file.Path + " (No such file or directory)");
            stream = System.IO.File.OpenRead(file.Path);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = stream.Read(buffer, offset, count);
            return n == 0 && count > 0 ? -1 : n;
        }

        public override void Close() => stream.Dispose();
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);
        public void Write(byte[] buffer) => Write(buffer, 0, buffer.Length);
        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class FileOutputStream : OutputStream
    {
        private readonly System.IO.FileStream stream;

        public FileOutputStream(File file, bool append)
        {
            try
            {
                stream = new System.IO.FileStream(file.Path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (System.IO.IOException e)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message);
            }
        }

        public FileOutputStream(File file) : this(file, false)
        {
        }

        public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
        public override void Flush() => stream.Flush();
        public override void Close() => stream.Dispose();
    }
}
