/*
 * Checks that a LogUI row stores its Time zero-padded and picks a Red foreground for Error and
 * Fatal levels but Black for Warning.
 */
using LogViewer;
using Xunit;

namespace LogViewer.Tests
{
  // Rows are filled the way MainWindow.loadFile fills them: by setting their properties.
  public class LogUITests
  {
    [Theory]
    [InlineData("2020-1-2 3:4:5", "2020-01-02 03:04:05")]
    [InlineData("2020-11-12 13:14:15", "2020-11-12 13:14:15")]
    public void TimeIsStoredPaddedSoTheTimeColumnSortsAsText(string given, string stored)
    {
      LogUI row = new LogUI();
      // Padding turns "2020-1-2 3:4:5" into "2020-01-02 03:04:05", so text order matches time
      // order.
      row.Time = given;
      Assert.Equal(stored, row.Time);
    }

    [Theory]
    [InlineData("Error", "Red")]
    [InlineData("Fatal", "Red")]
    [InlineData("Warning", "Black")]
    public void LevelForegroundIsRedOnlyForErrorAndFatal(string level, string foreground)
    {
      LogUI row = new LogUI();
      row.Level = level;
      // The foreground is read back after only Level was set.
      Assert.Equal(foreground, row.LevelForeground);
    }
  }
}
