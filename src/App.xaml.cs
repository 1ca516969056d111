/*
 * Builds the main window from the command-line arguments, passing the first two, only the first,
 * or none depending on count, then makes it visible.
 */
using System.Windows;

namespace LogViewer
{
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        MainWindow win;
        if (e.Args.Length > 1)
            win = new MainWindow(e.Args[0], e.Args[1]);
        else if (e.Args.Length > 0)
            win = new MainWindow(e.Args[0]);
        else
            win = new MainWindow();

        win.Visibility = System.Windows.Visibility.Visible;
    }
  }
}
