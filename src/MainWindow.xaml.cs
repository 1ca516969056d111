using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Xml;

namespace LogViewer
{
	public partial class MainWindow : Window
	{
		string logContentText;
		bool lastSortDirectionWasDescending;

		//list of LogUI
    private List<LogUI> listLogUI_Priv = null;
		public List<LogUI> ListLogUI
		{get{ 
			if (listLogUI_Priv == null)
				listLogUI_Priv = new List<LogUI>();
			return listLogUI_Priv;
			}
		}
		
    //List of strings representing the levels we want to show.  This is used to filter.
	private Collection<string> acceptableLevelsForFilter = new Collection<string>();
		
		public MainWindow()
		{
			// Starting true makes the first header click sort ascending.
			lastSortDirectionWasDescending = true;
			InitializeComponent();
			LogList.ItemsSource = ListLogUI;
		}
        public MainWindow(string fileName) : this()
		{
			//ListLogUI is filled here
			loadFile(fileName);
		}

		/// <summary>
		/// The file loads first in the chained constructor, and loading unchecks every level box,
		/// so the /E boxes have to be checked afterwards. Only an exact "/E" filters; any other
		/// first argument just loads the file.
		/// </summary>
		public MainWindow(string showOnlyErrors, string fileName) : this(fileName)
		{
			if (showOnlyErrors.Equals("/E"))
			{
				errorFilterCheckBox.IsChecked = true;
				fatalFilterCheckBox.IsChecked = true;
			}
		}

		private void LogList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Null when nothing is selected.
			LogUI selectedLogEntry = (LogUI) LogList.SelectedItem;
			if (selectedLogEntry != null && selectedLogEntry.HasAttach.Equals("Yes"))
			{
				var stringBuilder = new StringBuilder();
				var xws = new XmlWriterSettings();
				xws.Indent = true;
				xws.IndentChars = "\t";
				// highlightSyntax searches for "\r\n" and '\r', so the line breaks must stay CR
				// LF.
				xws.NewLineChars = "\r\n";
				// The attribute-name pass walks back to the '\r' written before an attribute, so
				// this setting has to stay on.
				xws.NewLineOnAttributes = true;
				// Lets characters outside the XML character range be written instead of throwing.
				xws.CheckCharacters = false;
				var xmlWriter = XmlWriter.Create(stringBuilder, xws);
        selectedLogEntry.XAttach().WriteTo(xmlWriter);
				xmlWriter.Close();
				logContentText = stringBuilder.ToString();
				Run content = new Run(logContentText);
				// Offsets used by highlightSyntax must match the document's text, so the string is
				// taken back from the Run.
				logContentText = content.Text;
				LogContent.Document = new FlowDocument(new Paragraph(content));
        if (syntaxCheckBox.IsChecked == true)
        {
          highlightSyntax();
        }
				LogContent.Visibility = Visibility.Visible;
			}
			else
			{
				//Hide content TextBox
        LogContent.Visibility = Visibility.Hidden;
			}
		}

