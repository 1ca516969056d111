/*
 * Holds one log entry as strings for display. Each setter stores a value and raises
 * PropertyChanged only when it differs from the current one. Time first passes through FormatTime,
 * so the comparison uses the padded form. Child XML for an entry goes into a per-entry "Attached"
 * element that XAttach returns, and LevelForeground derives a color name from Level.
 */
using System.ComponentModel;
using System.Xml.Linq;
using System;

namespace LogViewer
{
  public class LogUI
  {
    private string Time_Priv = string.Empty;
    public string Time
    {
        get{return Time_Priv;}
        set
        {
            string tempString = FormatTime(value);
            if (Time_Priv != tempString)
            {
                Time_Priv = tempString;
                OnPropertyChanged(new PropertyChangedEventArgs("Time"));
            }
        }
    }

    private string Sender_Priv = string.Empty;
    public string Sender
    {
      get{return Sender_Priv;}
      set
      {
          if (Sender_Priv != value)
          {
              Sender_Priv = value;
              OnPropertyChanged(new PropertyChangedEventArgs("Sender"));
          }
      }
    }

    private string Level_Priv = string.Empty;
    public string Level
    {
        get{return Level_Priv;}
        set
        {
            if (Level_Priv != value)
            {
                Level_Priv = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Level"));
            }
        }
    }

    private string Message_Priv = string.Empty;
    public string Message
    {
        get{return Message_Priv;}
        set
        {
            if (Message_Priv != value)
            {
                Message_Priv = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Message"));
            }
        }
    }

    private string HasAttach_Priv = string.Empty;
    public string HasAttach
    {
        get{return HasAttach_Priv;}
        set
        {
            if (HasAttach_Priv != value)
            {
                HasAttach_Priv = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasAttach"));
            }
        }
    }
    
    /// <summary>
    /// One container per entry; XAttach returns this same instance, so children are added to it in
    /// place.
    /// </summary>
    private XElement attachedContent = new XElement("Attached");
	
	/// <summary>
	/// "Red" only for an exact, case-sensitive "Error" or "Fatal"; computed on each read.
	/// </summary>
	public string LevelForeground{get{
		if ("Error".Equals(Level) || "Fatal".Equals(Level))
			return "Red";
		else
			return "Black";
	}}

    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, e);
    }

    //Corrects times to ensure proper sorting when hours, minutes, or seconds are one digit
    public static string FormatTime(string time)
    {
        // The target shape has separators at indices 4, 7, 10, 13 and 16, with length 19. A
        // separator found one index early means the field before it has one digit, so a "0" goes
        // in front of that digit. Checks run in order on the updated string, so each pad moves
        // later fields into place. For example, '-' at index 6 gets "0" inserted at 5, which moves
        // the '-' to 7. A result still under 19 characters has one-digit seconds, padded at 17.
        // Input shorter than 7 characters throws.
        int[] spots = { 6, 9, 12, 15 };
        char[] spaces = { '-', ' ', ':', ':' };

        string formattedTime = time;

        int i = 0;
        foreach(int spot in spots)
        {
            if (formattedTime[spot] == spaces[i])
                formattedTime = formattedTime.Insert(spot - 1, "0");
            i++;
        }

        if(formattedTime.Length < 19)
        {
            formattedTime = formattedTime.Insert(17, "0");
        }

        return formattedTime;
    }

    public XElement XAttach()
    { return attachedContent; }
  }
}
