/*
 * Most tests start the dwmain receiver, wait for its temp file, call a DwimeApi send method, then
 * kill the receiver and check the returned flag and printed output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// DwimeApi through the user32 stand-in, against the DWMain stand-in run as its own process.
public class DwimeApiTests {
  static string Receive(Func<bool> send, bool expected) {
    string window = Path.Combine(Path.GetTempPath(), "Qt5QWindowToolSaveBits.DWMain");
    // Removes a leftover file so the wait below only ends once this receiver has created it.
    File.Delete(window);
    var receiver = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "dwmain")) {
      RedirectStandardOutput = true
    });
    try {
      // Polls up to 100 times at 50 ms, about five seconds, then sends regardless.
      for (int i = 0; i < 100 && !File.Exists(window); i++) Thread.Sleep(50);
      Assert.Equal(expected, send());
    } finally {
      receiver.Kill();
      receiver.WaitForExit();
    }
    return receiver.StandardOutput.ReadToEnd();
  }

  [Fact]
  public void SendCmdA_DeliversAsciiUnderACmd() =>
    Assert.Equal("aCmd hello ?\n", Receive(() => DwimeApi.SendCmdA("hello 中"), true));

  [Fact]
  public void SendCmdW_DeliversUtf16UnderWCmd() =>
    Assert.Equal("wCmd 中文 cmd\n", Receive(() => DwimeApi.SendCmdW("中文 cmd"), true));

  [Fact]
  public void NoReceiver_ReturnsFalse() => Assert.False(DwimeApi.SendCmdA("hello"));

  [Fact]
  public void RejectedCommand_ReturnsFalse() => Receive(() => DwimeApi.SendCmdW(""), false);
}
