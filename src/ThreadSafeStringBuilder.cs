/*
 * Wraps one StringBuilder so every member takes the same private lock before touching it, letting
 * several threads append, trim, clear and read without corrupting the buffer. Each call is atomic
 * on its own, but a sequence such as reading Length and then calling Remove is not, since another
 * thread can change the text in between.
 */
using System.Text;

namespace RalveLin
{
    internal class ThreadSafeStringBuilder
    {
        public void AppendLine(string value)
        {
            lock (_lockObject)
            {
                _stringBuilder.AppendLine(value);
            }
        }

        public void Append(string value)
        {
            lock (_lockObject)
            {
                _stringBuilder.Append(value);
            }
        }

        /// <summary>
        /// Returns this so calls can be chained.
        /// </summary>
        public ThreadSafeStringBuilder Remove(int startIndex, int length)
        {
            lock (_lockObject)
            {
                _stringBuilder.Remove(startIndex, length);

                return this;
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                _stringBuilder.Clear();
            }
        }

        public int Length
        {
            get
            {
                lock (_lockObject)
                {
                    return _stringBuilder.Length;
                }
            }
            // Setting a smaller Length truncates the text; a larger one pads it with '\0'
            // characters.
            set
            {
                lock (_lockObject)
                {
                    _stringBuilder.Length = value;
                }
            }
        }

        public override string ToString()
        {
            lock (_lockObject)
            {
                return _stringBuilder.ToString();
            }
        }

        private readonly StringBuilder _stringBuilder = new StringBuilder();

        private readonly object _lockObject = new object();
    }
}
