// Заменители типов Windows, которых нет в net10.0, для файлов программы, связанных с тестами
namespace System.Windows
{
    /// <summary>
    /// Прямоугольник WPF: тип настройки WinPosition
    /// </summary>
    public struct Rect
    {
    }
}

namespace System.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// Системного окна просмотра сертификата в net10.0 нет
    /// </summary>
    public static class X509Certificate2UI
    {
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            throw new PlatformNotSupportedException();
        }
    }
}
