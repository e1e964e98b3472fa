namespace BrileRen
{
    /// <summary>
    /// The installed build's version, given by each platform.
    /// </summary>
    public interface IVersion
    {
        string ConsultarVersao();
    }
}
