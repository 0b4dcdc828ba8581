namespace FendeNo.Launcher
{
    /// <summary>
    /// Numbered like the 1-based FilterIndex of the save dialog: PNG, BMP, JPG.
    /// </summary>
    public enum PictureType
    {
        T_PNG = 1,
        T_BMP = 2,
        T_JPG = 3
    }
}
