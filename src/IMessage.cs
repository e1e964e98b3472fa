namespace BrileRen
{
    /// <summary>
    /// Short notices (toasts), shown by each platform.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
