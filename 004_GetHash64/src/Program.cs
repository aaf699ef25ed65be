/*
 * Prints the first argument's drive info hash code and exits with it.
 */
using System;
using System.IO;

namespace GetHash64 {
 class Program {
  static int Main(string[] args) {
  // No argument throws IndexOutOfRangeException.
  int hash = Utils.DriveInfo.GetDriveInfo(args[0]).GetHashCode();
   
  Console.WriteLine(hash);
  return hash;
 }
 }
}
