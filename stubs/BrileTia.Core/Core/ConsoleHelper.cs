// Stand-in for de.BrileTia.Core.ConsoleHelper and ConsoleProgress (the maker's framework, not available).
using System;
using System.Collections.Generic;

namespace de.BrileTia.Core
{
    public static class ConsoleHelper
    {
        public static void ClearCurrentRow()
        {
            if (Console.IsOutputRedirected)
            {
                return;
            }
            Console.CursorLeft = 0;
            Console.Write(new string(' ', Math.Max(0, Console.WindowWidth - 1)));
            Console.CursorLeft = 0;
        }

        /// <summary>Writes each line of the text behind the given number of spaces.</summary>
        public static void WriteIndented(int indent, string text)
        {
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                Console.Write(new string(' ', Math.Max(0, indent)));
                Console.WriteLine(line);
            }
        }
    }

    /// <summary>A progress of Value out of Max, drawn on the console as "[ nn%] message" when the percentage or message changes.</summary>
    public class ConsoleProgress : IDisposable
    {
        private string _Message;
        private long _Value;
        private int lastPercentage = -1;
        private string lastMessage;

        public ConsoleProgress()
        {
        }

        public ConsoleProgress(long max)
        {
            Max = max;
        }

        public ConsoleProgress(IReadOnlyCollection<object> collection)
            : this(collection.Count)
        {
        }

        public int CurrentPercentage => Max <= 0 ? 0 : (int)Math.Min(100, Value * 100 / Max);
        private bool _IsCanceled;

        /// <summary>With CanCancel, Escape pressed on an interactive console cancels.</summary>
        public bool CanCancel { get; set; }

        public bool IsCanceled
        {
            get
            {
                if (!_IsCanceled && CanCancel && !Console.IsInputRedirected && Console.KeyAvailable && Console.ReadKey(true).Key == ConsoleKey.Escape)
                {
                    _IsCanceled = true;
                }
                return _IsCanceled;
            }
            set => _IsCanceled = value;
        }
        public bool IsIndeterminate { get; set; }
        public long Max { get; set; }
        public bool PrintMessageOn100Percent { get; set; }

        public string Message
        {
            get => _Message;
            set
            {
                _Message = value;
                Draw();
            }
        }

        public long Value
        {
            get => _Value;
            set
            {
                _Value = value;
                Draw();
            }
        }

        public void AddLineToOutput(string line)
        {
            lock (this)
            {
                Console.WriteLine(line);
            }
        }

        public void Dispose()
        {
            OnDispose();
        }

        public void Increment()
        {
            lock (this)
            {
                Value++;
            }
        }

        protected virtual void OnDispose()
        {
        }

        protected virtual void OnDraw()
        {
        }

        private void Draw()
        {
            lock (this)
            {
                var percentage = IsIndeterminate ? 0 : CurrentPercentage;
                if (percentage == lastPercentage && Message == lastMessage)
                {
                    return;
                }
                lastPercentage = percentage;
                lastMessage = Message;
                if (percentage == 100 && !PrintMessageOn100Percent)
                {
                    Console.WriteLine("[100%]");
                }
                else
                {
                    Console.WriteLine(IsIndeterminate ? $"[ ...] {Message}" : $"[{percentage,3}%] {Message}");
                }
                OnDraw();
            }
        }
    }
}
