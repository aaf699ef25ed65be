using System;

namespace Database
{
  /// <summary>
  /// Profile of one user with the age-rating, search, time-of-day and device limits applied to that
  /// user.
  /// </summary>
  public class DboUser
  {
    public int user_id;
    public string userName;
    public string password;
    public DateTime birthday;
    public int fskLimit;
    public bool fskLimitByAge;
    public string searchLimit;
    public int timeLimit;
    public DateTime timeRangeStart;
    public DateTime timeRangeEnd;
    public bool ignoreSeachNames;
    public string searchNames;
    public bool ignoreDeviceNames;
    public string deviceNames;
    public string webConfig;

    public bool GUI_isSelected { get; set; }
  }
}
