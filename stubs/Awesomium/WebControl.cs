// Заменитель внешнего веб-обозревателя Awesomium: вместо страницы показывает ее текст,
// только для чтения, с выделением. Скрипты не выполняются.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Awesomium.Core;
using Awesomium.Core.Data;

[assembly: XmlnsDefinition("http://schemas.awesomium.com/winfx", "Awesomium.Windows.Controls")]

namespace Awesomium.Windows.Controls
{
    public class WebControl : TextBox
    {
        private Uri _source;

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Загрузка страницы закончена
        /// </summary>
        public event FrameEventHandler LoadingFrameComplete;

        /// <summary>
        /// Сообщение консоли страницы: двойной щелчок по ссылке с console.log('...') передает его текст
        /// </summary>
        public event ConsoleMessageEventHandler ConsoleMessage;

        public WebControl()
        {
            IsReadOnly = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            MouseDoubleClick += (sender, e) =>
            {
                // ближайший console.log('...') перед курсором в той же строке
                string before = Text.Substring(0, CaretIndex);
                int index = before.LastIndexOf("console.log('");
                Match match = Regex.Match(index < 0 ? "" : Text.Substring(index), @"^console\.log\('([^'\n]*)'\)");
                if (match.Success && before.IndexOf('\n', index) < 0)
                    ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs(match.Groups[1].Value));
            };
        }

        /// <summary>
        /// Адрес показываемого файла
        /// </summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Load(File.ReadAllText(value.LocalPath));
            }
        }

        public void LoadHTML(string html)
        {
            _source = null;
            Load(html);
        }

        private void Load(string text)
        {
            IsLoading = true;
            Text = text;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                IsLoading = false;
                LoadingFrameComplete?.Invoke(this, new FrameEventArgs(_source));
            }));
        }

        /// <summary>
        /// Отвечает на два запроса программы: высота показанного текста и выделенный текст
        /// </summary>
        public JSValue ExecuteJavascriptWithResult(string script)
        {
            if (script == "document.documentElement.scrollHeight")
                return new JSValue(((int)Math.Ceiling(ExtentHeight)).ToString());
            if (script == "getSelection()")
                return new JSValue(SelectedText);
            return new JSValue();
        }
    }
}
