namespace System.Windows
{
    /// <summary>
    /// В net10.0 нет окна сообщений WPF: в тестах сообщение программы становится исключением
    /// </summary>
    public static class MessageBox
    {
        public static void Show(string text)
        {
            throw new InvalidOperationException(text);
        }
    }
}
