namespace FendeNo.Interop
{
    /// <summary>
    /// The WM_ mouse message ids that the low-level mouse hook passes in wParam.
    /// </summary>
    public enum MouseMessage
    {
        MouseMove = 0x0200,
        LeftButtonDown = 0x0201,
        LeftButtonUp = 0x0202,
        RightButtonDown = 0x0204,
        RightButtonUp = 0x0205
    }
}