		//Breaks up the XML display with color coding
		private void highlightSyntax()
		{
      // Each GetPoint call walks from the document start, so the time grows with attachment length
      // times the number of matches.
      Mouse.OverrideCursor = Cursors.Wait;
			//Tag values
      int start = 0;
      int end;
      while (start != -1)
      {
        // Each quote pairs with the next one and the range includes both quotes. For a="x" with
        // the first quote at 2, offsets 2 to 4 are coloured.
        start = logContentText.IndexOf("\"", start);
        if (start != -1)
        {
          end = logContentText.IndexOf("\"", start + 1);
          if (end == -1)
            break;
          TextPointer tagValuePointer1 = GetPoint(LogContent.Document.ContentStart, start);
          TextPointer tagValuePointer2 = GetPoint(LogContent.Document.ContentStart, end + 1);
          TextRange tagValueRange = new TextRange(tagValuePointer1, tagValuePointer2);
          tagValueRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Chocolate));
          start = end + 1;
        }
      }
      //tags
      start = 0;
      while (start != -1)
      {
        start = logContentText.IndexOf("<", start);
        if (start != -1)
        {
          if (logContentText[start + 1] == '/')
            start += 2;
          else
            start++;
          // The name ends at the first line break or just before '>', minus a self-closing '/'.
          // For "</log>" at offset 0 this colours offsets 2 to 4.
          int newLinePoint = logContentText.IndexOf("\r\n", start);
					int endTagPoint = logContentText.IndexOf(">", start) - 1;
					if(logContentText[endTagPoint].Equals('/'))
						endTagPoint --;
          if (newLinePoint == -1)
            end = endTagPoint;
          else
            end = Math.Min(newLinePoint, endTagPoint);
          TextPointer tagValuePointer1 = GetPoint(LogContent.Document.ContentStart, start);
          TextPointer tagValuePointer2 = GetPoint(LogContent.Document.ContentStart, end + 1);
          TextRange tagValueRange = new TextRange(tagValuePointer1, tagValuePointer2);
          tagValueRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.DarkRed));
          start++;
        }
      }

			//attribute names

			start = logContentText.IndexOf("=\"");
			start = logContentText.IndexOf("=\"", start+1);
			start = logContentText.IndexOf("=\"", start+1);
				while (start != -1)
				{
					// Walks back to the '\r' before this attribute; the colour runs from there up
					// to the '='.
					int tempStart = start;
					while (true)
					{
						if (logContentText[tempStart].Equals('\r'))
							break;
						tempStart--;
					}
					TextPointer tagValuePointer1 = GetPoint(LogContent.Document.ContentStart, tempStart);
					TextPointer tagValuePointer2 = GetPoint(LogContent.Document.ContentStart, start);
					
					TextRange tagValueRange = new TextRange(tagValuePointer1, tagValuePointer2);
					tagValueRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.RoyalBlue));
					start = logContentText.IndexOf("=\"", start + 2);
				}
      Mouse.OverrideCursor = null;
		}

    //Finds a given character within the RichTextBox
    private static TextPointer GetPoint(TextPointer start, int x)
    {
      // Only positions preceded by text, or by nothing at the document start, are counted, so the
      // tags around the Run do not shift the offset. When x runs past the end, the last position
      // is returned.
      TextPointer pointer = start;
      for (int i = 0; i < x && pointer != null; pointer = pointer.GetPositionAtOffset(1, LogicalDirection.Forward))
      {
        if (pointer.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text ||
            pointer.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.None)
          i++;
        if (pointer.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
          return pointer;
      }
      return pointer;
    }

		//Causes the ListView to be sorted by the clicked column
		private void SortClick(object sender, RoutedEventArgs e)
		{
			// One direction toggle serves every column, so switching columns continues the
			// alternation instead of restarting at ascending. The header Tag names the LogUI
			// property to sort by.
			GridViewColumnHeader clickedColumn = sender as GridViewColumnHeader;
      string sortBy = clickedColumn.Tag as string;
			ListSortDirection sortDirection = ListSortDirection.Ascending;
			if(!lastSortDirectionWasDescending)
			   sortDirection = ListSortDirection.Descending;
			
			lastSortDirectionWasDescending = !lastSortDirectionWasDescending;
			
			LogList.Items.SortDescriptions.Clear();
			SortDescription sd = new SortDescription(sortBy, sortDirection);
      LogList.Items.SortDescriptions.Add(sd);
      LogList.Items.Refresh();
		}


		/// <summary>
		/// Level boxes combine with OR, and no box checked passes every level; the search must
		/// match as well. Level matching is exact and case-sensitive.
		/// </summary>
		private bool passesFilter(object item)
		{
			LogUI logUI = item as LogUI;

			//Does it match the level selected?
			bool matches = false;
			if (acceptableLevelsForFilter.Count == 0)
			{
				matches = true;
			}
			else
			{
				foreach (string level in acceptableLevelsForFilter)
				{
          matches = matches || logUI.Level.Equals(level);
				}
			}
			

			//Does it match the search string?
			bool searchMatch = false;
			string searchString = searchTextBox.Text;

			// The search is skipped when the level already failed, since the result is false
			// either way.
			if (!string.IsNullOrEmpty(searchString) && matches)
			{
        searchString = searchString.ToUpper();
        searchMatch = logUI.Time.ToUpper().Contains(searchString)          ||
										 logUI.Message.ToUpper().Contains(searchString)       ||
										 logUI.Sender.ToUpper().Contains(searchString)        ||
										 logUI.Level.ToUpper().Contains(searchString);
				if(logUI.HasAttach.Equals("Yes"))
				{
					// The attachment is serialised on every call, once per entry on each filter
					// pass.
					searchMatch = searchMatch || logUI.XAttach().ToString().ToUpper().Contains(searchString);
				}
			}
			else
			{
				searchMatch = true;
			}

			if (matches)
				return searchMatch;

			return false;

		}

    //When we check a filter check box:
    //  Add the level to the acceptableLevels
    //  Filter the list to show selected levels
		private void filterCheckBox_Checked(object sender, RoutedEventArgs e)
		{
      CheckBox box = sender as CheckBox;
			// The box label is the level string, so it must equal the Level attribute exactly.
			acceptableLevelsForFilter.Add(box.Content as string);
			LogList.Items.Filter = new Predicate<object>(passesFilter);
		}

    //When we uncheck a filter check box:
    //  Remove the level from acceptableLevels
    //  Filter the list to show selected levels
		private void filterCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
      CheckBox box = sender as CheckBox;
			acceptableLevelsForFilter.Remove(box.Content as string);
			LogList.Items.Filter = new Predicate<object>(passesFilter);
		}

    //Discards old contents and loads new log content
		//Resets the filter checkboxes
		private void loadFile(string fileName)
		{
			XElement log;
			StreamReader reader;
			string logContent;
			// Only these two exceptions are caught; on either, the current entries and title stay
			// as they were.
			try
			{
				reader = new StreamReader(fileName);
				logContent = reader.ReadToEnd();
				reader.Close();
				// A reference to character 0 is not allowed in XML and would make XElement.Parse
				// throw.
				logContent = Regex.Replace(logContent, "&#x0+;", "");
				log = XElement.Parse(logContent);
			}
			catch (IOException)
			{
				return;
			}
			catch (XmlException)
			{
				MessageBox.Show("Could not load the log due to invalid characters or XML");
				return;
			}
			// ItemsSource is this list and it raises no change events, so the view shows the new
			// entries only after the Refresh below.
			ListLogUI.Clear();
			// Every child element of the root must carry Level, Sender, Time and Message
			// attributes.
			foreach (XElement node in log.Elements())
			{
				LogUI tempLog = new LogUI();
				tempLog.Level = node.Attribute("Level").Value;
				tempLog.Sender = node.Attribute("Sender").Value;
				tempLog.Time = node.Attribute("Time").Value;
				tempLog.Message = node.Attribute("Message").Value;
			  tempLog.HasAttach = "No";

        bool hasChild = false;
				foreach (XElement child in node.Elements())
				{
					hasChild = true;
					tempLog.XAttach().Add(child);
				}
				if (hasChild)
				{
          tempLog.HasAttach = "Yes";
				}

				ListLogUI.Add(tempLog);
			}
			//Kill Filters
			LogList.Items.Refresh();
      LogList.Items.SortDescriptions.Clear();
      // Each box that was checked raises Unchecked and removes its level.
      errorFilterCheckBox.IsChecked = false;
      fatalFilterCheckBox.IsChecked = false;
      infoFilterCheckBox.IsChecked = false;
      debugFilterCheckBox.IsChecked = false;
      msiFilterCheckBox.IsChecked = false;
      warningFilterCheckbox.IsChecked = false;
      setupLogFilterCheckBox.IsChecked = false;

			window.Title = fileName + " - Log Viewer";
		}

    private void OpenButton_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.FileName = "Document"; // Default file name
      dialog.DefaultExt = ".xml"; // Default file extension
      dialog.Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*"; // Filter files by extension

      // Show open file dialog box
      bool? result = dialog.ShowDialog();

      // Process open file dialog box results 
      if (result == true) loadFile(dialog.FileName);
    }

    //We need to use GotFocus because IsFocused doesn't detect the initial focus.
    //However, GotFocus does detect a focus hop from another element independently focused by the program.
    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      // The DataContext of the message box is the row's LogUI, so focusing the read-only text
      // selects that row.
      TextBox box = (TextBox) e.Source;
      LogList.SelectedItem = box.DataContext;        
    }

    //When we modify the search text, re-filter the list of logs
    private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
			LogList.Items.Filter = new Predicate<object>(passesFilter);
    }

		//Call the highlighter when syntax highlighting is selected
    private void syntaxCheckBox_Checked(object sender, RoutedEventArgs e)
    {
			// With no attachment shown, the next selection applies the highlighting itself because
			// it reads the check box.
			if (LogContent.IsVisible)
				highlightSyntax();
    }

		//Remove the highlighting when the check box is unselected
    private void syntaxCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      Mouse.OverrideCursor = Cursors.Wait;
      //Make everything black
      TextRange docContents = new TextRange(LogContent.Document.ContentStart, LogContent.Document.ContentEnd);
      docContents.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
      Mouse.OverrideCursor = null;
    }
	}
}
