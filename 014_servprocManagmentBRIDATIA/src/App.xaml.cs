using System.Windows;

namespace servprocManagmentBRIDATIA
{
    /// <summary>
    /// Starts with MainWindow, which starts or stops the stack's services and closes.
    /// </summary>
    public partial class App : Application
    {
    }
}
