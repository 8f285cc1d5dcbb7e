namespace DataAcquisition.Services.Update
{
    /// <summary>
    /// The latest version the update server offers, as "major.minor[.build]".
    /// </summary>
    public class UpdateInfo
    {
        public string Version { get; set; } = "";
    }
}
