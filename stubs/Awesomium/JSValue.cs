// Заменитель внешнего веб-обозревателя Awesomium: значение, которое возвращает выполнение скрипта.
namespace Awesomium.Core.Data
{
    /// <summary>
    /// Результат ExecuteJavascriptWithResult; скрипты не выполняются, значение дает сам заменитель
    /// </summary>
    public class JSValue
    {
        private readonly string _value;

        public JSValue(string value = "")
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
