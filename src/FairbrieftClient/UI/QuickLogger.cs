/*
 * Writes timestamped, tagged lines to one log file under the user's application-data folder, with
 * every thread going through a single lock. The static constructor opens the file for appending,
 * creating the folder and file when absent. The three public log methods all feed RawLog.
 * TrimLogFile shortens the file to its newest bytes and reopens the writer, and Stop closes it for
 * good.
 */
using System;
using System.IO;
using System.Threading;

namespace FairbrieftClient.UI
{
  public static class QuickLogger
  {
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes, the default size that TrimLogFile cuts the file down
    /// to.
    /// </summary>
    private const int MaxLogSize = 10 * 1024 * 1024;
    private static readonly object Mutex;
    private static readonly string LogPath;
    private static readonly string LogFile;
    private static bool Active;
    private static StreamWriter Writer;

    static QuickLogger()
    {

      Mutex = new object();
      LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ALVAVEX software GmbH\ALVAVEX fairbrieft client";
      LogFile = "fairBrieftClient.log";
      Active = true;
      string LogFullPath = Path.Combine(LogPath, LogFile);
      // A failure here leaves Writer null and turns logging off, so later log calls return at once.
      try
      {
        if (File.Exists(LogFullPath))
          Writer = File.AppendText(LogFullPath);
        else
        {
          Directory.CreateDirectory(LogPath);
          Writer = File.CreateText(LogFullPath);
        }
      }
      catch (Exception Ex)
      {
        Console.WriteLine("[QuickLogger] " + Ex);
        Active = false;
      }
    }

    public static void LogInfo(params string[] Message)
    {
      RawLog("INFO", Message);
    }

    public static void LogWarning(params string[] Message)
    {
      RawLog("WARNING", Message);
    }

    public static void LogError(params string[] Message)
    {
      RawLog("ERROR", Message);
    }

    private static void RawLog(string Tag, params string[] Message)
    {
      lock (Mutex)
      {
        if (!Active)
          return;
        // Parts are joined with line breaks, with none after the last, e.g. LogWarning("a", "b")
        // writes the header followed by a, a newline, then b. Passing no parts writes the header
        // with an empty message.
        string _message = "";
        // Merge messages
        for (int i = 0; i < Message.Length; ++i)
        {
          _message += Message[i];
          if (i != (Message.Length - 1))
            _message += Environment.NewLine;
        }
        // Timestamps are in UTC; the managed thread id is padded to two characters so that
        // one-digit ids line up.
        string Line = DateTime.UtcNow.ToString("yyy-MM-dd HH:mm:ss.fff") + " (T:" + Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(2) + "): [" + Tag + "] " + _message;
        Writer.WriteLine(Line);
        // Flushing after every line keeps the file current even if the process ends without
        // calling Stop.
        Writer.Flush();
      }
    }

    public static void TrimLogFile(int Size = MaxLogSize)
    {
      lock (Mutex)
      {
        try
        {
          if (!Active)
            return;

          // The writer holds the file open, so it is closed before the file is reopened for
          // trimming. Example with a 12 MiB file and the default size: the last 10 MiB are read,
          // the file is cut to 10 MiB, and those bytes are written over its start, so only the
          // newest part remains.
          Writer.Close();
          using (var fs = File.Open(LogPath + "\\" + LogFile, FileMode.Open))
          {
            if (fs.Length > Size)
            {
              var data = new byte[Size];
              fs.Seek(-Size, SeekOrigin.End);

              fs.Read(data, 0, Size);

              fs.SetLength(Size);
              fs.Seek(0, SeekOrigin.Begin);
              fs.Write(data, 0, Size);
            }
          }
          // If anything above throws, the catch below reopens the writer instead.
          Writer = File.AppendText(LogPath + "\\" + LogFile);
        }
        catch (Exception Ex)
        {
          Console.WriteLine("[QuickLogger] " + Ex);
          Writer = File.AppendText(LogPath + "\\" + LogFile);
        }
      }
    }

    /// <summary>
    /// Permanently disables logging; calling it again does nothing more.
    /// </summary>
    public static void Stop()
    {
      lock (Mutex)
      {
        Active = false;
        Writer?.Close();
        Writer = null;
      }
    }
  }
}
