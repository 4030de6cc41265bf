/*
 * Sends a text command to another process's window through WM_COPYDATA. It looks up the window by
 * class and title, then copies the command text and a COPYDATASTRUCT into unmanaged memory. It
 * sends that with a 200 ms timeout and reports success only when the receiver answers 1. The two
 * public methods differ only in their tag and text encoding.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public static class DwimeApi {
  [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
  static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

  [DllImport("user32.dll", SetLastError = true)]
  static extern bool IsWindow(IntPtr hWnd);

  [DllImport("user32.dll", SetLastError = true)]
  static extern uint SendMessageTimeout(IntPtr hWnd,
                                        uint Msg,
                                        UIntPtr wParam,
                                        IntPtr lParam,
                                        uint fuFlags,
                                        uint uTimeout,
                                        out UIntPtr lpdwResult);

  [DllImport("user32.dll", CharSet = CharSet.Unicode)]
  static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

  [DllImport("user32.dll", SetLastError = true)]
  static extern IntPtr GetForegroundWindow();

  /// <summary>
  /// Mirrors the native COPYDATASTRUCT, so the field order and types must stay as they are for the
  /// native layout to match.
  /// </summary>
  struct COPYDATASTRUCT {
    public UIntPtr dwData;
    public int cbData;
    public IntPtr lpData;
  }

  const uint WM_COPYDATA = 0x4A;
  const uint SMTO_ABORTIFHUNG = 0x0002;

  public static bool SendCmdA(string cmd) {
    IntPtr h = FindWindow("Qt5QWindowToolSaveBits", "DWMain");
    if (h != IntPtr.Zero && IsWindow(h)) {
      byte[] tag = Encoding.ASCII.GetBytes("aCmd");
      // Reads the four tag bytes as one integer in machine byte order; the receiver can use this
      // value to tell the ANSI payload from the wide one.
      UIntPtr dwData = new UIntPtr((uint)BitConverter.ToInt32(tag, 0));
      // The terminator is appended so the receiver gets a C string, and cbData counts it too: "ab"
      // gives 3 bytes.
      byte[] bytes = Encoding.ASCII.GetBytes(cmd + '\0');
      IntPtr lpData = Marshal.AllocHGlobal(bytes.Length);
      Marshal.Copy(bytes, 0, lpData, bytes.Length);
      try {
        COPYDATASTRUCT cds = new COPYDATASTRUCT() { dwData = dwData, cbData = bytes.Length, lpData = lpData };
        // lParam has to carry a pointer, so the struct itself is also copied into unmanaged
        // memory.
        IntPtr pCds = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
        Marshal.StructureToPtr(cds, pCds, false);
        try {
          UIntPtr lpdwResult;
          // With SMTO_ABORTIFHUNG the call gives up on a hung window instead of blocking.
          uint r = SendMessageTimeout(h, WM_COPYDATA, UIntPtr.Zero, pCds, SMTO_ABORTIFHUNG, 200, out lpdwResult);
          return r != 0 && lpdwResult.ToUInt64() == 1;
        } finally {
          Marshal.FreeHGlobal(pCds);
        }
      } finally {
        Marshal.FreeHGlobal(lpData);
      }
    } else {
      // Nothing is sent when the window is missing. The message box is owned by whatever window is
      // in front.
      IntPtr fw = GetForegroundWindow();
      MessageBox(fw, "多文输入法还没有启动！", "API接口提示", 0);
      return false;
    }
  }

  public static bool SendCmdW(string cmd) {
    IntPtr h = FindWindow("Qt5QWindowToolSaveBits", "DWMain");
    if (h != IntPtr.Zero && IsWindow(h)) {
      byte[] tag = Encoding.ASCII.GetBytes("wCmd");
      UIntPtr dwData = new UIntPtr((uint)BitConverter.ToInt32(tag, 0));
      // UTF-16 text, so "ab" plus its terminator gives 6 bytes.
      byte[] bytes = Encoding.Unicode.GetBytes(cmd + '\0');
      IntPtr lpData = Marshal.AllocHGlobal(bytes.Length);
      Marshal.Copy(bytes, 0, lpData, bytes.Length);
      try {
        COPYDATASTRUCT cds = new COPYDATASTRUCT() { dwData = dwData, cbData = bytes.Length, lpData = lpData };
        IntPtr pCds = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
        Marshal.StructureToPtr(cds, pCds, false);
        try {
          UIntPtr lpdwResult;
          uint r = SendMessageTimeout(h, WM_COPYDATA, UIntPtr.Zero, pCds, SMTO_ABORTIFHUNG, 200, out lpdwResult);
          return r != 0 && lpdwResult.ToUInt64() == 1;
        } finally {
          Marshal.FreeHGlobal(pCds);
        }
      } finally {
        Marshal.FreeHGlobal(lpData);
      }
    } else {
      IntPtr fw = GetForegroundWindow();
      MessageBox(fw, "多文输入法还没有启动！", "API接口提示", 0);
      return false;
    }
  }
}
