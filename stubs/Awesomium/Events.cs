// Заменитель внешнего веб-обозревателя Awesomium: аргументы событий элемента WebControl.
using System;

namespace Awesomium.Core
{
    /// <summary>
    /// Аргументы события окончания загрузки
    /// </summary>
    public class FrameEventArgs : EventArgs
    {
        public Uri Url { get; }

        public FrameEventArgs(Uri url)
        {
            Url = url;
        }
    }

    public delegate void FrameEventHandler(object sender, FrameEventArgs e);

    /// <summary>
    /// Аргументы сообщения консоли страницы
    /// </summary>
    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; }

        public ConsoleMessageEventArgs(string message)
        {
            Message = message;
        }
    }

    public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);
}
