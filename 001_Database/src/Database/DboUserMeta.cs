/*
 * A plain record linking a user_id to a meta_id, with no loading or saving code.
 */
using System;

namespace Database
{
  public class DboUserMeta
  {
    public int user_id;
    public int meta_id;
    public string comment;
    public int ratingCustom;
    public int watchedPosition;
    public DateTime lastWatched;
    public int flags;
    public string flagComments;
  }
}
