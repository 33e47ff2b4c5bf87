// Заменитель внешнего веб-обозревателя Awesomium: невидимое представление страницы для печати.
// Страница не отрисовывается: снимок - пустой PNG размером с представление.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Awesomium.Core.Data;

namespace Awesomium.Core
{
    public static class WebCore
    {
        public static WebView CreateWebView(int width, int height)
        {
            return new WebView(width, height);
        }

        /// <summary>
        /// Обработка событий обозревателя; заменителю нечего обрабатывать
        /// </summary>
        public static void Update()
        {
        }
    }

    /// <summary>
    /// Невидимое представление страницы
    /// </summary>
    public class WebView : IDisposable
    {
        public Uri Source { get; set; }
        public bool IsLoading { get { return false; } }
        public BitmapSurface Surface { get; }

        internal WebView(int width, int height)
        {
            Surface = new BitmapSurface(width, height);
        }

        public JSValue ExecuteJavascriptWithResult(string script)
        {
            return new JSValue();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Поверхность, на которой обозреватель рисует страницу
    /// </summary>
    public class BitmapSurface
    {
        private readonly int _width;
        private readonly int _height;

        internal BitmapSurface(int width, int height)
        {
            _width = Math.Max(width, 1);
            _height = Math.Max(height, 1);
        }

        /// <summary>
        /// Сохраняет белый PNG размером с представление
        /// </summary>
        public void SaveToPNG(string path)
        {
            byte[] pixels = new byte[_width * _height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = 255;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(_width, _height, 96, 96, PixelFormats.Gray8, null, pixels, _width)));
            using (var stream = new FileStream(path, FileMode.Create))
                encoder.Save(stream);
        }
    }
}
